/*
 * Holds figurehead sculptures as dense 33×40×44 grids of palette indices (58,080 bytes each) and
 * turns them into Unity geometry and textures. Maps are stored as base64 of raw deflate: Decode
 * and Encode convert between that text and the byte grid, and Preset decodes the built-in strings
 * on first use and caches them per index. Build merges the solid voxels into one mesh and adds
 * separate cubes for the glowing indices, while Side paints a flat silhouette seen from the high-x
 * side. Both resolve colors through PalColor, so indices 1 to 4 follow the trim and hull colors
 * passed in. Meshes, glow lists and textures are memoized in static dictionaries keyed by the
 * caller's key plus both colors, so a key must always name the same map contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using static SelvaNex.HiVoxel;

namespace SelvaNex
{
    /// Figuras de proa esculpidas em voxels, na resolução do casco (0,05). Cada figura é
    /// um mapa W×H×D de índices de paleta; 1..4 seguem o trim e o casco do navio, os
    /// demais são cores fixas e 28..33 viram peças que brilham.
    public static class ShipFigures
    {
        // y é altura; z é a linha de centro.
        public const int W = 33, H = 40, D = 44, Count = W * H * D;
        /// <summary>
        /// Edge length of one voxel in local units, so the full grid spans 33×0.05 = 1.65 by
        /// 40×0.05 = 2.0 by 44×0.05 = 2.2. Build multiplies glow cube positions and sizes by it and
        /// also passes it when creating the solid grid.
        /// </summary>
        public const float Cell = 0.05f;
        /// <summary>
        /// Sizes presetCache and bounds the indices Preset accepts. It matches the 12 entries of
        /// Names and PresetData, where slot 0 is the empty choice with no map.
        /// </summary>
        public const int PresetCount = 12;

        // 1 = trim, 2 = sombra do trim, 3 = cor do casco, 4 = sombra do casco;
        // os demais índices são cores fixas.
        public static readonly string[] Names = { "Nenhuma", "Dragão", "Sereia", "Águia", "Leão", "Grifo", "Fênix", "Kraken", "Lobo", "Serpente Marinha", "Tubarão", "Caveira Pirata" };
        /// <summary>
        /// Thirty-eight colors, so valid map indices run from 0 to 37. Decode zeroes anything
        /// larger, and PalColor clamps its input to this range. Entries 1 to 4 are replaced by live
        /// colors inside PalColor.
        /// </summary>
        private static readonly string[] PalHex = { "000000", "d9a83a", "8a6420", "6b3f24", "3e2414", "e8b84a", "9a7020", "f2ead8",
            "d2c4a2", "c8322a", "7a1a18", "3f8a4a", "234f2e", "2f5aa8", "1c3060", "2fa89a", "1d1a22", "4a4652", "8a8892", "7a5030",
            "4a2e1a", "c8a070", "e8782a", "f0c840", "6a3a9a", "f0c8a0", "e88aa8", "fafafa", "ffe060", "ff3a2a", "6af0ff", "ff9a2a",
            "c07aff", "7aff7a", "3a2a4a", "b8b0c8", "4a7ab8", "a8d8f0" };
        /// <summary>
        /// Number of palette entries. Decode and Build use the same length as the exclusive upper
        /// bound for stored indices.
        /// </summary>
        public static int PalCount => PalHex.Length;

        /// <summary>Mapas decodificados das figuras embutidas (índice 1..PresetCount-1), cacheados.</summary>
        private static readonly byte[][] presetCache = new byte[PresetCount][];

        /// <summary>Índices 28..33 são materiais que brilham (viram cubos próprios).</summary>
        public static bool Glows(int i) { return i >= 28 && i <= 33; }

        /// <summary>Cor de um índice: 1/2/3/4 vêm do trim/casco ao vivo, os demais da paleta.</summary>
        public static Color PalColor(int i, Color trim, Color hull)
        {
            // Indices 1 to 4 return before the palette lookup, so the same map recolors itself
            // when the ship's trim or hull color changes.
            if (i == 1) return trim;
            // Shadow variants blend 40% of the way toward black, keeping 60% of each color
            // channel. For example, a trim red of 1.0 becomes 0.6.
            if (i == 2) return Color.Lerp(trim, Color.black, 0.4f);
            if (i == 3) return hull;
            if (i == 4) return Color.Lerp(hull, Color.black, 0.4f);
            // Clamping sends out-of-range input to the nearest end of the table: -1 reads entry 0,
            // and 50 reads entry 37. Index 0 gets a color here as well, but Build and Side skip
            // index 0 before they ask for one.
            return VoxelFactory.Hex(PalHex[Mathf.Clamp(i, 0, PalHex.Length - 1)]);
        }

        /// <summary>
        /// Flat index with x varying fastest, then z, then y. Idx(1,0,0) = 1, Idx(0,0,1) = 33, and
        /// Idx(0,1,0) = 44×33 = 1452. The last cell, Idx(32,39,43), is (39×44+43)×33+32 = 58079,
        /// which is Count − 1. Callers must keep x, y and z inside the grid, because nothing here
        /// checks them.
        /// </summary>
        public static int Idx(int x, int y, int z) { return (y * D + z) * W + x; }

        /// <summary>Decodifica o mapa (base64 do deflate cru dos índices); null se a
        /// decodificação falha ou se o mapa é curto demais.</summary>
        public static byte[] Decode(string b64)
        {
            // Null or empty text gives null before any work is done. This matches Encode, which
            // returns an empty string for a map of the wrong size.
            if (string.IsNullOrEmpty(b64)) return null;
            try
            {
                // Bad base64 throws here. The catch below turns that exception, and any error from
                // the deflate stream, into a null result.
                byte[] comp = Convert.FromBase64String(b64);
                // The output always has exactly Count bytes. Any decompressed data beyond that is
                // never read and is ignored.
                byte[] map = new byte[Count];
                using (MemoryStream ms = new MemoryStream(comp))
                using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Decompress))
                {
                    // A single Read call may return fewer bytes than requested. The loop keeps
                    // reading until the buffer is full or the stream ends.
                    int pos = 0;
                    while (pos < Count)
                    {
                        int n = ds.Read(map, pos, Count - pos);
                        // A return of zero means the compressed stream has ended, so reading stops
                        // with whatever was filled so far.
                        if (n <= 0) break;
                        pos += n;
                    }
                    // A map that stops short of Count bytes is rejected entirely rather than
                    // padded with empty cells.
                    if (pos < Count) return null;
                }
                // Every stored byte is checked against the palette length, so later code can index
                // PalHex-sized arrays with any map value. For example, a byte of 40 becomes 0,
                // which is empty.
                for (int i = 0; i < Count; i++)
                    if (map[i] >= PalHex.Length) map[i] = 0; // índice fora da paleta: vira vazio
                // The returned array is new for each call. Callers may change it without affecting
                // any cache.
                return map;
            }
            catch { return null; }
        }

        /// <summary>Codifica um mapa; string vazia se o mapa é de outro tamanho.</summary>
        public static string Encode(byte[] map)
        {
            // Only full-size maps are encoded. A null or wrong-length map gives an empty string,
            // which Decode reads back as null.
            if (map == null || map.Length != Count) return "";
            using (MemoryStream ms = new MemoryStream())
            {
                // The true argument leaves the memory stream open. Disposing the deflate stream at
                // the end of this using flushes the final compressed block, so ToArray on the next
                // line sees complete data.
                using (DeflateStream ds = new DeflateStream(ms, CompressionLevel.Optimal, true))
                    ds.Write(map, 0, map.Length);
                // The result is raw deflate without a zlib header, base64 encoded. That is the
                // same format Decode and the PresetData strings expect.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>Mapa de uma figura embutida (índice 1..PresetCount-1), decodificado sob
        /// demanda; com copy=false devolve a referência do cache (não escreva nele).
        /// null se o índice é inválido ou o mapa não decodifica.</summary>
        public static byte[] Preset(int k, bool copy = false)
        {
            // Index 0 (the "none" entry), negative indices and indices past either array give
            // null. Callers must handle null as "no figure".
            if (k <= 0 || k >= PresetCount || PresetData == null || k >= PresetData.Length) return null;
            // Decoding happens once per index on first request. A failed decode stores null, so it
            // is tried again on every later call.
            if (presetCache[k] == null) presetCache[k] = Decode(PresetData[k]);
            byte[] m = presetCache[k];
            // With copy set, the caller gets a private clone to edit. Without it, the caller gets
            // the cached array itself, and any change would show up in every later Preset call for
            // that index.
            return copy && m != null ? (byte[])m.Clone() : m;
        }

        // Hash determinístico por célula (0..1), para variar o tom dos voxels.
        private static float Hash(int x, int y, int z)
        {
            // Mixes the three coordinates with large odd multipliers and XOR. Overflow wraps
            // because C# integer arithmetic is unchecked by default.
            int hh = x * 73856093 ^ y * 19349663 ^ z * 83492791;
            // The uint casts make the right shifts logical, so negative intermediate values don't
            // smear sign bits into the mix. The result is multiplied again to spread the bits.
            int h = ((hh ^ (int)((uint)hh >> 13)) * 1540483477);
            // Keeps the low 16 bits and divides by 65535, giving a value from 0 to 1 inclusive.
            // The same cell always gets the same value, so the shading is identical across
            // rebuilds.
            return (float)(uint)((h ^ (int)((uint)h >> 15)) & 65535) / 65535f;
        }

        // Mesh e peças que brilham são cacheadas pela chave do mapa + cores.
        private static readonly Dictionary<string, Mesh> meshCache = new Dictionary<string, Mesh>();
        /// <summary>
        /// One entry per cache key: the list of glow cubes as (center, size, palette index), with
        /// center and size already in local units. It is written together with meshCache and
        /// replayed on every Build for that key.
        /// </summary>
        private static readonly Dictionary<string, List<(Vector3, Vector3, int)>> glowCache
            = new Dictionary<string, List<(Vector3, Vector3, int)>>();
        // Silhuetas por chave.
        private static readonly Dictionary<string, Texture2D> sideCache = new Dictionary<string, Texture2D>();

        /// <summary>Instancia a figura num parent. key identifica o mapa no cache;
        /// os índices que brilham viram cubos à parte (no máximo 221).</summary>
        public static GameObject Build(Transform parent, byte[] map, string key, Color trim, Color hull)
        {
            // Build rejects null maps and maps of the wrong length. Unlike Side, it never reads a
            // partial map.
            if (map == null || map.Length != Count) return null;
            // The key joins the caller's key with the RGB hex of both colors. For example, key "3"
            // with trim FFAA00 and hull 402010 gives "3|FFAA00402010". Alpha is not part of the
            // key.
            string ck = key + "|" + ColorUtility.ToHtmlStringRGB(trim) + ColorUtility.ToHtmlStringRGB(hull);
            // A mesh that was destroyed compares equal to null in Unity, so a cached but destroyed
            // mesh is rebuilt instead of reused.
            if (!meshCache.TryGetValue(ck, out Mesh mesh) || mesh == null)
            {
                // ---- Grade de sólidos -------------------------------------------
                var gg = new HiVoxel.VG(Cell, 0f);
                // Glow cells are collected here instead of going into the solid mesh, so each
                // glowing cell appears only as a separate cube.
                var glows = new List<(Vector3, Vector3, int)>();
                var cols = new Color[PalHex.Length];
                // Resolves all 38 colors once per rebuild. The voxel loop then does an array
                // lookup instead of hex parsing for each voxel.
                for (int i = 0; i < cols.Length; i++) cols[i] = PalColor(i, trim, hull);
                // Column offset that centers x: columns 0..32 become −16..16, so column 16 sits at
                // 0. Solid voxels and glow cubes both subtract it, which keeps them aligned.
                const int gcx = 16;
                for (int y = 0; y < H; y++)
                    for (int z = 0; z < D; z++)
                    {
                        // A while loop is needed because a glow run advances x by the whole run
                        // length, while other cells advance it by one.
                        int x = 0;
                        while (x < W)
                        {
                            int b = map[Idx(x, y, z)];
                            // Index 0 is empty space. It adds nothing to the mesh or the glow
                            // list.
                            if (b == 0) { x++; continue; }
                            // A run ends at the first cell with a different value, so two
                            // different glow indices next to each other become two separate cubes.
                            if (Glows(b))
                            {
                                // Material que brilha: uma corrida de voxels iguais em x vira um cubo só.
                                int x0 = x;
                                while (x < W && map[Idx(x, y, z)] == b) x++;
                                // The center x is the midpoint of the run, shifted by gcx. For
                                // example, a run covering columns 3 to 5 ends with x = 6, giving
                                // ((3+5)×0.5 − 16)×0.05 = −0.6 and a width of 3×0.05 = 0.15.
                                float cx = ((x0 + x - 1) * 0.5f - gcx) * Cell;
                                glows.Add((new Vector3(cx, y * Cell, z * Cell),
                                    new Vector3((x - x0) * Cell, Cell, Cell), b));
                                continue;
                            }
                            // Tom variado por hash + leve gradiente na altura.
                            float h = Hash(x, y, z);
                            // Varies brightness by ±8%, so the factor runs from 0.92 to 1.08
                            // according to the cell hash.
                            float tw = 1f + (h - 0.5f) * 0.16f;
                            // Vertical gradient from 0.86 at y = 0 to about 1.036 at the top layer
                            // (y = 39, since 39/40 is 0.975).
                            float belt = Mathf.Lerp(0.86f, 1.04f, y / 40f);
                            // Both factors scale every channel, including alpha. For example, h =
                            // 1 at y = 39 gives 1.08 × 1.0355 ≈ 1.118, which can push bright
                            // channels above 1 at this point.
                            Color c = cols[b] * (tw * belt);
                            // Alpha is reset after scaling, so every solid voxel stays fully
                            // opaque whatever the factors were.
                            c.a = 1f;
                            // Solid voxels are stored by integer cell coordinate (x−16, y, z).
                            // This differs from glow cubes, which are stored in local units.
                            gg.v[new Vector3Int(x - gcx, y, z)] = c;
                            x++;
                        }
                    }
                // The mesh is built once here and then shared by every instance with the same key
                // and colors.
                mesh = gg.ToMesh("Figura " + key);
                // Both dictionaries are filled under the same key. A cache hit on the mesh
                // therefore normally finds a matching glow list.
                meshCache[ck] = mesh;
                glowCache[ck] = glows;
            }
            // ---- Instância ------------------------------------------------------
            GameObject fig = new GameObject("Figura");
            // Passing false keeps the local transform, so the figure sits at the parent's origin
            // with no rotation or scale of its own.
            fig.transform.SetParent(parent, false);
            // The merged mesh goes on its own child object. The glow cubes are made children of
            // fig instead, so they are siblings of this object.
            GameObject sc = new GameObject("Escultura");
            sc.transform.SetParent(fig.transform, false);
            // sharedMesh assigns the cached mesh without copying it. Destroying it through one
            // instance would affect every other figure built from the same key.
            sc.AddComponent<MeshFilter>().sharedMesh = mesh;
            sc.AddComponent<MeshRenderer>().sharedMaterial = Sculpt.Mat();
            // Glow cubes are rebuilt for every instance from the cached list. Only the mesh is
            // reused as a single object.
            if (glowCache.TryGetValue(ck, out List<(Vector3, Vector3, int)> gl))
            {
                // nskull counts how many glow cubes have been considered so far.
                int nskull = 0;
                foreach (var (gc, gs, gi) in gl)
                {
                    // The check happens before the increment takes effect. Entries 0 to 220 are
                    // built and the 222nd ends the loop, so at most 221 cubes appear however many
                    // runs the map has.
                    if (nskull++ > 220) break;
                    // The size is scaled by 1.02, so each cube is 2% larger than the run it
                    // covers.
                    VoxelFactory.Cube(fig.transform, gc, gs * 1.02f,
                        PalColor(gi, trim, hull), true, false, false, "v");
                }
            }
            // The caller owns the returned object and its children. The mesh itself stays in
            // meshCache.
            return fig;
        }

        /// <summary>Textura da face lateral da figura (D×H): para cada (y, z), o primeiro voxel
        /// vindo de x=W-1, escurecido pela profundidade. Cache por mapa+cores; pixels sem filtro.</summary>
        public static Texture2D Side(byte[] map, string key, Color trim, Color hull)
        {
            // Only null is rejected here. The scan below reads up to index Count − 1, so the map
            // must be full size.
            if (map == null) return null;
            // Same key format as Build, but stored in a separate dictionary. A texture and a mesh
            // for the same key are cached independently.
            string ck = key + "|" + ColorUtility.ToHtmlStringRGB(trim) + ColorUtility.ToHtmlStringRGB(hull);
            // A cached texture that Unity has destroyed counts as a miss and is recreated.
            if (sideCache.TryGetValue(ck, out Texture2D tex) && tex != null) return tex;
            // The texture is D pixels wide and H pixels tall, with no mipmaps, so each pixel maps
            // to exactly one (z, y) column.
            tex = new Texture2D(D, H, TextureFormat.RGBA32, false);
            // Point filtering keeps each voxel a sharp block when the small texture is scaled up.
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            // These flags keep the texture out of saved scenes and hidden from the editor. It
            // lives only through sideCache.
            tex.hideFlags = HideFlags.HideAndDontSave;
            // The texture is registered before its pixels are written. The pixels are filled and
            // applied before the method returns.
            sideCache[ck] = tex;
            // A new Color32 array starts as transparent black, so gaps stay fully transparent.
            var px = new Color32[D * H];
            for (int y = 0; y < H; y++)
                for (int z = 0; z < D; z++)
                {
                    // b keeps the last value read. If the whole row along x is empty, it ends at 0
                    // after reading x = 0, and the gap test below relies on that.
                    int b = 0, dd = 0;
                    // The scan starts at x = W−1 and moves down, so the first filled cell found is
                    // the one nearest that side.
                    for (int x = W - 1; x >= 0; x--)
                    {
                        b = map[Idx(x, y, z)];
                        // dd is the depth from the high-x face. A cell at x = 27 gives dd = 32 −
                        // 27 = 5.
                        if (b != 0) { dd = (W - 1) - x; break; }
                    }
                    // Gap pixels are skipped and keep their transparent default.
                    if (b == 0) continue; // vão
                    // Darkens by 3% per cell of depth, capped at 35%. For example, dd = 5 gives a
                    // factor of 0.85, and dd = 12 or more gives 0.65.
                    Color c = PalColor(b, trim, hull) *
                        (1f - Mathf.Min(0.35f, dd * 0.03f)); // sombra para dentro
                    // Alpha is reset to 1 because the multiplication scaled alpha along with the
                    // color.
                    c.a = 1f;
                    // Rows are indexed by y. SetPixels32 fills from the bottom row up, so y = 0
                    // ends up at the bottom of the image.
                    px[y * D + z] = c;
                }
            // All pixels are written in one call and uploaded by Apply. Without Apply, the texture
            // on the GPU would not show them.
            tex.SetPixels32(px);
            tex.Apply();
            // Later calls with the same key and colors return this same texture, even if a
            // different map is passed.
            return tex;
        }

        // Mapas embutidos (base64 do deflate cru), um por entrada de Names; 0 = Nenhuma.
        private static readonly string[] PresetData = {
            null,
            "7Z3LlqQgEESplVpyjsvazP9/5yii8sygRLvVjtjUw5xsatRLmAIqtUiP6nU/anxRsdZtc1wywM0RBzj5p7g4gZt/ep/I4OVI/Ak/RyoA/E6/jZn/iC2HSsnJodKS8ns5FEVRVJ6U6gzKIRIrn8RaIZqnGOjlOKPHUaCNwe9Mg1jsFd12iHtME+UU9ff0+75aBb5a3dRXgzb6NM/ujWyP5rWDxy1F0VdLnhX5zef6atjjHOGr5d7CzUHjTVF/0FgLJA48K/Kbz/XVsMfBvhq0sWBfODmkHUpYU9QzjbXo5ZCvVl/5zef6atjjKNDGIl8t3910cvDApqjnGWu5RiqTOPCsClVJkN+8ra+GPQ721ejeAd4XTg7QO/O4p6j7OWv5qhqQGPpq9ZXf/Mu+Gt47gPvCyaHA/uRxT1G3M9ZlV9XCqOGCccdd18mj3UxAFnJrwH19NexxsK9G9w7wvnByKJnmPC8o6orOWhdUSRQ6+3NZpm0jaeXxESZAuis3ByRT3MJXw0pO/Zicgn2h5LubTg6eFs/Vq2Irdf0qiezDOoHmjq9We3y18nw18pv01ZKvRmPAtxzSAfH5fHhWPJrVr+/+NTwcqgPwIcdDclYns3xksUTz6ezvBC/3xfiIfXflnjGjp35MjtdrKUBz8TqseqRJ9bl5h4DPB0RcNuAlBLxu+TP/jMGQWY3G9Bavk4HHHe+8K/eIGT3YV8MxOQW+Gs2tnHeXOLfyB069zwdEMKAq4PXKBsybYMD9YE45nlI6+0Uv98X4CDfHACg3jBJ8tdlqI1K+ehhu56uPWYFKoxWoZhGDTw7YiBwEZFBd1Qay+ufU92/ZeOv3+y2vkzEH7JydvZ9yFsgpX203zcCPffXaEczvIl89uKwf34e+2usKiio59WPd8TXO8kekoSKI1Z8PODmvEEBW17J6feMHvF6sgVxaI2lF492PAbLxNgHifL73/pnyWcoNIuWGLSLpqy3MDZZDXz19N7gWP/DVQ8Dq8bNH8yFi+RTg5Ii2F/vqOSTbLVoU53fXI1hNmNdy8uXDOvr2p1FMVFsW17EaBlhfLRj3wvl8R8/oWYiYrFebjRaqiXr1itupGDMEvnoYXBqbTx7N/e1zhNfjDAnae20cAM1FEGvhGgcEbCkuTdp6fS6AiN9sw0Jlrw0eqhPcfr0euy+ewmqUoWTFot+cKa++GpH3fb16cubByEMftTPuPV+dDNhyJGE+3zec45LWvV/r1X3SumsNaK4dZ57pOFfS5kYergH60s7cfRGM3v6Au/cXscmOvokCyOqTWV0vvBKoBlOry+bz4TruzvWrsyR2rHl4h9QriceVnKAkHvU4oTMPepwEzb0eJ8XquTyitfX+KgXzjeZp576hWrqE0egaZ9rcS11vQSUne48EtNHuT41WZ9BoFpmW5i7AMTloXUZ4vYlXAysdjy9kEEYOGDQ7x3Qa3tsx/crYbrSygkIzwFTZSFWwtLy89rwCbXyMug4M8p4my4i7QncVM+XVF08SEGb0XHnk4ZCo5MTOPKipJ5y5wc8cl6S9S/MEzD0S53/n0mns2hcHrCUO12Ypms8rjnWHY3IOeHoFXGUXrgYGVy2o7HFGPK+/M43q8VvbxhzKj1gnB87nBb3iwpAnsLiS1SjAzHOXlz0pG3d82pl16oweO1glrMv7xjt69mVUEg8qOakboG6OREn8EmuJY8rBtcThmof1c0gL7h1UP73il321/zv3VjhXmmeL3fB+OB5oSl99FIoLAkZfLcO8aJ2M35vRI1BuqZEkqiROREjiPhgjHtbU41boHowjD9oY/9CgjYn/q594Rs8Ba4nTV/+Qry6p5ODnJUEU4wC4Tg6ez6tvYaurbTPMUF9U799wT5w4U/78FahCEmuxt0id4SGJNWhj/EN7jX7nJdYSv4evvn+9urB6gNYCPaBejdd1h+tPgjY+psTxAyiuHjdoZvTgK7mTfHXbtg6hxk+pgC1HIqCfAtYcbduLVRj66pN99RWqBwVPhbvHXTlE4oLnkOKVgLn45EGqRTGesKPhhJ3cUWvA6ZE4QGnrk9iwuA1TtA6hou1zwJYjDlAmYM2RgnmBr26axmybXpO+2gRoE5gi5RJgMly3Xn1o9eAfqh78O41yZc/nBIYTLLsI12VU0G9qPnaOrK4P2JDmDTXZvl6ouC7c6n7pRDgruwbbIxLHLG7byFcnYO776oTz9nx16pSZCdsbJKc42TQzpM1rnw3o7Ws+IJ9h/tsL9RWgudrjq/FduSNqpGVPddDgwlzG4BE1UtpF6mAWpziaDWhDogYBbSpAJQO2CLeovn2/vrMPRIj/nX2/PjEh3G4/eVf+MYqtD3tbr5VoOZzRs5DY8FBlQGpyZEBqCZtHsQ3Iw1zZgDmDyjRiaeOJK1AhzwprpAo/hdjmh6axPoCiTlSLtrUCilsRtOumAhQ7X3YpO+0EeDdAU5nBHVLrq6WrzanMIs6Un+ba57yWgZzJkMGgAezUXzRCQI8CmjGgEQMWXy0E6GyAcnw1qDbVreyKPCtFUddU/bBAfIcUTaWfUJzbiFA8U3DKkOFgs6BYDNBCgPICst2BrVfnUWzr1dKVf+UTfkliirovi88P2FXJWRGmlpp5FqQ2QCCtGXmIUKwRzLXEatF4K0viicX11QOKosjqY9Vk3vsonlm9H8Xx2zigAwHm6iCP4i0DjxiKom4mD1wJijUBiptdAU3i/ZGsti3vMj+Coijqd0krfIp9bhqkMKCM1XnUBgFZZ95lA+wv67LenqIo6iKeN2UYD0FxGaurUCxbd4qiqEuTuBE/FwU0+Y/HsBpad4qiqPt43viLQ1AsB2DjTdJSFPXXUXx6gEKfKYqiHo5i9A0OgKSlKIqiKIqiKIqiKIo6S/8B",
            "7ZzbjqM6EEXrZRQZacSzo370/3/jYBwuGeHabhuMgb0U9Rk1dRyTwPJOQUeEZOCc6118c+/6AaXEb9PGGLeFMSIDhPF9XewZ5jHAHJ0Dc4yNsMzRRSep7+cyx9gLAea42s/D3gtBc/SzVOc4v5/KEaPPcXqt1GMy/l4vrxVPXfIs0Jk1Ww6d/cdZbjGxA3OMqnixuWqo+H6WrzgC5rjaz9z3QsAcV/spaGWV3BVHwBzn/RR0zAlIELrLkc315YSQM4IzitXqmYWy3PGWW5k4MosKubqG5VrI1WBV3GPFETDHeT+BifXwj2yOsj/6vBleq6JTjxDm6hNydQ3LXSJXl684OFeDOd6ok0Pbk+T8wH512oqDLScob9boHrRguRZydYX3QsAc2ckhv0/W4IDSz6ziLMdcXTHLXcJyXHHW+yklnRwm8+d1SST/zEq+P+Lp94Fgy8H3YhwDnLuoy+rgM+hzFJQ3ueLsteLg9wIlMfKwLkrhmYW6B5e5D8Raq39+GAr0frUvKLkql3LBq4n1Hzfm5NjuwRVWnB1yNb5CSp4la3BapPVx87sH++Tq0ZNKrrYeJVfbQLyT8ymI7udUoHxEAdvDGDw3k5YLhz5fwMSa0j1sfcXBH8TIw84LdMQZ7aj1G7thDAPyppLMR1NquXoSaQ9UHM3V1uqqhQUyF+iq1mQNBviU8ICsdNiDzziow1ElV1/jgxhpgs5Ib0zn/D+2VW0GTXeDsI1BXZL4Qa+KFqfixbRO92h+AXY1LEhwNXQ5qfiBFN7Td34nBzesyJNcPei4E8XVg8w74yTm6kH0zprBxH4UVbUuV4MOpWJrwRDlBXVkzuBdU9aFjZryXL3D1WpCV8/bfcFctenqvh+qehd1NeweFGuQria75+oK9+QkqJi5muzlav9rN1S5UJXlKLq6pqtfrxequMORDVvBuKGN//Kx8AopVUwqu3pVtTWEN5DxDjK5EmtA5ldpaNv3+62O8PYUFdzD1T1SMSzg3y2Se7na/9oOVTZUnePqcpnXcHXKU4Dsbe0QmzXdvwIFBSnJ/Aau7ntYwVxM6hH8a4J0c1zd+V+b+WfE1SujN+rq4wusBesBLBA7u1pZUHyu1mS9Q66+Se4W5GoBf5ggvOmONONq8+Vqs+3q1WMzd5tQFby+OYS1w3ZrTfTyZPsyL1dxkqu//psHTMWXiM0NqP6/fxBybA9kcbUc5urVIxLdR1dLy65Oybylrv47EH5EZjEXRF+IcZOynRByU5cn9EDKXG2+XL29YnjRGa+47tKx2Us4/IiaOKj4r+QVjBWiypwQQldnu3r1kM0hrJ06Jeeo2NpfVeS5Gsdm5mpCSNOultHV2bdwF6t4B1en3CjykbnkFxBC6OqTXA2fwpeMFyZ9+r60q/mNIoSQTEb5LVcgdRej7Qe52qxcbU5qcfDbnwghTbv8czeenOtqPXfL6rbAbQWuRNq0iulqQkiuq9W/W2zC1X7L6Oou/7bAaxRQ5oSQiKy7T38k+j18vxDtcbdwq9u/ZhG14LhdS83j/68F73H8Q5M5v8qPEJLr8tAgES30Jos2P1eXuhq6XOvaf88i29XseBNCDmPlaskSKbp8uYOr4VMI2k5XE0LunrzhhcEruBrtRUJ0p6sJIXT1DVzNfjUh5NQ2yfTIs9xdXM37QAgh13Y56PTWEGmFa4vwKQRtF+1bwgkh5PQ+yvTIFakkbj/S1YK2f2bBt5sQ8mDdJyTWTvUkFCl4ij8TRQU/WgEhhJAm+OFLQAghhBBCCCGEEEIIIYSQ1vkH",
            "7Z3NkqMwDAbNjeNWmQoH3v89NwFCbLAkBwwToPuyAX/J5meqRxGCce47vPfGslci/sO6gPdGwgp4byS2B7Y/yQJvVJAwPi0HABcEVx/h6gIyx9UAsNrVLlswe7n6IoEirjZdDgDXlrXp8tWuRubHuhqVA1zX1hTev+BqmiQAcOvC+0YHH2mSAFB4/0nh/doZBpYh7w3VmoGbuRqTA1B4f2mYfmfkqFnMJ1ztdRN/L/MLDYrQ0AaAb0u1SQqRQEJVjLcjBcUqKeLq5sm41N9cPNNZIPFaosBfuZqGNgDsavDIDz70RsIwWt2btujk0UG1jZJIrduBDJnT0AaAS3RJXNKzCYGEKhzNGSho7tIm4epmaeJGXs9x9XXqapokALDQm7H/o8VI1cH9xo1QQQlXL2QuaFaU7Sywi4pP42rqboC7udpaCBKhHiJXG4X3vKO97GcfdPCxgGmPcDUNbQDYp3fiZwKJTRIqOvxXVbVp87O6moY2AOziYa/uT46PxCp5b3wMk3J11NBOuXoWSH0ZUFsk93I1Kge4lIqNJbVv65REtNuHLW03TmzMWi7bjy3acyDncXXddbqr+4D2yb4C/IADQKRIfWczyfej6tSgSOzqbwdFjnN119Vq4KnJulMCXR+QXTsFxPd8DLgdA64PqJ/8M8CP/0E8Ngfg+iLWVxq5xn3vFs27lHk48xffpffwpOL0VF7UJNmg4l60Xqlo697Wumjrbm3ATQH3wwE3BlSZG7KHXNM+Ho+NjwAnN7G12qiubtxylDrSb5Ccncc4f+To7PX95kDM9kJfNA9lsdxbUKteMzBZUPLcLwTcFHBrA86S/etBWkvmrbXethcImCrG1VACb+xdyNPakbJtOELisi7/tK69kO0wSUKbA4FH0yLcHsh7kk/DqIH2hSzjKSDLfAjoktM1d4qAax+7u9r8dQD39PBnzahxBfMKbpa2w8J7uRFFehl7+ZCo+c3d+u5vWdB9ocn00zgqMIhWeCsGVbet8jLbAbGwngK65FTHXMXVB9TVqPrmprbPnTNO8JO8unBv2Et5H0ZMNl1mN2eJwbVym9365r65exBqsvvpwGBiOTCaWKz+3yoW3ygj4OrtMv8J2xfogWBa2LGqzlkP3ZucC0nvaayjkfIcyDi9IPbZd29xHNDBKBQYTSwG3i0O6evB6En5jTICU+Fdn13FmBZOgTIHEpk3oeZG2G7ScyBZrh70I7v6Ni2OTT2QOuiB1Ot6ICWaJJgWIF/E+lqjzoHIU31LV8/a0cvCeh4QWja9ROXmTeYk2s2bJC5okogv890kcWph3XX/nCrrzv3DtACbXW0smjL/yDWWavJqH6mNKJG4nXxU+dhi5qAZcyA5gdb4iqK6fPC9fj4OAJRDPMc89nBiDmS+nTGzp8g8z9XmCRpbB0X2b7McESh4sox2gLq/O1cuAShAZazkXtwp+Te9os3o4GPqLlG/OvWfJq7Tugaj1NvaRblIIOtUF4pmgEImroylSkyMK74STwGsgqvvLY4tzqupxaHDREdFD2QM9RXCug6G5bADrubB9UAArmHiYbFSXV3lyDyL5BzIIlBkZu8IVx+AeSWN7QEA+PP2xLhaxNVGXe0qscatZLMaA9frZvZK9UAAAI6qmvvlQ+rqb/5iY7oI7jeXAT5hADh91fxa315XF+hXmwcfAQBu7eofqasBAHA1dTUAAHU1dTUAwO/X1RueAAAAlKirAQAAAAAAAAB25j8=",
            "7Z1bc+M2DIXJh7aePnUG0Nv+/9/ZWOIFAHGRE+3GdoCZnbbrE0ci3U/w0SFVSlZWVlZWVtbnCtqfzwuysrKysuzCLwt2FAMg+K/fy363UwIE/3oAmPOZlZX1M1mNiB+MrDYoD8FgraqAUeiAen8dMRJYnG4HaeHcP4usrKys73coPEAB1J2lWE3SDgHorL6/0gQgrA44BA209ePfCn+Xg884Ua3AWAiUY5gs33+FOgTuWcTjEI9kVlZWls9i57V6eAfV8CgOwDaBAqI7HakA1jfoIK29vXZRrAsoqmMBKgeJU6AcJH0Ltf+PxiEeyRNzkZWV9aN7ZgM/B19wCD764/WnhQDWZlMIQDa0FTvNuw9hshrPsNoTdJajOAZfUI5ueyrW1joah3gk47nIysp6axa7JiuxaSta8BiC5W1wEfC8BigCamLsf32nIxOQvhMkq7lpzf96KrHId5DKBwT3s1ha++WSA0Lx4EjGc3FiNrOysl6X1K5VzFzY9bs5LAJY6CIFlaC4qoIJMoHoOu8yUhQrJAWT1XBSgJR+rmD3LhYF65zHJaefxV3w0EjGcxHPZlZW1jPD+HBA9Re5h6q5sFyAEsWrAGSvuAhAdN2rYEi6T20JKjMmKpBAiEDxAKnIi8h+exEU8x3YWWjHwMZBnIUY7mgk47mIZ/PE5+Gqut1u0eu+4uuC8Biysp6L1NMBVV71rWLFZF183FUAILGwCOCsAFTB2lcDEYAquAPUE2APBk7S1ugdalkOggtOj0M4kmQutm3T5mLM5nYvdTbbsXaB+ZnZBV/B4O0WkPQlBCcuB1lZjzbO3mvTRTBAzq1i+a1bClB+b18EVTggq2D/LYgFTAGUnqPTBD0mTZpdKWjJO5LN4IKezANDsL81Z/XyDvJysB4kh/ldsJO29q8Ly0huRy0j2edi64Wg3N9cBOuMb7PAIbVH623bIebgPMLg7RYoXkJwgvZZWWV1EYyu2jU4NS85Mpu5TasKLLOZfEE/YB0KOqxXwY7ayWouGClqmrumAkSUMNcEJRAcJ0qO4WAgtAa957THaU5M0tOcI0lAKqN7hkDM5kYL1iyJEHikNmm9DVZvLssdmkcYvN0CxTMITsA8O/MsgVMzsBsYnL6XbHiowoXVBBi50e1AqiOog9W6oIHWEOBkNWqG92A1oO6I42Axe4fR0BKY13EMhJLtGGqDOe4CikmknXkbScZJ0Tiznrn/FjFbikB8HqTAR7XG2vbCzab5Rli9/R5O3m6B4uuCK2D+by/XL0qI/Tg3Og7srncGfYvUMllr5MK2PBk4AjgjODxiVXAsRzmIqQg6aTtzpaA17HOdzSoAImjv0AnH3qFAPwZGSZwuyn60VZC050LISApOsmSeKaCzuW0LrPnnYRX4qFZY21B9uzkwHwwzYE4ot30Tiv8EzM803uWGCet3ArLngHh5XN9sLo6X7LnR/MafKoD56w0BygsNKIm0QAAFJmql2UxXIaIiAEVAreLuN08Bb1hHhnocg6DkDFnD4l8csK5jQnbBwkmk2UVLYDogTWA7ILvgUVZvgtWqgLJ6sy0S0yZJVme9qsthbh/h53GLYvQWeWfQNJtNu1qarJqTEdnVx71DV4CRgMQzHEED6RrgXgXMS+43B6eAO8Fz1752aRCQm2fRLzm6YI7k2vSKQIwqILO5rcW/SCmCANULSs/BnKB6e7zxfgqYX4Li/dV/7uW0W4m490F1tZeh+XFb32w27Gq+4s/2kl03ugU9AoFrV9+P1BNQ2mrxa1WweQLOyB6xHoLFKm6s7ptKKWbyuCYpZnMztclAqYI6sygKSOlSdEPgttXSBLkM5hPVv6XxDl2UF7q3mKx+G1R7u0P4bnTxE72GXT1/U2A2e3Z1++rvCeACAdANnbhAsHjC0BTIhnb01cDSdOTGX/dAjmMwWQ2qGz2ie30kNZAOZ8sROHb1XeDa1dez+gKYn3G8N5/llOafzaL8mZjHf/dKzL2LA2Jko4sIT687N/tudPHNZseupiarbTaXyGwusRvtCyoYyWZsoT4hIPGKKlYgLncGpa293Bns7fRIV69WMQ7XHbW2eBpXul3dwn+2XX0IHLtaJEHgiVj9pduXhdFeZ3WYG3yOlY/J6ndiNcWjb1dXCO1qynzfbHbsamqy2mazb1fvEAsEnl2NrDlW49dktfguYLlkXASsGx2CuUZRms099qej+v57eiwQjFuHIwii29VHb462Xc1Se6bA5agg2VOwOob5uRB4vKQnXp+ZlfWoXa0b1l42uijparl7nOdGm+lq5qE6ZrNvVx+3Dn1B4GejY1cj2/euEloCV8FIV0tGHoL5iIO14+1XFMXP7kEQnKepms04bz6qdwYridQYgjmbuoB8HjTB0/bVHmsvYXVJVGddWXZ4uiiZNt3rVt1oy8+uuFwmUN+tMzCbfT/7iMN9UdC26NAEQG4iIl2/zexqKtDc6A+SDqhb9xbb0piV1RXYWehudL+qVa0rrjNSYwvmbKqC4N5iTVZnZV0H62pt+OHa1cXLRpt+ttg9znSjXT/7eJNIELjRY9GhIYBihacrD0/PpzluUtCa35mu7nb1YHHr0OW9xZnZgzV+3d3odm0EVP3quWPI2JNJsavHdVG3OMi9RV1Q/qxffYXF8RCrf/0qPqwtwS5KvmRdCetqPwXEtasVPxsh9LPFhqW2Xe0Y3uzmo2lX+4Z3R7EXnu6sDgRoCwoVkI5YE6zZ6COz145BWVTY18Is+WwimCPp2NUGrMWC/4jVr4LimNUlZvWwoz1WZ2Vd7Fm7Xbex27HqZ4t1i65dbeSzuUXq2NWu4T1tWtuNHttomHb1vPlnxK/n7UEjfj1a8xmbYwLysEfULBAqUMLTc91iVdYtzm1NNcOb2tXHXHh29T6bvl195brFP9Y2RxaH/Wj7tDiyngvjdrq6qGu0NTMcjEdD+Xa1mc9mJqvjRscCAd81oYhy32huV98Fc9PUNX7dBAj6fiPLO2hrZcju1RzmdVocWmqP7UF7jIPqZ9O5MOPXbTZ9u1pjdf2OrvjKFAfksyezXgnW1UqKOOnq9sO2XW0Z3mLvN9vPVrfHZsvhfbu6Y9ARwMxx8HQ10oUqq2A+INcR4OiKp6A7E5U8DR2HgMWvD2eEjYNieLORVOLXbC7sdHWbzWifPbhsn73fjOL4xuCuyf//s14K1sZmIJMSys7TvVsz9/rojbFjV5uGNzNZbbs6FljhaXJ3Ul1pPkkbCsrXBKUwBU7Dm7w+T5Mb3siualVbO4liLhaBmE3piC+fB9cBuYi0l6A4HYysd8S18y3QiV8XdRF3ZHiL1J/nZ5uOeGdc+aSfPbaOJg4Ic6MnKenCRWQxPdFY6wLySxQBciNKOQbmJffoXjdEKEtrg/zsiGXfe7wD6ZkXC4MvudEf23bNc2FOpeF81CaJs7I0z7paj712/Wx1GXhoeMO6q6ruZ9uCATnDz54YrCxBXSkoC216586pkrRVF8wHAYSCYh0DOc25vH26KTSlQRfhkGWMFG6IG33eItz/QpvN2XVX/fNwwfMWk7RZWb+D1hXth1p7fra6DLxwWHt+tuGICxdWEcyONBKs+56qrF6fUt6f2RILiiUAdj1UjgFEO0vOQja2myqQrOYCyerlgWeID38esrKynt7wrhAb3sv/4l4+23DE96TcvBiobjRhdVWewsVQTLbtoKQVHJUKpHu/qgKCYvQFBap6DLJVHWfRetvFNSDjoLOaCVZWi9nE3G8zK+udSt/9mrTW6u7X84cdw1tdJ17opr264U1Jilp4erxcdFaDTmKioIeovgX78uELCrsI9IuLtBWAxgGlzcAeUKDAvPRNpYDi/uHZzMrKemcTxTa8l+Cd0rc7hndRV5qLbhGR5+rENSMgMRNMBT/ESACBoPD1N9q2ADCedo7qOHC7ekfxw3ORlZX143ntsnw4GbrJYm1IQjFnOeLDhWUlUAwuqwt/uqIiqOyRXvreKuyZYdrz0kTf/fA4xCN5Yi6ysrKyXJZ7nZ6T8G4/bOxYsv/w32tx0WcExWDxyPJpGO2w19Ps7lmcGod4JLOysrK+s2YEfAVVSNqvC4gVs7fxxfx+YG8mzs4iKysr6+08lNa2msK//rr/AWj/3P9bCKAJEA+RLqimoKE2dIJrcjgrK+sns9oTdLrSP4YAPynIysp6sfof",
            "7Z3beqM4EISbC6+4l3U37/+cizkIqdUHDIbgpGrnm02sCsRJ+FMuGoZo0bMUtYq13jc8uZwNtJtwDXfYxfEvlP+9qLZBZDtIlb55CIJuK48fLmHeZNiXotjdwvEvlP+92MJqm/XFNvCjD0G/itUI3htZ7aLYz9WHvxdbYL6J1YjdEHQ7vXH0I3if2oHcJXgTcjcE3TpZ+8nbg/3XBu/E9pC+NHi7v3m3FNooSSDoK1l9NHjTW6fUdkHMNqRBNYkHcUO1AW4gwXD1s9jUgXwieJObu8et4MCBoAvUtQenvn528D5WszQk5ixOIooT6Y4kwdyk/WBhn2T6kQ7kmuCNkgSCbkTzznhR/FosDO3R33XvwNwhcQOxkpQtiTlrt7A6MhTH93P1cRR/zdTfhuANQdAPsHo8Ovlitzqao3tay4aWD/PSjLyGMBmFM1UZokrWbmH18FC1i9FiZOI2FwuGH0Dx9wRvlCQQdOPkzZdWmvOjf15Ji4PzY3h8YmXqRqhywqTUpZLEjPY1iyUS1ywWDRw9nPY2aE8ZwL7J1B8ut4Ggb1LbArDFlDqerFdUjx+9Gtjhn1k9vDE+VgMmRhbqGaNqjsTosXh8vyZxDSIf5pfMgdzk5CMut4Gg6zKxu55sUG9ideqUF8Xd3FE0ybvO3a+3po+rATL83bFEXxlqUIydCD8zWLNaqKMjez53mAO5RweC4A1Bd0rNXWfWH2VoltZfudg0cIBXx3Z+Mz9YH/6Fd+47KsJMvUhJ4vbcYqxJbM+BkEB7/gW7YA7kig4EwRuCflH07qrsK7LadCwrmmPtRrrlgK6O/iFXxzI1M5jXuXkib0kYcWaPTeS9OYBNiVEufWkHcpvLbZC7Ieh8mmcSqyjuJhLrhvUkY2qCdxXqF2wWhz+fr2ZnH0maAyFWeCtzIMHro8NJY+Sf7ED60JvBOwyGYJx87EdDr7HWNdBzNhg0Hg3mj99gwDEIQb6cka26VeYsnntnl9W52eaNRIXquJJsbT3qdmL8dEIIuc8W50AmgzwHMlEshIX2/BlTtQVSY3E4WlAMDLNQPFEwqLuYMTmA8mmCVkOta6BiFzpmp//oNAPNButH2PttAF2ox2HDHyw4Jph2zrpTNsq0qtg2kVZcrKan85EVArUPF910Nggze+OjI0hJYTVlFJM4BzLDfsK9MAdCsTCIz/5Z0F5F8boFBcUhfxIiisMiZRdhVdxleBYGmcWFgX7KQN56dlgsd9ahz6H48Xgc3MKfZTU55xabrjmwXEzcEZr12lEeFvnxdY66NhTz1VFkdcHi1ztxocxzyt2xmQOpYN7MgYxbKJN5Uli8BO9d/UMs2gMNxUugVFCc8+awjV2GUBjCXQ1UGGifgewdFNtAD/MJVHsoBqu3Kuww1CQOoVnqDBTX18IIhnq+ujbw+erEDInNVy8pfDHwmb3lXGKcs6Q4BzKyeKwOnsWFlatjYvGMYhJnHl8FxUtBPWvXzwatoCgYFh1EyRQ5bKg4KoHuuOGCZzF9FgMfDFhng9GhjIZzGQXDVpiD1bsNKRm5ml0L0/waWHJzp5yFq1C9cLFvexEq2+uBgpnNEqsXgzgHMu5rMCzBu5kDmdcXh1wfTChWyoPxRfe4rrz0dguKEOx2IATH8UWG4eA1n+fjMTuUL/XjMTton4GyweLLw2aMtw4DgvdxHb9YhtQTlOX09OroqzahSc0ZxeLMHmc1v3dTbYgiq2lkNYmsnmH8Iu3TCGKjwYpys6GnU9qDOtL232wYj24j/S8gVb9QtoEKw3msvoPhS1CMXK1X0t5qMuerE/G+uq9zc/X/irRUz1eLhmK+OomsTiWrF7IvBjaz5xrWi3MKg0yAMTZ7DajdoQavpg0/WVBcZlhIHNT+4qF2GK5hJbHK4sKg0eO/STpDZgN9twEovjGJ95xb7KlhcT1f3VPTV0fDwG7iVBvq+erMzb7I2gWKpQm8yA2xKGraCw/zeggKq2Px6j2/r766J70DsRxfUHGE8KZjR8WRGw6t43ANa8OhdhwbWP3wMusvic0g7a9XNK5bjC2rSWB17MSuIaWcq1MS73knzOxVpG1m9hoDvWPIaW1snK0OZDRYHchk6K3cHf5AxRGmekI1rA3GHgPl3K2eHCwMd2b1NVUw9MtR7V0sY05g50sUi6G9sj9uCwxtvjqKpI1vsrrdBSmwNqa4coNhdCDTH6MD6Y1G2zP8opIkk1j5pbV2ILTHQIVB+25mlv/zSPsPpIXuzGoy5kAmFle5OvAOhT42Xy0ZBFSvn8PuGwuVpbr42nwa8zDXDYdnCMUkiVGS9JgD+egciIvifyAtdJre7at5h0G8r65RLNy7SWL1erF5ZSjKk6Tc1j+1oVgKyuyd3vogF8W+YR7zsEqSDwyK9EeuQwl5OfxQzXLZ1TR6RTJvYzKoJ95mA9ln5oh8AwSpMHXXP8Nqc33DfHVS56uTlYDZ/VVFFMcTUHzccPYkyZKq1RnukGG913DVlSzmZYeuAXcUgaC1qPDWjAns9e56cr8SpQDcS1G5RHXv5ObjKCb3mmPn4N50j4otgyQnDYq4u8D9QCDo21DtXguTDMqlFqm9UFu4hvdAevzuDt6x7R79Jl4Kg8LRPIuiorhfK2srNfc6q82ShDbcauMCA+7mAUEflPGvQG1EsbuFz+oQaQ8bpqXy7x2GML9yD/oWZsh5LKb97YFfL7igRf8AQRey2lv5SyheVoLmq+ga9hiIGfATCEHQkVi9LLmG9/qHcwsKZxfsI0XS2ns6boAgCPporCbak5uP3y3wPIWG1cEIxWIsBoohCILOR/FBAwRBEOSh2HlggwEohiAIOoZi75HjrIYgCIKOoVgcmHgP5hAEQdBBVAPFEARBEARB0Dn6Hw==",
            "7ZzLeqsgGEWZZMALcCb68f5veaJcRECwovG21qBt6o41SbOy+0sqRIA0iAXkxLaAlJVELSBlJdEeaD/IeqB+T4radhcRAPA+cPWNXF11+Rjhlxrgfa4WqwVzlKt/YPtruJriDQBi87O71dV3kPlzXL2ieAMAxRuZMyQBgGsW7zdMURiSAABTFIr3tYYkqBzgubJmivIUV1O8ASjeyJyzkwBwb5ef6epbyPwyrkblAExRzpG5CgLq1a7m7CQAnDVFUWpy8ffr3PZZQP15D3dxNWcnAeBoWy9tGN3pBZKaVKnofYtxYgy4kMoERLKHDc28fcwyJP4NlFTcGODsJAAcgqvB3g9RLx4a8fAdZxh3eabqqDbHss4ETim9l3A1QxIA2CLqyAvRGMOYVyovEHMxkPFwMa7NsaxlmBm+PmdA8QNXc3YSADaouLzBqDrt0V7WNmDM4D+q0OYm8LWvM4zx8vxHr5iB/GixyjNcTfEGeN5wY3GjcqqOerWTtXLijmq0dbGariCj4i1VZBIVTVFwdZOr2wMrbM+rAcDPXC0Wz7EJZ2oZT5fNzMPLWNrxRfgUnrvYzqJnARVNOYwY5PRpk8TOXyV+jVV/PwgwhwH4nauXn012wYfRqpyPj6Wt2nLYgbAun/dqNe/iaiZno+6oOFvzm+NJTG4igR/kQQq6hczv8Xqxj8w/gsA+Abg1ueV1rjq7gmtnHOHGSdbTgCOZgaSungWkypT83Nd/+8O89R0973j/5rqD/Hw+xcDnYxKL95QNLD8YJlAS0IA4NCBq2x8SQOYPUHWmwroFdNbVmRnI5Gq7IC/q1clVkoDY5OpVt4n/i7KHzMsqfoyrH2J7VHxvFde1Zt+kEmvT1G3pAjlXSz/rns4zzlwt/+zqpQt7uhoV+4CtzbJQqwvF2m5fdnE1IHzg8SpGpFBG17Zrt4ojPs1nZxbar7dL3/sSDE9kdl6dWeaRvXDA3wq4elXgI5tcXS3eVVdXizemhbegKtvcirz0PYRuwLze1UlgccLRNOOo3uTyC4FfiVjbvpSoBZSqJO4T+EqseDtHT5buqHJA+EDh4Rq2N5oW4PqmHsYUi/ORYPF0/H7vUNZCqqyKQxdnA8WXDXXsra65fM2y8lfLfN3NtDIXJVl/P3aiJOvv9bvNjybAI+h7YdfVpZ36u6HveyUKrhaqDwcicxXPByc+oH3gwi9g57p6L5nrw1XcFqjek/XHAuAtrrbLONJSbRZxjC5PWrPvzd/A1JrHhNbaPcXisYlVtdbhxRQXWOT8wNeCWpcFMwbU1oDyAXVqoNG0u6gYUwNYV2dXMkuv4rmrdeTqeMIxqTj7b/CG7ZdX8Q1kvjag2/agNCoG+AlFpQwbx4UeC7XZXFuGgZmKg1F3NvBYFe8QGD3ZYPvfBGqmrc8nUDHAWlcv/gVrXZ3+kzy/+MN5V2ZVPO/NKnLUjUccrwkgUoDLuFosLPQY2vIw0NBmyZ2Kerj9pr00BXQYuKqCRH0P4vSD3CNQf/QB4Ca12p4cTArVeN5weLb3fejqrgtc3ffBFZJA/id2XVc+pNr2+h7quxDtx3D4Qe5xR/ELDvCYWt33csHV8qtibVbtqYyK1bgIZIOC2g3TNQfE0Qe5g6uPvpEAcDUfl747lOdA1Z2X9Vi5/aAkMYzK77e9DV7BUns09+Zuz28uwNvGHOk4QvVumNmLQMqTYcb5RzDiyLj6vm2wXbTdDj8EAGBWoDOjCjPeyAS6TOBxbXCPFxRGFABwnKvzKu4zhukffJfgWQC4dq3uRK03vwFUDAAAAAAAAHAp/gM=",
            "7Z3bmqowDIX7CPuOfFy27/+OWx2FHpKsclAB17qYEZKP1iJ/0zTjhEBRl1NC1uR5PIwipv3PJKbHy2I2MhnSqv7/tMS5MX0OKXF4KeozJAakTWl0HcYk4qL4ZhQXxXK/itnI02R6TAanifOyEqLQdUCXF+RwG9wxIQ/QRaOR/KRoJ7V3Vp5LnJgpongJiqGD98T/2VJywuZnZI4C72A6HBjF3uAndw57Xh3Okx7O6sun+jNT3rnpfHbd4u7PL3WP7Gze9HT3i/4UYzM5JH905cATM/XzLPaNu6DYxxFswp0wzryIRlzwRiYlP2y1FiQ5Dv88SoMF2smSxtyj4OHfkUjVRsP+is/SvCyhOw1Ddvrei1SNUxk4VE0rk482OEQ19S0UA2saXQzuExVDFG94Cxdds/yZUgeKxVollGHzlLYfM/DdX9bcbRyqSFZUuOZgLkmsxenJzEcldWSSMmISFBSXs189OM1gNePP5Dn1RRq4Eek+CQqniXs2EmVRiOIGJ1KiuKWjTCgWPSJ9kbjODswATjWJ66i4jUKb4FS0lImbj/KRuPDDIGCVUs4J2gyRfiQsoI6Mg4etC8Xetl0XitO6ueKC6aNXmiBHcT4EJe/aODQPTUsHKZH6QnFxpDiElEpCi5qICMW8IFpQnEXFO5H248tKoph6m25PmGuDpIUO42i3Mb7k9WEMIB193sG378fj13Nk8vEpsgAZb+t9suJX7vAa7+zXfHJyCJVDyByk5Xuo9+dEyQgUnTBuNh9IinJw6pkcFsuM4tEnse+A6+WuNzdmDC4HJw93RckYizSm8hYVKC65rDgExaFCsZKWsFDsTULmWYqielntoDjYqB1HwOKnxQ69RcTav4K9Oy6KxyeKi7C0F8UFfjWHMYNw8brboQ28lRC5mSdZvkBRB6DL6Jy3WDydN/Ig82kL1vN51IejsfgJ4YbEOWr1MgppWFx5jLrqMWlQ3E/7CsVio5hxMEUdH9bzWRfFJZXL9fF0MufN7Jmf1VvTeoZS5MDhlYF/rhn0d/1YC7QQLK5u5OpFgAcgMWY1RHHItxOn1/pYUBR1tjSI2KeUCLmk0ASUHIPNdtWcDpnT3BMuxECQFa0bLM7bMGegvAfhwyjGDmrgXTsUU5JYKCaLKeq8VPZgXaG45ktL2m4HsRSAh4tSfY2Q9cAOukHixvQAoMUoDl1vMpRTljUtEccUdVIUR8tSpy3scFMLOQ0UI9AuQjHqw91FCgcZl6IYOiDQYoel842O4mnZMdq5nlGEG34U9XHF+4MXBdnX5mn97AHkJALtDijuYPVmFMMcyJytsepbtvchZFe/v9Jv1rMP+HaC3BafLIpqUeo8Ni/UIrvlMdujbRenER8f++Rpt6EYB5yYk1W+ejmrd0HxKI+gd9Rz5jiTE5Ad5u2rZRRFEcX7oDizq6F1YdeuEeGiulBcARCIqMrhDRg8hcP2kSSrKerUKHYaqVAdAWHiJyAWyWrdPgxDZr4dKQ5Dbh8WX4Gspq6pb6O4sreUq+1i2kVvpLW3DtFFbWsX7U1sy2BcI2weCrtK4hLFg+Iw5PZh4RVuLlNP7y/+8RmnzgJjsSskToXiCFAce1Ac90BxM7PF7fUP20P3HfIPmx1Q0ItQPCgOwzKYh/LM8G8gA6jTJDjsCorzo1ixR9FQXfwAqK4cFLsAVFcjgex4vmgbeUNUjHPFKKwGGYy9WP2slrdYPWQHZDV1nLC5p9jNq6BwsiBdueJToNjuhGYXkGUph1MEoFazy6bQPa6IzOtG1rAa7OvdMTnbV7NaPSpZ3R4wrqaOj2p/O9wpXt6K4uBS8nQojgDFu3RSQCcFjJSVdW9Dc4BqmEWJ9krMZPkQ8n09PV9tHPWhGF6hbpX5auoorI6gdCmCumMv9N6K4gAo+AEUq/YctbpdAKqrP4Z5+3wBRzKA+aRn5g3I3rFSA5/JKujV60D0g94rUNSBUW1lQfyoGT+bIIGxHSDvp9x2FOt22RXFMHTHKAaTXsfM2zSyImmGP5MU9Zus7nxsjDBo4bNrLbvXA+QMKNbtcUHovkMWBaMYbg3Ambej1j0gO/5MUtRP6stlHpsB8v5c8TlQDNcXO9QuwpkX71/glVro+PIWivrNJMg39xZPUOaxHcUwdP/EBuj2rYGOAku4fxE6vrwFfiYp6kdZ/c29xc0J7euVeXxtb3F7rfsn9hYp6rezIAjl0a6WvXpC+yoo/kyZB0Q1Wql1fCYpilqePOTfLV4HxSzzoKjzZ0kca3cYhesCvpFF2aGYbb+vHDk/iiGqA/qGGYqi3odyJ0z6dhbl/bUoRLE6nHw0KOpwtHbDJFSC9e6vHHl/6L59vtgjV3wYFDPBQVGXzKIEVBewADCr/rgSU27zvzPAxWxEMUVRh9ch/t9id23imvkiLKk7XltBQRRTFHX4NEz0Sw/7SnpXZ923zxc7dBL/P3eKoqgL8B7PB74D2FHDf43HsmKKoiiKon5E/wE=",
            "7Z1NlpswEIT7CGktvcjG979jjMGg3y4ZCQFOVV5mPI/2CJvho1QSsshHzunrn5u/Sap12/wt2e4//f0tKXBRCWghKUhaiNtIWogLkhZybTjznWh/mQJaSHYiezC8EsnKerpfIhRF3UoBH0QQixGBnJPeGExBq6CFeCcg7QW00ONlCmgh2YncwTAvm9F+lo649XSKoq4qy9HWuMEEgzIeg8d7+w4vU0ALuAsTvRO2rS4aa+vCvBXxxKCoq7H6m273Hjc4AIN1tNf3Nj2L9jjiQF0YHFgF+4kOOPib4KlBUZcz1ubZ2xpoy5d+8zDTqxOp1aC9bkQ/w9vjQBsGVn0CbfPpFEWdZqzts7eZD1/6zUNMr35YPH15/U8Ltm0uV7DQXm3auxbaM9CmKKoqBRFgxHC3G4ese/r+7YG2zgheYarZguX/W6gg7+032peSHIP2dwq0iXKKOi8FMVhunr2QD63Dl5D2ONBW9Uo0Z91D7SgIK7JJjl2wperKQJuiqBJMLRNVacRwt/uE4cvJJKeBtm+ddfPL/rfYVkf6nvZ+SeGSszaeRXGHQBsOTzDQpqj7qi7frOl2F4z3ocOXy5hhWOKzNkBoFsaqCNYdYC4RzHdc1GAXhoE2Rf228bZPTfvkbx++hH3/xqR3jSWWSNlAsSugGLM6+Q2Sy1nWmEb7v8yqwIqBNkX9eohidIpBt7vZDbYNX3q5xErKrK/exiZLMPeenme110KO1Z7vd71fZlUXhoE2Rf248cYrUBglBw5fzlRMkl4PlhraapfC1qtweWcd0r7svP0W0ndJt9eQ247n7DHQpiiqPUQxTt5Thy/ztlrLztvw1aUQ5cNqr4V8BrKW7Ik47hRoI5I/n0+03a5gwbACeLA6FFADjTdIvOu63YcMX1ZHHOU4GufVEuXVkmf1aqv3RBww0IYXtVGBtnudm66FD88nqLhCAWE+8HJAjQxR7F713uHLNxcjv3nCPBABm8M5e7or4uiwquqoQPt16unPs5qXA7L6B2X2qT2EoBAlqZixGPvNOI6WgNXy/fzqahQXb4WRz42PbvecvQ43oQ8JtF/bJl9thSjvk9f4iyBp/7OQBI5/tBdQHUMUo1cNZgVqYW51NWkxisHsaXFBoH1IxNFhzt6IQHvaNpHYmhi0sFoNX/40c5QBpHVgF3oUeF8vW0BRKWVgiJIvWcPo0tJMfgbiipM0vKL8xWKZs7fT9LZHHB3m7LUH2jW0X2R5+9l4ly8HC8ydgALda90rChzqHYACWQpuzmpeL6jvQ5SirV5H7t7hdYbV4q28JAUWb6uqynUxeOw6WpXe3mLx8vRPSXEvF5Vp/3QmzD+0NzpqTzSZxV29QND2/6VA0PYOBVQ/WNujWUsUbISsWrwLJWKxdbFoWFy6mfbtgXY/b+9M2q8w30P7CpijAkHbyeqbkfbPpKYCBtrXYTmYR1Y7a3j34rGXv9e+I+0dov3KYlBQasKkvYAWwgsCSXu+ZcWeFm3vwGrqPgJ3X6LFYxsmq9RFHAMC7eYPhpDQVhdov4HWAdDuon1gzZGv1luT9hKcrHCkdKzUWJZf+O7LwRHHmYE2pD0evqzIQLSd1eQkRZ1mvK979+W3EUe2wKn5mQzrx9scucBU3d2XZsSB82rP/pu9KPuAz7/+L/q7+ctTh6IGw1qRSzrq7suUxdkCf8mR/PZPiTWN3KldYCxqIi5Y9+SYBabwRwCjLkzF8IRsa+TantYq+LxnPHUo6lI67O7LBFIlVCtYyS9cYKrIcrvAW8Lqe9pL4O0BaItpM7g3Ei8whQIrfDQpivrpFKVh+HJd28m5sm02TG8M2vI9QeWCx2Ol/fQw08Zjpf2jtJf2JafLkiNo3VZ4dxVFUZRpzY0b6VW2D4zcEXFoZHpzrH6stH+UWT23kGf1AnM3w7yE0aVkt+nFH02DAiuKoqijOK65hyGLF9rbvroccUykXVhcRvFC+zyKdb4JNPoA4pwvRnESDzhFUfdEtWYfR6yOH0aszjwOWe1TOcvq9CFFURRVy+oKFIMC8SLmKQTZ4e0piqLIasjq/A+1BeLzWWmbKYqi9rC69EM/FGvhMUVRFDWK1QGe9cG3lKIoajircQFFURR1PquNnyiKoqgxrCaKKYqiKIqiKIqiKOpL/QM=",
            "7Z1RmqsqEIR7A8AOzpPuf4s3AmHIXLvLTyQDWvV2Yp8eEvSnbFBELpX33nnn9OPupVeIV47HY0aOfEzP8T4W4/b/QpVDacJPDtDG/VbWbdQaefx7Kj+U3caUwq9+XfXOWF96hdgdKhRF3VA2iStSqiy3aQ4pV5PYm6OFVwOqHKCNGoqrHH1GHAFt3HIkEhudkWludGekOc9qirqhdLpc4qsFkPgmvhqOONhXu+Kr1XEx+2odxmvKITbNedJT1JTO2kJ1oZD13w1CfXhWOVU9SMeW2/tqX3y1F5vmTu8LWCWx8lMUNX2VxGS9StFCysXIEUm8LHqOLf8rQKVcIuAytq+GlRzsqwuJVdj67KuNirdHVRK7CkNR1MwwX5x59bsNxc6qwkQU6868+GpztNBIPISvhpUc7Kt98dVODQBVEudRlcQnmotNc570FPUHWnoHRF9tV2E8mFIzSJw9a3CAckEl8UAzpMlX+3O+upDYqHinHHoVJY8WTmya86qhqEc6c52ib98bAMxDCHqOLf8WYFDudSz89Qxp8dWuk692DlVJvEdVErRWhaKoiRUaAyKKLZZvKDYIUny1nPPV7TOkcB3IN3x1IbGxbhD56pzD7i6e8RR1SxQfCHA2HA480bNY68i3Y4ux3gX5akEzhxesA6Gvpihq+ioKmt/09vymyxOg5srDpaevvmAdCOvVFEV1VvP05baSRCxfvQU83VdzHQhFUV1RjAKOPClv1avT7GPPJ3om8dViP42Ts/CEpihKwUMwAZHXgVi+Oq0D0VEdM5xeBzKEr8bPLWJfLXjmkKKo5wrNLbrgbF8d14FYvnoLsNeBhD9dB8LnFimKGh7FKCDO65m+eqs293uz61189Zvm5j0KbTVFUZrapg4lTh2CevUy9vrqK96zd4WvZjmaoohi/fgC5g43FNNXf8NXP6Zejb4k/hnW1j9BUV8m7QUBsF7tQb26bceE/m92HaNefc06kClIDEi7opWJUwTgAeUeARz1LhMibQihMQA+hO7Bi1tNElfvwJaJffV31lfbux1IfvYRXJvNgwG++tswuK6HIoQBQ4w41DAoxhp9x4SDvtp6nyB4x/aBSo6ANlbf0/ghzXce4nsc2BcC2ih5u7OuKG4PIIrJ6qtJe0FAew2kt1p9NaTcFb7afMf2x/43oI2nZ0gF7QkpoI3V9wQktp8hhX2x2iPOapd6fLx5WI2aWEaxdQMSM8j5gDlA6sGXOBbgmzI4PB9uW7V43j6C9q0zgzigv+y9a7CXAySew1d/pZLz9yPOdiyS2OiLRGKjLzLM9b7IGdQTAo0Xaf7BOinTf7XuUKqwThnaA6jrSPsNFC8D/A4O1FDwTmRN1YNpKPeUEWcFfZFIbPXF2tIXcPTH9zhi/o5Vf56/34TXhaA2wp1EBNyHvb9nixMT0MaUYnwUXwDS9irKACgHvQnquPDKmoJyobRR6bFQ2hjUDDmHGvBuox6QcwRE4r579LTstnxBX0wyd4CuC0FtxCMOXDkA94QV0MZpiiT9pw7x3OIAAgPrQY9z/soawFdvz+nnHPs9FjffSTm0gNLG3YD0pH/KEbSI3EblrMn792w5Qqe9L2sSn9tteYy5gyF8tSASC2jjFb76JiieYpnHCMYbrDs+6HE6zsoBL1eReJ/F8f1Xb1+tBPz46p2AkHZSy756JyL8kDhmCPuoLm0M9NUH7uWko6/G1QN0XcAd+uLPKW0Bc+gLyzyoY8b8yJ1cy5UFSPyx8nCXk1WNdB+klZf7f8AHif0Oaj9IvMvi1IRSydln8TNmSH++5z80+v+zMIjWurdWDw4UcjmxSN2R5tLpykpc/CHUHkg/7lh/BySyVl7uF2rzP+s7/98wDh8VCM0GTPMMadPcAV55eEX1AD1WQFHUt++egv1BoWahyy5p6zvWD9KGkrDyiq+PgkZK04fBvS8DWF+dKiGW3wx9n+hBJL7miR7P189S1PR1rLBHYuUzdZbO/Atnq18OzqgHMBO01b3NDO0BqEbaXj0Q5whainq2af71IUKxOrXbafnNCAuHOMlCUdQXSFx9HNSAALjUiVdcF0RR1A1RjD5HAWE0onFlEUVRj0H1uMAiaSmKeg6Jh0UaUUxRFEVRFEVRFEVRFEVRFEVRFEW99R8=",
            "7Z1LltowEAB75/eyGl0B3f+OQxiDf5IaWy0hiaosAqiGJIwp9xhDRAAAAAAAAAAAAAAAwAanrrusrwcAgOKxvq+6lPFYTBiOlgMA1Km5lmIXNdxLcLF1l/xDaD0AgFnMtRRHjHWqQ8bm1ojQ6oPivW9fAABG7/XNeopDxj7VaWG55v0cqcPXrNafRqRxPtU57xVjDEF9HHRBtHUAaG72Tt62ZHV5dodTvPRhl2L3d31JkNu3ers+G7u/k2yE4OH8jZBeDxstCOq/wkCw2B3cDaH2ACV+9NfnrJAxd3WdyVCKV30IpvggyBlBtusP43QGvVeMFoROdgfy//Zp/j3C9PilLEeVZSGiTJHLAD2n+O05K1zr/Ux76OghpOYpdrvKOftOeq8Y+cIou4O3CkmrgRSbptjgyauF1CDFFULaifBvzQVBdoKcFwBIcZMpbnNkvaXX93cxhmDQaouYJ64B9B1jPdVvnBdQLcW38inOL+1XttofSntWMIm5tnETc2BsrjIV34yn4iKlrd1q7y8Y7bXaJOapq8Qc+k51xlnBpVutDb1XUly71WpIxxBqtPqdmCutNog5QHutrj8202pa3XqriTkUQfmcJedc4k3XbkFbj74hPGlogtuzb/VRUNYPb2Q5cjt1D067h5DgxhQ2IQ09UntBjIXjOZtyVtg9Y5wUEADOl5xW57ZaaPX1B8paeL2vddpcOwjPk6fD29zq/OrgRrs5vzosLExOmaCcFBHgu1ot6VSXjzmtptVnWz3HOPKJMn83PkMcEV6tDm+U0yvG90vBVq8+s2aKbPeHS8bC+pN15Jrw2gk4KSbAuVhLs62+EHMpH/PmhD5CapXid77dom0xom1yJQXZCFJEkJUghQR5CXJVkFmQgoI8BMkROKBNzBFMv1kGG4yBkL/Z64L61DMQ1FHNQFB/tK8haCMrg/cgMaf21R7JPlP8c0EgxVVTPEariXmFBCF0NdPmt3q72f+Q4rKl1VPs+N+kKsS8g9p3sb8Y5ehB/vbATFt3ZFU7mS/w2madmBc/WaV87XvYHQxzGDZ/e+gkpHXmSSoHX1X7BnYHw7ye1curUWQQ4FrNi9Y+e3cwiMCL8gBQcPDOF0Y5skcmAaDdsbkJgU4CAK0mxQAAw6eYowcAAB9vNSkGAMhMMWfLAwB8RatJMQBAZidJMQDAAGMzKQYA+PjYTIoBAD7ealIMAH3xCw==",
            "7Z1Rk6o6EITzcmvmkVuV//9bz4rgJjAzHUh0RburziklLUx0/RgmCaZEURRFUSMkInFbv4GiKIrqQ7GI75CHugyEOUVRZHHc1kZaQe39hhDmqBcURVFfkDar2awFSRW09xuiGJh4UxT18bBWdVpU17zatGhFUo3b+w1RDLAXFEVRV5c6mFu2z5g0QTqDcoX5zrG0P0jbYYAx4F5QFEV9JqwfW/UuA5P3rQtITcM6zcPYhe4N7h5gDLgXFEVRnwjrYpu6pNXysWnQ8rEa7dq0BxgD7gVFUdTnwbra4pLWoqq1aQ9rtQ3uHmAMuBfUnwiMFkRzfOaPUIDjdlGGDO7QdFsMiXOJqLeF9ea5Q1qPq/sN/QYYA+4FNR7EgKMaT7icX68Ns0LVcyia1LkeABxDQZAA9w20p6hnwHoHOZOTMAnWkQYYA+4FdfCPAuS0TyetFKSV4AiKDEEQvweQhIKIM3fwTpHm1CtYnQyQGu1BAbvfAGMgqw+nxeF8xgfk0tuStjhAsAfFMfjnnHKuktdPbViwpQDWRDl1AtYG5NA4X0lXfa7BjwH24sPqDyoYtYpQHF37N6aTcNHpSdKKANyLANyLoiDKA0hCQZy7fMBv9XJKIIaoY7A2IbcDqWNQB7TFaKICh7cHHAPsxWVy2m7SojrtFXJaSNoK5QHMFZ0Pgop1FcSpt/oO4tv0U1a8qaGwdiC3Aalr8EC7bceOEzHAXrwu6W2Ym/CHpK0hp3+S00LS4py2n7SwUAMvHxoGH3XZAWty1EhYu5ADHMUGiOL+Q+BejGMxKk88sXrQTVrZkFbCpFlNAwhic4D9HlQQ7jdBgMw9Spu14fZguC6PPm+vefoVKUMNg3UAOYTJftJiFENUw16MypoVT/JqGIw6Vad9PmllR1oJk2bDICiI7QEkoSBA5m6/UyCxhoWaBDL3wkKCUK+EdQQ5hMmWnLfTAGPAveivYCie5NVcIsXp5FuSdneAbRAiILEWAYm17INIIIjDJ7URg494msdPOn1/tZdXP7ZHiTfMypm2f2EZBMH6NMwHGGAMAwog4JIWJVpolheq06LqwfNJqwJwLwKCEEFB7A8gCQURJs3ipO5hYj1g8PFW2pgNXo3jtl2RoX5gGZZ/k0v76f4fKca8+pPy6oYpGC0r4XCJ1HCgOu3zc9p+0hoor4MQBUGIoMTaCGL05UNCmfuP40ZiXVksNken+cVOQXpaHVNoSJJCw+bRQdpTrFdfsl6NV+M1DkY5rI4Ta1Sn7a4evANpRUAJw8rcBfTS6GffSQ2XxJNWaXPAaolZrYjVGObJhTlZ/Z0FkC+YBxKzunc53sESKb5wdxDk4v4SpLXOJwJ6qTK4JJ5A5r7m1aI4rxbtQzEyMK+mdlXez59frTivfuKEOjQi1l2nvQRp+0vi/Se1MYOPTfXq+cWxoaeg3TY6SX0Yqr9g3SKogWjD7/U+cZpHd532EqTtL9RcZvAxLSS+sTh5pNVwoghFWZD7/PuBxDc8vvw0j0uQ9i0GH0esxxmy8pFrzKlTqP6C++zF80AUT58OFiYeXJ+BZw0fnrqcc648P8/rHcyG4gC353tDcYCf568efHyP9Thw9KHltqsNKx/nv8n/ySGqm9Xfdf/qhrs7/OHgYzZIm7eGXBwgu4bFExpunp1hgbn6tEcl8Vesx2mZ5iGHpvWgzzv8i1KUN5PV1FFUf/3vwmjDnZcUJN4nBx9rij5AWGM0VwzKFUpzNklr7EJL2Fcs/t2D2rSvUneVfer+ipWPeI15wzQPOXRmBR946itxkNXUYVTz9xZbEm/8y1R+IjY9Jmrtcuac1nUVy7zcVKByJXFxOyCpWLw8mUrVsHYNdRg7wzbQrcHro93TG2k3Bv9tmu4LUqz3uTyAh+J13aCcGH1o+SkB/JuPbSKrqeOo/urfMQc3RasIg9orx51407RzrCjcU7RgaZMhBYZHFNNkOtwu7Lvab0ioHRsSao8+i9ZPs+0ueWPuoUdWUydQXWwNJ9gtSYVnmJON1WCRtjK4e4AxVL0ovzj7F4Gv3sFvf+mYaWcT5pe0DidnQw4N2Uhn94ltYAg5WnYEGf7zRMNoA0U15J7L9gWkVvMM0vvlow3S4vqyxwBjKHuxQcv2ZSCPOpzK/TrspPmROC/Zs23ID4OP4jZWe6D9jfMdDP3nC2wYkdsPSd0b7189Ma+mQO01uE2SrONoduItJWrj9n5DFEPdi/pLoZsy5Om8Ogdf3ryy2s2rW1kdGl5EuUsY3gbFuIry8JA2VA+q4/n5KZi+VpEUtPcbohhgLwbUqx81BOu7uZDW/XbnwmDyYU2bQRVlTKX3BeVo1qspajis4zb8U1QNd6QbYYhigL3AyqC1nuhgjRpmoyJctiezYrw7FbQABCLoMwxDQMqfz6KYeBeJN4R5l2Fs2uzQOMeNGRjqWW3GuGM+QJgjFdDrwvxVKCapKaoJ5gMML1A3qw8eD440tVx1tzCsYerhnxlSY3UBoJYgpqiPEUIxNlAURVHPhzVqyydfTFHU1+sf"
        };
    }
}
