/*
 * Saves a realm's map texture to disk as a downsampled square RGBA file and loads it back at most
 * once per realm, caching the result in a two-slot array. Save writes the file and clears that
 * realm's cache slot so the next Get rereads it. Get tries the file first and falls back to a
 * bundled resource. Only realms 0 and 1 are accepted.
 */
using UnityEngine;
using System;
using System.IO;

namespace SelvaNex
{
    /// <summary>Cache local do mapa que o lobby baixa uma vez por reino.
    /// Guarda em persistentDataPath (mapcache/realmN.map: largura em 4 bytes + pixels RGBA32, até 1024×1024);
    /// se não existir ou não puder ser lido, cai no Resources/MapCache/realmN (amostra que vem no build).</summary>
    public static class RealmMapCache
    {
        const int Res = 1024;

        static string PathOf(int realm) => Path.Combine(Application.persistentDataPath, "mapcache", "realm" + realm + ".map");

        public static void Save(int realm, Texture2D map)
        {
            if (map == null || realm < 0 || realm > 1) return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PathOf(realm)));
                Color32[] px = map.GetPixels32();
                // step is the sampling stride that keeps the side near Res: a 2048-wide map gives
                // step 2 and r 1024, while a 1500-wide map gives step 1 and r 1500.
                int W = map.width, step = Mathf.Max(1, W / Res), r = W / step;
                byte[] b = new byte[4 + r * r * 4];
                BitConverter.GetBytes(r).CopyTo(b, 0);
                for (int y = 0; y < r; y++)
                    for (int x = 0; x < r; x++)
                    {
                        Color32 c = px[y * step * W + x * step];
                        // Each pixel takes 4 bytes after the 4-byte side header, and alpha is
                        // always written as 255.
                        int i = 4 + (y * r + x) * 4; b[i] = c.r; b[i + 1] = c.g; b[i + 2] = c.b; b[i + 3] = 255;
                    }
                File.WriteAllBytes(PathOf(realm), b);
                loaded[realm] = null; tried[realm] = false;   // próxima leitura pega o novo
            }
            catch (Exception e) { Debug.LogWarning("[Draziland] mapa do reino não foi salvo: " + e.Message); }
        }

        static readonly Texture2D[] loaded = new Texture2D[2];
        static readonly bool[] tried = new bool[2];

        public static Texture2D Get(int realm)
        {
            if (realm < 0 || realm > 1) return null;
            // Once a load has been tried, the cached value is returned even if null, with no retry
            // until Save resets the flag.
            if (loaded[realm] != null || tried[realm]) return loaded[realm];
            tried[realm] = true;
            try
            {
                string path = PathOf(realm);
                if (File.Exists(path))
                {
                    byte[] b = File.ReadAllBytes(path);
                    int r = b.Length >= 4 ? BitConverter.ToInt32(b, 0) : 0;
                    // The size must match exactly: for r = 1024 the file must hold 4 + 4,194,304
                    // bytes.
                    if (r > 0 && r <= 4096 && b.Length == 4 + r * r * 4)
                    {
                        var t = new Texture2D(r, r, TextureFormat.RGBA32, false)
                            { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
                        byte[] px = new byte[r * r * 4];
                        Buffer.BlockCopy(b, 4, px, 0, px.Length);
                        t.LoadRawTextureData(px); t.Apply();
                        return loaded[realm] = t;
                    }
                }
            }
            catch (Exception e) { Debug.LogWarning("[Draziland] mapa do reino não foi lido: " + e.Message); }
            // Reached on a missing file, a bad size or an exception, and the result is cached like
            // a disk load.
            return loaded[realm] = Resources.Load<Texture2D>("MapCache/realm" + realm);   // amostragem pronta (build)
        }
    }
}
