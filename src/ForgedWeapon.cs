using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Arma desenhada pelo jogador na forja: grade de 7 × 20 voxels (x, z; z = 0 é a ponta do
    /// cabo), cada um -1 (vazio) ou um material. No item vai como texto, um código por voxel.
    /// </summary>
    public static class ForgedWeapon
    {
        public const int W = 7, D = 20;
        const float Cell = 0.06f;
        const string Codes = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>Grade → texto: linha a linha (z), '.' = vazio.</summary>
        public static string Serialize(int[,] grid)
        {
            var sb = new StringBuilder(W * D);
            for (int z = 0; z < D; z++)
                for (int x = 0; x < W; x++)
                {
                    int m = grid != null && x < grid.GetLength(0) && z < grid.GetLength(1) ? grid[x, z] : -1;
                    sb.Append(m >= 0 && m < Codes.Length ? Codes[m] : '.');
                }
            return sb.ToString();
        }

        /// <summary>Texto → grade. Código desconhecido, material inexistente ou texto curto = vazio.</summary>
        public static int[,] Parse(string design)
        {
            var g = new int[W, D];
            for (int z = 0; z < D; z++)
                for (int x = 0; x < W; x++)
                {
                    int i = z * W + x;
                    int m = design != null && i < design.Length ? Codes.IndexOf(design[i]) : -1;
                    g[x, z] = m >= 0 && m < Materials.Count ? m : -1;
                }
            return g;
        }

        /// <summary>
        /// Quanto a grade vale: voxels, nível médio dos materiais, raridade (pelo nível médio:
        /// 1 comum … 6 mítica), ouro da forja e materiais gastos (1 por voxel).
        /// </summary>
        public static void Evaluate(int[,] grid, out int count, out float avgTier, out Rarity rar, out int gold, out Dictionary<int, int> mats)
        {
            count = 0;
            int tierSum = 0;
            mats = new Dictionary<int, int>();
            if (grid != null)
                foreach (int m in grid)
                {
                    if (m < 0 || m >= Materials.Count) continue;
                    count++;
                    tierSum += Materials.Tier[m];
                    mats.TryGetValue(m, out int have);
                    mats[m] = have + 1;
                }
            avgTier = count > 0 ? (float)tierSum / count : 0f;
            rar = (Rarity)Mathf.Clamp(Mathf.FloorToInt(avgTier) - 1, 0, (int)Rarity.Mythic);
            gold = Mathf.RoundToInt(count * avgTier * 5f);
        }

        /// <summary>Monta a arma desenhada no encaixe da mão: o cabo (z 0..2) fica na mão e a lâmina segue em +z.</summary>
        public static Transform Build(Transform socket, int weaponType, string design)
        {
            if (socket == null) return null;
            int[,] g = Parse(design);
            Transform root = VoxelFactory.Pivot(socket, Vector3.zero, "Forged" + weaponType);
            for (int z = 0; z < D; z++)
                for (int x = 0; x < W; x++)
                {
                    int m = g[x, z];
                    if (m < 0) continue;
                    Vector3 p = new Vector3((x - (W - 1) * 0.5f) * Cell, 0f, (z - 1) * Cell);
                    VoxelFactory.Cube(root, p, new Vector3(Cell, Cell, Cell), Materials.Colors[m], Materials.Glows(m), false, true, "v");
                }
            return root;
        }
    }
}
