/*
 * Builds an island's terrain from a key, a size and a theme, and gives the same result every time
 * for the same inputs. The constructor samples Perlin noise over a square grid centred on the
 * origin and stores a top height and a beach flag for each column. Get turns a voxel coordinate
 * into a material value from those two arrays. CellsOf lists the filled cells of one 16 by 16
 * chunk, and AllChunks names every chunk the grid touches.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SelvaNex {
// =====================================================================
//  O mundo vivo: cada casa é uma ILHA floresta-e-pedra, com mata e
//  colinas. Todo gerado do endereço: o servidor lê a mesma fórmula
//  para nascer seres NAQUELE mundo, e o cliente desenha os blocos.
// =====================================================================
public class HomeNature {
    /// <summary>
    /// Bottom is the lowest cell layer, and Get always makes it bedrock. RadiusOf adds Step per
    /// size level to R0, so size 2 gives 132.
    /// </summary>
    public const int R0 = 100, Step = 16, Bottom = -3;
    public readonly int R, ext, size, theme;
    readonly sbyte[] top; readonly bool[] beach; readonly int W;
    // Clareira do chefe-da-casa: vaga redonda de mata num canto afastado.
    public const float GroveR = 22f;
    public static readonly Vector2 GroveC = new Vector2(-58f, 34f);
    /// <summary>
    /// Keys starting with "npc:" ignore size and hash to a radius of 68, 74 or 80. All three are
    /// below R0, so the grove flattening never runs on those islands.
    /// </summary>
    public static int RadiusFor(string key, int size) {
        if (key != null && key.StartsWith("npc:", System.StringComparison.Ordinal)) {
            uint h = 2166136261u; foreach (char c in key) { h ^= c; h *= 16777619u; }
            return 68 + (int)(h % 3u) * 6;
        }
        return RadiusOf(size);
    }
    public static int RadiusOf(int size) { return R0 + Step * Mathf.Clamp(size, 0, 4); }
    public HomeNature(string key, int size, int theme = 0) {
        this.size = Mathf.Clamp(size, 0, 4);
        this.theme = Mathf.Clamp(theme, 0, 4);
        float bandK = this.theme == 1 ? 0.76f : 0.84f;   // civilizadas: beira menor (menos curva)
        // ext leaves three cells past R, which covers the noisy coast that can reach 1.01 R. For R
        // = 132, ext is 135 and W is 271.
        R = RadiusFor(key, this.size); ext = R + 3; W = ext * 2 + 1;
        top = new sbyte[W * W]; beach = new bool[W * W];
        // A null key hashes as empty. The seed offset shifts the noise samples, so each key reads
        // a different patch of noise.
        uint seed = 2166136261u; string k0 = key ?? ""; foreach (char c in k0) { seed ^= c; seed *= 16777619u; }
        float s = (seed % 10000) * 0.0123f;
        for (int z = -ext; z <= ext; z++) for (int x = -ext; x <= ext; x++) {
            float cx = x + .5f, cz = z + .5f, d = Mathf.Sqrt(cx * cx + cz * cz);
            float nA = Mathf.PerlinNoise(cx * 0.045f + s, cz * 0.045f + s * .7f);   // contorno ~35
            float nH = Mathf.PerlinNoise(cx * 0.11f - s, cz * 0.11f + s);           // colinas ~17
            // contorno largo e RARO
            float edge = R * (0.93f + (nA - .5f) * 0.16f);
            // The coast radius wanders between 0.85 R and 1.01 R with nA. m is 1 inside 60% of
            // that radius and eases to 0 at it.
            float m = 1 - Mathf.SmoothStep(0, 1, Mathf.InverseLerp(edge * .6f, edge, d));
            // Columns with m above 0.05 get an extra 0.8, so land rises clear of height zero.
            float h = m * (2.4f + nA * 3.4f + nH * 1.3f) + (m > .05f ? .8f : 0f);
            Vector2 lk = new Vector2(cx, cz) - Spots[6];
            // Adds a Gaussian bump of up to 4.2 on Spots[6]. It is scaled by m, so it fades toward
            // the coast.
            h += 4.2f * Mathf.Exp(-lk.sqrMagnitude / 128f) * m;     // colina do marco 6
            // CLAREIRA do Chefe: plataforma plana.
            float fr = Vector2.Distance(new Vector2(cx, cz), GroveC);
            // Only islands with R of at least R0 get the clearing. Inside GroveR - 4 the height
            // becomes about 3.6 to 4.8, and it blends back to the noise height by GroveR + 6.
            if (R >= R0 && fr < GroveR + 6f)
                h = Mathf.Lerp(3.6f + nH * 1.2f, h, Mathf.SmoothStep(0, 1, Mathf.InverseLerp(GroveR - 4f, GroveR + 6f, fr)));
            // PRAÇA central: descampada e livre.
            float pl = Vector2.Distance(new Vector2(cx, cz), Plaza);
            // Within 10 of the plaza the height is 3.2, blending back to the noise height at 15.
            if (pl < 15f) h = Mathf.Lerp(3.2f, h, Mathf.SmoothStep(0, 1, Mathf.InverseLerp(10f, 15f, pl)));
            // Columns with m of 0.04 or less are open water with top 0. Other columns are capped
            // at 40, which fits in an sbyte.
            int tp = m <= .04f ? 0 : Mathf.Clamp(Mathf.FloorToInt(h), 0, 40);
            int ci = (z + ext) * W + (x + ext);
            // The beach flag set next covers low columns (top 1 or less), all columns past bandK
            // of the radius, and a circle of radius 8 around Spots[9].
            top[ci] = (sbyte)tp;
            // PRAIA por fora da MATA: margem viva e limpa (sem vegetação)
            beach[ci] = tp <= 1 || d > R * bandK || (new Vector2(cx, cz) - Spots[9]).sqrMagnitude < 64f;
        }
    }
    // MARCOS do mundo natural, reservados para as estruturas.
    public static readonly Vector2[] Spots = {
        new Vector2(0, -26),    // 0
        new Vector2(6, -20),    // 1
        new Vector2(-6, -20),   // 2
        new Vector2(-9, -25),   // 3
        new Vector2(0, -15),    // 4
        new Vector2(9, -25),    // 5
        new Vector2(42, 8),     // 6
        new Vector2(-30, 16),   // 7
        new Vector2(18, 46),    // 8
        new Vector2(-48, -60),  // 9
        new Vector2(6.2f, -27.5f),  // 10
        new Vector2(-13, -21),  // 11
    };
    public static bool Reserved(float x, float z) {
        if ((new Vector2(x, z) - GroveC).sqrMagnitude < (GroveR + 1f) * (GroveR + 1f)) return true;
        // The grove counts with one extra unit of radius. Spots 6 to 9 reserve 3.2, spot 0
        // reserves 2.6, spot 11 reserves 2.2 and the rest reserve 1.4.
        for (int i = 0; i < Spots.Length; i++) { float rr = (i >= 6 && i <= 9) ? 3.2f : (i == 11 ? 2.2f : (i == 0 ? 2.6f : 1.4f)); if ((new Vector2(x, z) - Spots[i]).sqrMagnitude < rr * rr) return true; }
        return false;
    }
    static readonly Vector2 Plaza = new Vector2(0, -21);
    // ---- lógica de geração, COMPARTILHADA (mesma conta no servidor) ----
    bool In(int x, int z) { return x >= -ext && x <= ext && z >= -ext && z <= ext; }
    public int Top(int x, int z) { return In(x, z) ? top[(z + ext) * W + (x + ext)] : 0; }
    /// <summary>
    /// Layers map to yh = 64 + 2 * cy, so odd offsets are always empty; for example, yh 60 is layer
    /// -2. Beach columns have sand in their top three layers, or in theme 2 a flower top over
    /// stone. Other columns get a grass, flower or clover top by theme, then two soil layers, then
    /// stone.
    /// </summary>
    public ushort Get(int x, int yh, int z) {
        if (!In(x, z) || ((yh - 64) & 1) != 0) return 0;
        int ci = (z + ext) * W + (x + ext); int tp = top[ci]; if (tp <= 0) return 0;
        int cy = (yh - 64) / 2; if (cy < Bottom || cy >= tp) return 0;
        int mat;
        if (cy == Bottom) mat = (int)MatKind.Bedrock;
        else if (beach[ci]) mat = theme == 2 ? (cy == tp - 1 ? (int)MatKind.Flower : (int)MatKind.Stone)
                                  : (cy >= tp - 3 ? (int)MatKind.Sand : (int)MatKind.Stone);
        else if (cy == tp - 1) mat = theme == 2 ? (int)MatKind.Flower
                                     : (theme == 3 ? (int)MatKind.Clover : (int)MatKind.Grass);
        else if (cy >= tp - 3) mat = (int)MatKind.Soil;
        else mat = (int)MatKind.Stone;   // pedra até o núcleo
        return BuildCore.Val(mat, 0, 0);
    }
    /// <summary>
    /// Appends to the list without clearing it. For chunk (cx, cz), x runs from cx*16 to cx*16+15,
    /// and cells use the same yh = 2*cy + 64 encoding that Get reads.
    /// </summary>
    public void CellsOf(int cx, int cz, List<int> cells) {
        for (int z = cz * Step; z < cz * Step + Step; z++)
            for (int x = cx * Step; x < cx * Step + Step; x++) {
                int tp = Top(x, z);
                for (int cy = Bottom; cy < tp; cy++) cells.Add(BuildCore.Pack(x, cy * 2 + 64, z));
            }
    }
    public void AllChunks(HashSet<long> dirty) {
        // Shifting by 4 floors toward negative infinity, so ext 135 gives chunks -9 to 8. cz is
        // cast to uint so a negative value doesn't sign-extend over cx in the high bits.
        for (int cz = -ext >> 4; cz <= ext >> 4; cz++) for (int cx = -ext >> 4; cx <= ext >> 4; cx++) dirty.Add(((long)cx << 32) ^ (uint)cz);
    }
}
}
