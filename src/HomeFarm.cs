using System;
using UnityEngine;

namespace SelvaNex {
// LAVOURA — canteiros de cultivo no pátio do Lar. Cada canteiro tem uma cultura
// (tipo 0-7) que cresce em 4 estágios; regar acelera o crescimento enquanto o solo
// está molhado. São 8 tipos: trigo, cenoura, tomate, morango, abóbora, erva
// medicinal, flor de mana e lírio celeste.
public static class HomeFarm {
    // Índice = BuildCrop.type (0-7).
    public const int Count = 8;
    public static readonly string[] Names = {"Trigo", "Cenoura", "Tomate", "Morango", "Abóbora", "Erva Medicinal", "Flor de Mana", "Lírio Celeste"};
    public static readonly Color[] Colors = {VoxelFactory.Hex("e0c050"), VoxelFactory.Hex("ff8a2a"), VoxelFactory.Hex("e8402a"), VoxelFactory.Hex("ff4a6a"), VoxelFactory.Hex("ff9a2a"), VoxelFactory.Hex("6fd65a"), VoxelFactory.Hex("8a7aff"), VoxelFactory.Hex("9ff0ff")};
    public static readonly int[] GrowSecs = {3600, 5400, 7200, 10800, 14400, 9000, 18000, 28800};   // 1 h a 8 h
    /// <summary>
    /// Lírio celeste has seed price 0, so a zero here must not be read as "free to buy" without
    /// checking elsewhere.
    /// </summary>
    public static readonly int[] SeedPrice = {10, 14, 18, 30, 36, 25, 60, 0};                        // lírio celeste: 0
    public static readonly int[] SellPrice = {6, 8, 10, 16, 22, 14, 30, 120};                        // colheita pro mercado
    private static readonly int[] YieldMin = {3, 3, 3, 3, 2, 2, 2, 1}, YieldMax = {5, 5, 4, 5, 3, 4, 3, 2};  // por colheita
    public const int Pantry = 16;
    /// <summary>
    /// These farm-item indices (8-12) equal Count plus the pen index, matching PName/PColor/PSell
    /// below.
    /// </summary>
    public const int Egg = 8, Milk = 9, Wool = 10, Truffle = 11, Honey = 12;   // bens dos pastos: ovo/leite/lã/trufa/mel

    /// <summary>Sorteio da quantidade colhida, entre YieldMin e YieldMax da cultura.</summary>
    public static int Yield(int t, System.Random r) { return r.Next(YieldMin[t], YieldMax[t] + 1); }
    /// <summary>Nome/cor dos itens da fazenda: plantas (0-7) e os bens dos pastos (8-15).</summary>
    public static string PName(int i) { return i >= Count ? HomeAnimals.GoodNames[Mathf.Clamp(i - Count, 0, HomeAnimals.Goods - 1)] : Names[Mathf.Clamp(i, 0, Count - 1)]; }
    public static Color PColor(int i) { return i >= Count ? HomeAnimals.GoodColors[Mathf.Clamp(i - Count, 0, HomeAnimals.Goods - 1)] : Colors[Mathf.Clamp(i, 0, Count - 1)]; }
    /// <summary>Preço de venda no mercado: plantas (0-7) e os bens dos pastos (8-15).</summary>
    public static int PSell(int i) { return i >= Count ? HomeAnimals.GoodSell[Mathf.Clamp(i - Count, 0, HomeAnimals.Goods - 1)] : SellPrice[Mathf.Clamp(i, 0, Count - 1)]; }

    /// <summary>Fração do crescimento (0-1).</summary>
    public static float Frac(BuildCrop c, long now) { return c == null ? 0f : Mathf.Clamp01((float)BuildPlot.GrowSecs(c, now) / GrowSecs[Mathf.Clamp(c.type, 0, Count - 1)]); }
    public static bool Ready(BuildCrop c, long now) { return c != null && Frac(c, now) >= 1f; }
    public static int Stage(BuildCrop c, long now) {
        float f = Frac(c, now);
        // Stages change at 25%, 60% and 100% of growth.
        return f >= 1f ? 3 : f >= 0.6f ? 2 : f >= 0.25f ? 1 : 0;
    }
    public static string TimeLeft(BuildCrop c, long now) {
        int t = Mathf.Clamp(c.type, 0, Count - 1);
        long g = BuildPlot.GrowSecs(c, now), left = GrowSecs[t] - g;
        if (left <= 0) return "pronta";
        if (!BuildPlot.Dry(c, now)) {   // solo molhado: até secar, o crescimento corre em dobro
            // The soil stays wet until c.water + 3600; during that span each real second counts
            // two, but credit is capped at half the remaining time.
            long credit = Math.Min(c.water + 3600 - now, (left + 1) / 2);   // segundos até secar de novo
            // Example: 4000 s left, wet for 1000 s more: 1000 + (4000 - 2000) = 3000 s real time.
            left = credit + (left - credit * 2);
        }
        return left >= 3600 ? (left / 3600) + " h " + ((left % 3600) / 60) + " min" : Math.Max(1L, left / 60) + " min";
    }

