using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Detalhes da arma tirados da variante (semente do item): a forma do modelo (cada classe
    /// de arma tem 3) e, por cima do modelo pronto, pedras na cor da raridade.
    /// </summary>
    public static class WeaponDetail
    {
        /// <summary>Índice 0..n-1 estável para a variante; salt separa as escolhas (em geral o id da arma).</summary>
        public static int Form(int variant, int n, int salt)
        {
            if (n <= 1 || variant == 0) return 0;
            uint h = (uint)variant * 2654435761u ^ (uint)(salt + 1) * 2246822519u;
            h ^= h >> 15; h *= 2246822507u; h ^= h >> 13;
            return (int)(h % (uint)n);
        }

        /// <summary>Uma das 3 formas do modelo (0 = clássica).</summary>
        public static int FormOf(int variant, int salt = 0) { return Form(variant, 3, salt); }

        // nomes das formas 1 e 2 (0 = clássica, sem sufixo)
        static string[] FormNames(int weaponType)
        {
            switch (weaponType)
            {
                case 3: return new[] { "", "de Braços Longos", "Alado" };
                case 13: return new[] { "", "de Gancho", "de Coração" };
                case 41: return new[] { "", "Alabarda", "de Dois Gumes" };
                default: return new[] { "", "Rústica", "Ornamentada" };
            }
        }

        /// <summary>Sufixo do nome pela forma; "" = clássica; null = arma sem formas.</summary>
        public static string FormName(Item it)
        {
            if (it == null || it.type != ItemType.Weapon) return null;
            int v = ItemStyle.Seed(it) & 0x7FFFFFFF;
            int w = it.weaponType, f;
            switch (w)
            {
                case 0: case 1: case 3: case 5: case 8: case 11: case 12: case 41: f = FormOf(v, w); break;
                case 13: f = Form(v, 3, 14); break;
                default: return null;
            }
            return FormNames(w)[f];
        }

        /// <summary>Camada "Style": pedras na cor da raridade junto da guarda (uma por grau, até 4).</summary>
        public static void Apply(Transform socket, Item it, bool golden)
        {
            if (socket == null || it == null || it.type != ItemType.Weapon) return;
            int n = Mathf.Min((int)it.rarity, 4);
            if (n <= 0 || socket.Find("Style") != null) return;
            var rs = new List<MeshRenderer>();
            foreach (MeshRenderer r in socket.GetComponentsInChildren<MeshRenderer>(true))
            {
                string pn = r.transform.parent != null ? r.transform.parent.name : "";
                if (pn != "Lux" && pn != "LuxB") rs.Add(r);
            }
            if (rs.Count == 0) return;
            // caixa do modelo no espaço do encaixe; o maior lado é o comprimento da arma
            Vector3 mn = Vector3.one * 999f, mx = Vector3.one * -999f;
            foreach (MeshRenderer r in rs)
            {
                Vector3 p = socket.InverseTransformPoint(r.transform.position);
                mn = Vector3.Min(mn, p); mx = Vector3.Max(mx, p);
            }
            Vector3 ext = mx - mn;
            int ax = ext.x >= ext.y && ext.x >= ext.z ? 0 : ext.y >= ext.z ? 1 : 2;
            Color gem = golden ? VoxelFactory.Hex("fff1a8") : RarityInfo.Colors[Mathf.Clamp((int)it.rarity, 0, RarityInfo.Colors.Length - 1)];
            Transform style = VoxelFactory.Pivot(socket, Vector3.zero, "Style");
            Vector3 c = (mn + mx) * 0.5f;
            for (int i = 0; i < n; i++)
            {
                // em fila ao longo da arma, a partir de 1/4 do comprimento (perto da guarda)
                Vector3 p = c;
                p[ax] = Mathf.Lerp(mn[ax], mx[ax], 0.25f + i * 0.06f);
                VoxelFactory.Cube(style, p, Vector3.one * 0.035f, gem, true, false, false, "v").transform.localRotation = Quaternion.Euler(45f, 45f, 0f);
            }
        }
    }
}
