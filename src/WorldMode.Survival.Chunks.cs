/*
 * Streams a finite voxel world around the player in columns a chunk wide. SvStream first drops
 * chunks that are more than r+2 rings from the player's chunk. It then walks outward ring by ring,
 * generating missing chunks and meshing generated ones, within a per-call budget. A chunk is built
 * from SvWorldGen output, then the block diffs saved for that chunk are replayed over it. Local
 * edits write a diff, patch the loaded block array, and mark the chunk and any touched border
 * neighbour for remeshing. Meshing fills three render submeshes, a separate collision mesh and a
 * list of light points, which SvUpdateLights turns into a few pooled point lights near the player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ------------------------------------------------------------------
        //  Mundo survival: pedaços de 16 x 128 x 16 em volta do jogador.
        //  Gera (SvWorldGen + diferenças), monta a malha (blocos, plantas,
        //  estações, água) e a colisão, e descarrega o que ficou longe.
        // ------------------------------------------------------------------
        readonly Dictionary<long, GameObject> svChunkGo = new Dictionary<long, GameObject>();
        /// <summary>
        /// Scratch list of keys to drop. Keys are collected first and removed afterwards, because
        /// removing from svChunks while enumerating its Keys would throw.
        /// </summary>
        readonly List<long> svStreamTmp = new List<long>();
        /// <summary>
        /// Reused on every light refresh; it holds world positions of candidate lights, sorted
        /// nearest first.
        /// </summary>
        readonly List<Vector3> svLightTmp = new List<Vector3>();
        /// <summary>
        /// Created lazily by SvWaterMaterial and then shared by the water submesh of every chunk.
        /// </summary>
        Material svWaterMat;

        // mesma ordem das faces do VoxelMesher: cima, baixo, +x, -x, +z, -z
        static readonly Vector3Int[] SvDirs =
        {
            new Vector3Int(0, 1, 0), new Vector3Int(0, -1, 0), new Vector3Int(1, 0, 0),
            new Vector3Int(-1, 0, 0), new Vector3Int(0, 0, 1), new Vector3Int(0, 0, -1)
        };
        /// <summary>
        /// Brightness multiplier per face, indexed in SvDirs order; for example, a bottom face's
        /// colour is scaled by 0.62 and a top face keeps full colour.
        /// </summary>
        static readonly float[] SvShade = { 1f, 0.62f, 0.86f, 0.8f, 0.9f, 0.76f };

        // ---------- blocos ----------
        Vector3 SvWorldOf(int x, int y, int z) => svOrigin + new Vector3(x, y, z);

        /// <summary>
        /// The arithmetic shift floors toward negative infinity, so block x = -1 maps to chunk -1
        /// rather than 0. The result is null when that chunk is not loaded.
        /// </summary>
        SvChunk SvChunkAt(int x, int z)
        {
            svChunks.TryGetValue(SvWorldGen.Key(x >> 4, z >> 4), out SvChunk c);
            return c;
        }

        /// <summary>
        /// A value of 255 from SvGet marks an unloaded block, as elsewhere in this file, and it
        /// counts as not solid.
        /// </summary>
        bool SvSolidAt(int x, int y, int z)
        {
            byte b = SvGet(x, y, z);
            return b != 255 && SvB.Solid(b);
        }

        // o bloco sólido mais alto da coluna, de maxY para baixo; -1 = nenhum ou pedaço não carregado
        int SvTopSolid(int x, int z, int maxY)
        {
            // Reaching an unloaded block aborts the search with -1 instead of continuing lower, so
            // the result is never a guess through missing data.
            for (int y = Mathf.Min(maxY, SvWorldGen.H - 1); y >= 0; y--)
            {
                byte b = SvGet(x, y, z);
                if (b == 255) return -1;
                if (SvB.Solid(b)) return y;
            }
            return -1;
        }

        // primeiro bloco sólido de y para baixo, no máximo `depth` blocos abaixo; -1 = nenhum
        int SvFloorBelow(int x, int y, int z, int depth)
        {
            // The range is inclusive: y = 10 with depth = 3 checks heights 10, 9, 8 and 7.
            for (int yy = Mathf.Min(y, SvWorldGen.H - 1); yy >= y - depth && yy >= 0; yy--)
            {
                byte b = SvGet(x, yy, z);
                if (b == 255) return -1;
                if (SvB.Solid(b)) return yy;
            }
            return -1;
        }

        // altura (mundo) do chão sob p para um item no chão; NaN = sem chão carregado
        float SvDropGround(Vector3 p)
        {
            Vector3Int b = SvBlockOf(p);
            // Looks at most 65 blocks down (b.y to b.y - 64). On a hit it returns the top surface
            // of that block, one unit above its base, shifted by svOrigin.
            for (int y = Mathf.Min(b.y, SvWorldGen.H - 1); y >= 0 && y >= b.y - 64; y--)
            {
                byte v = SvGet(b.x, y, b.z);
                if (v == 255) return float.NaN;
                if (SvB.Solid(v)) return svOrigin.y + y + 1f;
            }
            return float.NaN;
        }

        // o pedaço sob p já tem malha e colisão
        bool SvReadyAt(Vector3 p)
        {
            Vector3Int b = SvBlockOf(p);
            SvChunk c = SvChunkAt(b.x, b.z);
            // hasCol is only set by SvApplyChunkMesh, so a true result means the collider has been
            // built at least once.
            return c != null && c.genDone && c.meshed && c.hasCol;
        }

        // ---------- diferenças do mundo ----------
        void SvDiffPut(int key, byte v)
        {
            // Only the first write of a key appends it to the per-chunk index, so the index lists
            // hold no duplicates; later writes only overwrite the value.
            bool had = svDiff.ContainsKey(key);    // svDiff e svDiffIdx se limpam juntos: a chave já está no índice
            svDiff[key] = v;
            if (had) return;
            // The index is keyed by chunk, so SvGenChunk replays just the diffs for the chunk it
            // builds.
            long ck = SvWorldGen.Key(SvWorldGen.PX(key) >> 4, SvWorldGen.PZ(key) >> 4);
            if (!svDiffIdx.TryGetValue(ck, out List<int> list)) svDiffIdx[ck] = list = new List<int>();
            list.Add(key);
        }

        // muda um bloco aqui (sem avisar ninguém): grava a diferença e remonta o pedaço e os vizinhos da borda
        void SvSetLocal(int x, int y, int z, byte v)
        {
            // Heights outside 0..H-1 are ignored, and no diff is recorded for them.
            if (y < 0 || y >= SvWorldGen.H) return;
            SvDiffPut(SvWorldGen.Pack(x, y, z), v);
            // Any block change invalidates the whole svWetCache.
            svWetCache.Clear();
            SvChunk c = SvChunkAt(x, z);
            // The diff stays recorded even when the chunk isn't loaded; SvGenChunk applies it when
            // it builds that chunk.
            if (c == null || !c.genDone) return;
            // Masking keeps local coordinates in 0..CS-1 for negative positions too; with CS 16, x
            // = -1 gives lx 15, the last column of chunk -1.
            int lx = x & (SvWorldGen.CS - 1), lz = z & (SvWorldGen.CS - 1);
            c.b[SvWorldGen.Idx(lx, y, lz)] = v;
            c.meshed = false;
            // A block on a chunk edge affects face culling in the neighbouring chunk, so that
            // neighbour is remeshed as well.
            if (lx == 0) SvDirty(x - 1, z);
            if (lx == SvWorldGen.CS - 1) SvDirty(x + 1, z);
            if (lz == 0) SvDirty(x, z - 1);
            if (lz == SvWorldGen.CS - 1) SvDirty(x, z + 1);
        }

        void SvDirty(int x, int z)
        {
            SvChunk c = SvChunkAt(x, z);
            if (c != null) c.meshed = false;
        }

        /// <summary>
        /// Destroys every chunk object and pooled light and empties the chunk caches. svDiff and
        /// svDiffIdx are left untouched, so rebuilt chunks come back with their edits.
        /// </summary>
        void SvClearChunks()
        {
            foreach (GameObject go in svChunkGo.Values) if (go != null) Destroy(go);
            svChunkGo.Clear();
            svChunks.Clear();
            svNatCache.Clear();
            foreach (Light l in svLightPool) if (l != null) Destroy(l.gameObject);
            svLightPool.Clear();
        }

        /// <summary>
        /// Only the loaded state is removed; the chunk's saved diffs remain for when it comes back
        /// into range.
        /// </summary>
        void SvDropChunk(long k)
        {
            if (svChunkGo.TryGetValue(k, out GameObject go) && go != null) Destroy(go);
            svChunkGo.Remove(k);
            svChunks.Remove(k);
        }

        // ---------- carga em volta do jogador ----------
        void SvStream(Vector3 pp)
        {
            if (svGen == null || svRoot == null) return;
            Vector3Int pb = SvBlockOf(pp);
            // pcx and pcz are the player's chunk coordinates; the view radius is never taken below
            // 2.
            int pcx = pb.x >> 4, pcz = pb.z >> 4, r = Mathf.Max(2, svViewR);
            int lim = SvWorldGen.R / SvWorldGen.CS;   // o mundo é finito: pedaços de -lim a lim-1
            svStreamTmp.Clear();
            // Uses Chebyshev distance in chunks. Generation reaches ring r+1 and dropping starts
            // beyond r+2, which leaves one extra ring before anything is unloaded.
            foreach (long k in svChunks.Keys)
                if (Mathf.Max(Mathf.Abs(SvWorldGen.KX(k) - pcx), Mathf.Abs(SvWorldGen.KZ(k) - pcz)) > r + 2) svStreamTmp.Add(k);
            foreach (long k in svStreamTmp) SvDropChunk(k);

            // Work budget per call: 8 generations and 6 meshes while svLoading is set, otherwise 2
            // of each.
            int gens = svLoading ? 8 : 2, meshes = svLoading ? 6 : 2;
            // anéis do centro para fora: o que está sob o jogador fica pronto primeiro
            for (int ring = 0; ring <= r + 1 && (gens > 0 || meshes > 0); ring++)
                for (int dz = -ring; dz <= ring; dz++)
                    for (int dx = -ring; dx <= ring; dx++)
                    {
                        // Only cells on the border of the square are kept, so ring n visits 8n
                        // cells and ring 0 visits one cell.
                        if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dz)) != ring) continue;
                        int cx = pcx + dx, cz = pcz + dz;
                        if (cx < -lim || cx >= lim || cz < -lim || cz >= lim) continue;
                        long k = SvWorldGen.Key(cx, cz);
                        svChunks.TryGetValue(k, out SvChunk c);
                        if (c == null)
                        {
                            // This uses continue rather than break, so once the generation budget
                            // is spent the same sweep can still mesh chunks that are already
                            // generated.
                            if (gens <= 0) continue;
                            SvGenChunk(cx, cz, k); gens--;
                            continue;
                        }
                        // Chunks on ring r+1 are generated but never meshed here. A chunk is
                        // meshed only after its side neighbours exist, because At reads blocks
                        // across the border.
                        if (c.meshed || ring > r || meshes <= 0 || !SvNeighborsReady(cx, cz, lim)) continue;
                        SvMeshChunk(cx, cz, k, c); meshes--;
                    }
            // Called on every stream pass; SvUpdateLights throttles itself.
            SvUpdateLights(pp);
        }

        void SvGenChunk(int cx, int cz, long k)
        {
            // The generated block array becomes the chunk's own storage directly, and the diffs
            // are written into it.
            SvWorldGen.Chunk g = svGen.Generate(cx, cz);
            var c = new SvChunk { b = g.b, genDone = true };
            // Index entries whose key has no value in svDiff are skipped.
            if (svDiffIdx.TryGetValue(k, out List<int> list))
                foreach (int p in list)
                    if (svDiff.TryGetValue(p, out byte v))
                        c.b[SvWorldGen.Idx(SvWorldGen.PX(p) & (SvWorldGen.CS - 1), SvWorldGen.PY(p), SvWorldGen.PZ(p) & (SvWorldGen.CS - 1))] = v;
            svChunks[k] = c;
            // os vizinhos já montados ganham face nova na borda
            for (int f = 2; f < 6; f++)
                if (svChunks.TryGetValue(SvWorldGen.Key(cx + SvDirs[f].x, cz + SvDirs[f].z), out SvChunk n)) n.meshed = false;
        }

        /// <summary>
        /// A neighbour outside the world counts as ready, since nothing will ever be generated
        /// there; At treats such cells as air.
        /// </summary>
        bool SvNeighborsReady(int cx, int cz, int lim)
        {
            for (int f = 2; f < 6; f++)
            {
                int nx = cx + SvDirs[f].x, nz = cz + SvDirs[f].z;
                if (nx < -lim || nx >= lim || nz < -lim || nz >= lim) continue;
                if (!svChunks.TryGetValue(SvWorldGen.Key(nx, nz), out SvChunk n) || !n.genDone) return false;
            }
            return true;
        }

        // ---------- malha ----------
        void SvMeshChunk(int cx, int cz, long k, SvChunk c)
        {
            // The builders go into submeshes 0, 1 and 2 in that order. o collects collision
            // triangles and light points.
            var lit = new SvMB(); var glow = new SvMB(); var water = new SvMB(); var o = new SvMeshOut();
            int bx = cx * SvWorldGen.CS, bz = cz * SvWorldGen.CS, seed = svGen.seed;
            // At reads a local block. Below the world it reports bedrock, so no bottom faces are
            // drawn there. Above the world it reports air. Outside this chunk it reads the world,
            // and an unloaded cell (255) counts as air so the face is drawn.
            byte At(int lx, int y, int lz)
            {
                if (y < 0) return SvB.Bedrock;
                if (y >= SvWorldGen.H) return 0;
                if (lx >= 0 && lx < SvWorldGen.CS && lz >= 0 && lz < SvWorldGen.CS) return c.b[SvWorldGen.Idx(lx, y, lz)];
                byte v = SvGet(bx + lx, y, bz + lz);
                return v == 255 ? (byte)0 : v;   // fora do mundo: a borda aparece
            }
            for (int y = 0; y < SvWorldGen.H; y++)
                for (int lz = 0; lz < SvWorldGen.CS; lz++)
                    for (int lx = 0; lx < SvWorldGen.CS; lx++)
                    {
                        byte id = c.b[SvWorldGen.Idx(lx, y, lz)];
                        if (id == 0) continue;
                        SvB.Def d = SvB.D[id];
                        int wx = bx + lx, wz = bz + lz;
                        if (d.fluid)
                        {
                            // Water never draws a bottom face. It skips faces against the same
                            // fluid, opaque blocks and ice.
                            for (int f = 0; f < 6; f++)
                            {
                                if (f == 1) continue;
                                byte nb = At(lx + SvDirs[f].x, y + SvDirs[f].y, lz + SvDirs[f].z);
                                if (nb == id || SvB.Opaque(nb) || nb == SvB.Ice) continue;
                                // Side faces appear only against air, while the top face appears
                                // against any other non-opaque, non-ice block.
                                if (f != 0 && nb != 0) continue;
                                // A top value of 0.88 drops the surface below the block top; side
                                // faces keep full height.
                                SvFace(water, lx, y, lz, f, new Color(0.24f, 0.55f, 0.86f, 0.72f), f == 0 ? 0.88f : 1f);
                            }
                            continue;
                        }
                        if (d.plant)
                        {
                            // SvPlant is tried first. If it added no vertices, SvFlower draws a
                            // generic stem and head for the block.
                            int before = lit.v.Count;
                            SvPlant(lit, id, lx, y, lz, wx, wz, seed, o);
                            if (lit.v.Count == before) SvFlower(lit, id, lx, y, lz, wx, wz, seed);
                            if (d.glow) o.lights.Add(new Vector3(wx + 0.5f, y + 0.5f, wz + 0.5f));
                            continue;
                        }
                        if (d.model)
                        {
                            SvStation(lit, o, id, lx, y, lz, wx, wz, seed);
                            continue;
                        }
                        // Blocks whose definition is not valid get neither render faces nor
                        // collision.
                        if (!d.valid) continue;
                        SvMB mb = d.glow ? glow : lit;
                        for (int f = 0; f < 6; f++)
                        {
                            byte nb = At(lx + SvDirs[f].x, y + SvDirs[f].y, lz + SvDirs[f].z);
                            // Collision is decided separately from rendering: a solid block gets a
                            // collision face wherever its neighbour is not solid, even when the
                            // visible face is culled.
                            bool faceSolid = d.solid && !SvB.Solid(nb);
                            // A face is hidden behind an opaque neighbour, and also between two
                            // equal non-opaque blocks, so the inside of such a volume draws
                            // nothing.
                            if (!SvB.Opaque(nb) && !(nb == id && !d.opaque))
                            {
                                Color col = f == 0 ? d.top : f == 1 ? d.bottom : d.side;
                                // Glow blocks keep their exact colour. Others are scaled by the
                                // face shade times 0.94 to 1.0 of positional jitter; for example,
                                // a bottom face ends between 0.58 and 0.62.
                                if (!d.glow) { float s = SvShade[f] * (0.94f + 0.06f * SvJit(wx, y, wz, seed)); col = new Color(col.r * s, col.g * s, col.b * s, 1f); }
                                SvFace(mb, lx, y, lz, f, col, 1f);
                            }
                            if (faceSolid) SvColFace(o, lx, y, lz, f);
                        }
                        // Among glowing cubes, only Lamp and CrystalBlock add a light point.
                        if (d.glow && (id == SvB.Lamp || id == SvB.CrystalBlock)) o.lights.Add(new Vector3(wx + 0.5f, y + 0.5f, wz + 0.5f));
                    }
            SvApplyChunkMesh(cx, cz, k, c, lit, glow, water, o);
        }

        // flores soltas e o que a montagem das plantas não desenha: haste e cabeça
        static void SvFlower(SvMB mb, byte b, int x, int y, int z, int wx, int wz, int seed)
        {
            Color head = SvB.D[b].top, stem = new Color(0.3f, 0.6f, 0.25f);
            // Separate offsets to SvJit give independent draws: the stem centre lands between 0.35
            // and 0.65 of the cell on each axis, and its height h between 0.35 and 0.6.
            float fx = 0.35f + 0.3f * SvJit(wx, y, wz, seed), fz = 0.35f + 0.3f * SvJit(wx + 3, y, wz - 5, seed);
            float h = 0.35f + 0.25f * SvJit(wx - 7, y, wz + 2, seed);
            Vector3 p = new Vector3(x, y, z);
            mb.Box(p + new Vector3(fx - 0.03f, 0f, fz - 0.03f), p + new Vector3(fx + 0.03f, h, fz + 0.03f), stem, 0.85f);
            mb.Box(p + new Vector3(fx - 0.1f, h, fz - 0.1f), p + new Vector3(fx + 0.1f, h + 0.12f, fz + 0.1f), head, 0.9f);
            // A small leaf runs from the stem toward -x just above the ground.
            mb.Box(p + new Vector3(fx - 0.12f, 0.06f, fz - 0.03f), p + new Vector3(fx, 0.1f, fz + 0.03f), stem, 0.85f);
        }

        /// <summary>
        /// Corners of the unit cube for face f in SvDirs order, listed around the face so it splits
        /// into triangles a-b-c and a-c-d, as SvColFace does.
        /// </summary>
        static void SvCorners(int f, out Vector3 a, out Vector3 b, out Vector3 c, out Vector3 d)
        {
            switch (f)
            {
                case 0: a = new Vector3(0, 1, 0); b = new Vector3(0, 1, 1); c = new Vector3(1, 1, 1); d = new Vector3(1, 1, 0); break;
                case 1: a = new Vector3(0, 0, 0); b = new Vector3(1, 0, 0); c = new Vector3(1, 0, 1); d = new Vector3(0, 0, 1); break;
                case 2: a = new Vector3(1, 0, 0); b = new Vector3(1, 1, 0); c = new Vector3(1, 1, 1); d = new Vector3(1, 0, 1); break;
                case 3: a = new Vector3(0, 0, 1); b = new Vector3(0, 1, 1); c = new Vector3(0, 1, 0); d = new Vector3(0, 0, 0); break;
                case 4: a = new Vector3(1, 0, 1); b = new Vector3(1, 1, 1); c = new Vector3(0, 1, 1); d = new Vector3(0, 0, 1); break;
                default: a = new Vector3(0, 0, 0); b = new Vector3(0, 1, 0); c = new Vector3(1, 1, 0); d = new Vector3(1, 0, 0); break;
            }
        }

        static void SvFace(SvMB mb, float x, float y, float z, int f, Color col, float top)
        {
            SvCorners(f, out Vector3 a, out Vector3 b, out Vector3 c, out Vector3 d);
            // Scales corner heights toward the block base; for a top face with 0.88, all four
            // corners end at y 0.88.
            if (top < 1f) { a.y *= top; b.y *= top; c.y *= top; d.y *= top; }
            Vector3 o = new Vector3(x, y, z);
            mb.Quad(o + a, o + b, o + c, o + d, SvDirs[f], col);
        }

        static void SvColFace(SvMeshOut o, int x, int y, int z, int f)
        {
            SvCorners(f, out Vector3 a, out Vector3 b, out Vector3 c, out Vector3 d);
            Vector3 p = new Vector3(x, y, z);
            // s is the vertex count before the four new corners, so the six indices address only
            // this quad.
            int s = o.cv.Count;
            o.cv.Add(p + a); o.cv.Add(p + b); o.cv.Add(p + c); o.cv.Add(p + d);
            o.ct.Add(s); o.ct.Add(s + 1); o.ct.Add(s + 2);
            o.ct.Add(s); o.ct.Add(s + 2); o.ct.Add(s + 3);
        }

        /// <summary>
        /// Called only after a full rebuild. On first use it creates the chunk object, its renderer
        /// and a child holding the MeshCollider.
        /// </summary>
        void SvApplyChunkMesh(int cx, int cz, long k, SvChunk c, SvMB lit, SvMB glow, SvMB water, SvMeshOut o)
        {
            if (!svChunkGo.TryGetValue(k, out GameObject go) || go == null)
            {
                go = new GameObject("SvPedaco_" + cx + "_" + cz);
                go.transform.SetParent(svRoot, false);
                go.transform.position = svOrigin + new Vector3(cx * SvWorldGen.CS, 0f, cz * SvWorldGen.CS);
                go.AddComponent<MeshFilter>();
                var mr = go.AddComponent<MeshRenderer>();
                // Material order must match submesh indices 0, 1 and 2 used by the SetTriangles
                // calls below.
                mr.sharedMaterials = new[] { gen != null ? gen.LitMat : VoxelFactory.Lit(Color.white), gen != null ? gen.GlowMat : VoxelFactory.Unlit(Color.white), SvWaterMaterial() };
                var col = new GameObject("Colisao");
                col.transform.SetParent(go.transform, false);
                col.AddComponent<MeshCollider>();
                svChunkGo[k] = go;
            }
            var mf = go.GetComponent<MeshFilter>();
            Mesh m = mf.sharedMesh;
            // The mesh is reused across remeshes and cleared rather than replaced.
            if (m == null) { m = new Mesh { name = "SvPedaco" }; mf.sharedMesh = m; }
            m.Clear();
            var v = new List<Vector3>(lit.v.Count + glow.v.Count + water.v.Count);
            var n = new List<Vector3>(v.Capacity); var cs = new List<Color32>(v.Capacity);
            v.AddRange(lit.v); v.AddRange(glow.v); v.AddRange(water.v);
            n.AddRange(lit.n); n.AddRange(glow.n); n.AddRange(water.n);
            cs.AddRange(lit.c); cs.AddRange(glow.c); cs.AddRange(water.c);
            // 16-bit indices can address up to 65535 vertices, so larger meshes switch to 32-bit.
            m.indexFormat = v.Count > 65000 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            m.SetVertices(v); m.SetNormals(n); m.SetColors(cs);
            m.subMeshCount = 3;
            // Each builder numbers its vertices from 0, so baseVertex shifts glow by the lit count
            // and water by lit plus glow; with 400 lit vertices, glow index 0 points to vertex
            // 400.
            m.SetTriangles(lit.t, 0, false, 0);
            m.SetTriangles(glow.t, 1, false, lit.v.Count);
            m.SetTriangles(water.t, 2, false, lit.v.Count + glow.v.Count);
            // Bounds are recalculated once here because each SetTriangles call above skipped it.
            m.RecalculateBounds();

            var mc = go.GetComponentInChildren<MeshCollider>();
            Mesh cm = mc.sharedMesh;
            if (cm == null) cm = new Mesh { name = "SvPedacoColisao" };
            cm.Clear();
            cm.indexFormat = o.cv.Count > 65000 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            cm.SetVertices(o.cv);
            cm.SetTriangles(o.ct, 0, true);
            mc.sharedMesh = null; mc.sharedMesh = cm;   // reatribuir refaz a colisão

            // Light points are block coordinates relative to svOrigin; SvUpdateLights adds the
            // origin.
            c.lights.Clear();
            c.lights.AddRange(o.lights);
            // The flags are set only after both meshes are assigned, so SvReadyAt never reports a
            // chunk whose collider is still missing.
            c.meshed = true;
            c.hasCol = true;
        }

        Material SvWaterMaterial()
        {
            if (svWaterMat != null) return svWaterMat;
            Shader sh = Shader.Find("Sprites/Default");
            // Render queue 3000 is Unity's transparent queue. If the sprite shader is not found,
            // the shader of the base unlit material is used instead.
            svWaterMat = new Material(sh != null ? sh : VoxelFactory.UnlitBase.shader) { renderQueue = 3000, color = Color.white };
            return svWaterMat;
        }

        // ---------- luzes: as poucas mais perto do jogador acendem de verdade ----------
        void SvUpdateLights(Vector3 pp)
        {
            // Runs one frame in 15.
            if (Time.frameCount % 15 != 0) return;
            svLightTmp.Clear();
            foreach (SvChunk c in svChunks.Values)
                foreach (Vector3 l in c.lights)
                {
                    Vector3 w = l + svOrigin;
                    // Only lights within 40 units of the player are considered.
                    if ((w - pp).sqrMagnitude < 40f * 40f) svLightTmp.Add(w);
                }
            svLightTmp.Sort((a, b) => (a - pp).sqrMagnitude.CompareTo((b - pp).sqrMagnitude));
            const int Max = 8;
            // The pool grows lazily, one light at a time, only while there is a candidate to show,
            // and holds at most 8 lights. Extra pool lights are switched off.
            for (int i = 0; i < Max; i++)
            {
                if (i >= svLightPool.Count)
                {
                    if (i >= svLightTmp.Count || svRoot == null) break;
                    var go = new GameObject("SvLuz");
                    go.transform.SetParent(svRoot, false);
                    var lt = go.AddComponent<Light>();
                    lt.type = LightType.Point; lt.range = 7f; lt.intensity = 1.2f; lt.color = new Color(1f, 0.7f, 0.36f);
                    lt.shadows = LightShadows.None;
                    svLightPool.Add(lt);
                }
                Light l = svLightPool[i];
                // A destroyed pool entry is skipped rather than replaced, so that slot stays dark.
                if (l == null) continue;
                bool on = i < svLightTmp.Count;
                if (l.gameObject.activeSelf != on) l.gameObject.SetActive(on);
                if (on) l.transform.position = svLightTmp[i];
            }
        }

        // ---------- ruído das plantas e caixas das estações ----------
        // sorteio 0..1 fixo para a posição e a semente (a mesma planta sai igual a cada remontagem)
        static float SvJit(int x, int y, int z, int seed)
        {
            unchecked
            {
                // Multiplies each coordinate and the seed by a constant and xors the results;
                // identical inputs always yield the same value.
                uint h = (uint)(x * 73856093) ^ (uint)(y * 19349663) ^ (uint)(z * 83492791) ^ (uint)(seed * 2654435761u);
                h ^= h >> 13; h *= 0x5bd1e995; h ^= h >> 15;
                // The low 24 bits divided by 2^24 give a value in [0, 1).
                return (h & 0xffffff) / 16777216f;
            }
        }

        // caixa de planta no bloco (0..1 de cada lado); sway = o quanto balança ao vento (a malha
        // parada não anima), lit = brilha (sem sombra nas laterais)
        static void PlantBox(float x0, float y0, float z0, float x1, float y1, float z1, Color c, float sway, bool lit, ref PlantCtx l)
        {
            // The colour's alpha is forced to 1.
            l.mb.Box(l.p + new Vector3(x0, y0, z0), l.p + new Vector3(x1, y1, z1), new Color(c.r, c.g, c.b, 1f), lit ? 1f : 0.85f);
        }

        // caixa de estação no bloco (0..1 de cada lado); glow = parte acesa (brasa, chama, cristal)
        static void StationBox(float x0, float y0, float z0, float x1, float y1, float z1, Color c, bool glow, ref StationCtx l)
        {
            l.mb.Box(l.p + new Vector3(x0, y0, z0), l.p + new Vector3(x1, y1, z1), new Color(c.r, c.g, c.b, 1f), glow ? 1f : 0.82f);
        }

        // ---------- itens caídos ----------
        // toss = vem pulando na direção do jogador (peixe pescado); senão salta um pouco para cima
        void SvSpawnDrop(Vector3 at, int id, int n, bool toss)
        {
            // A count of zero or less spawns nothing.
            if (n <= 0) return;
            // Without a world root, the items go straight to the inventory through SvAdd.
            if (svRoot == null) { SvAdd(id, n, false); return; }
            var t = new GameObject("Item_" + id).transform;
            t.SetParent(svRoot, true);
            t.position = at;
            var vis = VoxelFactory.Pivot(t, Vector3.zero, "Vis");
            // Ids 1 to 127 whose definition is valid and not a plant or fluid show as a small
            // cube; everything else shows as a quad with the item icon.
            bool block = id > 0 && id < 128 && SvB.D[id].valid && !SvB.D[id].plant && !SvB.D[id].fluid;
            if (block)
            {
                SvB.Def d = SvB.D[id];
                VoxelFactory.Cube(vis, Vector3.zero, Vector3.one * 0.3f, d.side, d.glow, false, false);
                // A thin slab in the top colour sits over the top of the 0.3 cube.
                VoxelFactory.Cube(vis, new Vector3(0f, 0.145f, 0f), new Vector3(0.305f, 0.02f, 0.305f), d.top, d.glow, false, false);
            }
            else
            {
                var q = GameObject.CreatePrimitive(PrimitiveType.Quad);
                Collider qc = q.GetComponent<Collider>();
                // The quad primitive comes with a collider, which is removed so the sprite takes
                // no part in physics.
                if (qc != null) Destroy(qc);
                q.transform.SetParent(vis, false);
                q.transform.localScale = Vector3.one * 0.45f;
                // One material per item id is cached and recreated if it was destroyed.
                if (!svDropMats.TryGetValue(id, out Material m) || m == null)
                {
                    Shader sh = Shader.Find("Sprites/Default");
                    m = new Material(sh != null ? sh : VoxelFactory.UnlitBase.shader) { mainTexture = SvIcons.Get(id) };
                    svDropMats[id] = m;
                }
                q.GetComponent<MeshRenderer>().sharedMaterial = m;
            }
            Vector3 vel;
            if (toss && player != null)
            {
                Vector3 to = Combat.Flat(player.transform.position - at);
                // Horizontal speed is 1.4 per unit of distance to the player, capped at 4; 2 units
                // away gives 2.8, 5 away gives 4, always with 5 upward.
                vel = (to.sqrMagnitude > 0.01f ? to.normalized * Mathf.Min(4f, to.magnitude * 1.4f) : Vector3.zero) + Vector3.up * 5f;
            }
            else vel = new Vector3(Random.Range(-1.2f, 1.2f), 3f + Random.value * 1.5f, Random.Range(-1.2f, 1.2f));
            // The random phase lies in 0..2π; sprite records whether the quad form was used.
            svDrops.Add(new SvDrop { t = t, vis = vis, id = id, n = n, vel = vel, phase = Random.value * 6.28f, sprite = !block });
        }
    }
}