    /// <summary>Bloquinhos do canteiro dentro de `o`: broto (estágio 0), talinho
    /// médio (1), quase maduro (2) e maduro com a cor da colheita (3).</summary>
    public static void CropBoxes(WorldGen.MB m, Vector3 o, int type, int stage, bool wet) {
        if (wet)   // solo molhado: uma lâmina mais escura no canteiro inteiro
            Bx(m, o, 0.04f, 0f, 0.04f, 0.96f, 0.02f, 0.96f, VoxelFactory.Hex("3a2a1e"), false);
        Color stem = VoxelFactory.Hex(stage >= 2 ? "4f9a45" : "6fbf62");
        Color fruit = Colors[Mathf.Clamp(type, 0, Count - 1)];
        // Plant height per stage; stage is clamped to 0-3.
        float h = new[] { 0.12f, 0.30f, 0.50f, 0.62f }[Mathf.Clamp(stage, 0, 3)];
        bool ripe = stage >= 3;
        // Pumpkin draws one central fruit instead of four plants and returns early; its block
        // grows from 0.22 to 0.42 half-width over stages 1-3.
        if (type == 4) {   // abóbora: pé baixo com um bloco central que ganha a cor da fruta
            Bx(m, o, 0.15f, 0.02f, 0.15f, 0.85f, 0.02f + h * 0.35f, 0.85f, stem);
            if (stage >= 1) { float rr = 0.12f + 0.1f * stage; Bx(m, o, 0.5f - rr, 0.02f, 0.5f - rr, 0.5f + rr, 0.02f + rr * 1.4f, 0.5f + rr, stage >= 2 ? fruit : VoxelFactory.Hex("8ac850")); }
            return;
        }
        float[] px = { 0.28f, 0.72f, 0.28f, 0.72f }, pz = { 0.28f, 0.28f, 0.72f, 0.72f };
        for (int i = 0; i < 4; i++) {
            float x = px[i], z = pz[i];
            // Alternate plants are 15% shorter so the four look uneven.
            float hh = h * (i % 2 == 0 ? 1f : 0.85f);
            switch (type) {
                case 0: // trigo: pé alto e, a partir do estágio 2, a espiga no topo
                    Bx(m, o, x - 0.05f, 0.02f, z - 0.05f, x + 0.05f, 0.02f + hh * 1.3f, z + 0.05f, ripe ? fruit : stem);
                    if (stage >= 2) Bx(m, o, x - 0.07f, 0.02f + hh * 1.3f, z - 0.07f, x + 0.07f, 0.16f + hh * 1.3f, z + 0.07f, ripe ? VoxelFactory.Hex("f0d878") : VoxelFactory.Hex("b8c860"));
                    break;
                case 1: // cenoura: rama verde e, madura, a raiz laranja no canteiro
                    Bx(m, o, x - 0.08f, 0.02f, z - 0.08f, x + 0.08f, 0.02f + hh * 0.8f, z + 0.08f, stem);
                    if (ripe) Bx(m, o, x - 0.07f, 0f, z - 0.07f, x + 0.07f, 0.07f, z + 0.07f, fruit);
                    break;
                case 2:   // tomate: arbusto com frutos
                case 3: { // morango: cobertura rasteira com frutos
                    float ch = type == 2 ? hh * 1.2f : hh * 0.45f;
                    Bx(m, o, x - 0.09f, 0.02f, z - 0.09f, x + 0.09f, 0.02f + ch, z + 0.09f, stem);
                    if (stage >= 2) Bx(m, o, x + 0.04f, 0.02f + ch * 0.5f, z - 0.12f, x + 0.14f, 0.12f + ch * 0.5f, z - 0.02f, ripe ? fruit : VoxelFactory.Hex("8ac850"));
                    break;
                }
                case 5: // erva medicinal: touceira que, madura, ganha a cor da colheita
                    Bx(m, o, x - 0.12f, 0.02f, z - 0.12f, x + 0.12f, 0.02f + hh * 0.8f, z + 0.12f, ripe ? fruit : stem);
                    break;
                default: // flor de mana / lírio celeste: haste fina com a flor no topo
                    Bx(m, o, x - 0.03f, 0.02f, z - 0.03f, x + 0.03f, 0.02f + hh, z + 0.03f, stem);
                    if (stage >= 2) Bx(m, o, x - 0.09f, 0.02f + hh, z - 0.09f, x + 0.09f, 0.14f + hh, z + 0.09f, fruit, ripe);
                    break;
            }
        }
    }
    static void Bx(WorldGen.MB m, Vector3 o, float x0, float y0, float z0, float x1, float y1, float z1, Color c, bool g = false) {
        BuildMesher.Box(m, o + new Vector3(x0, y0, z0), o + new Vector3(x1, y1, z1), c, c, g);
    }
}
}
