using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Pontos de referência de Lumenrael tirados do gerador do mundo atual (atalhos do painel de
    /// depuração). Sem mundo carregado, tudo é Vector3.zero.
    /// </summary>
    public static class ElvenCity
    {
        static WorldGen G => WorldMode.I != null ? WorldMode.I.gen : null;

        public static Vector3 CouncilEntrance => G != null ? G.elfCouncilCenter + new Vector3(0f, 0.5f, -12f) : Vector3.zero;
        public static Vector3 CouncilCamera => G != null ? G.elfCouncilCenter + new Vector3(0f, 1.7f, 0f) : Vector3.zero;
        public static Vector3 ShrinePos => G != null ? G.elfFountain : Vector3.zero;
        public static Vector3 Spawn => G != null ? G.elfFountain + new Vector3(0f, 0.6f, 22f) : Vector3.zero;
        // as duas cabeceiras da ponte principal (ElfBridgeSpot fica no meio do vão)
        public static Vector3 BridgeA => G != null ? G.ElfBridgeSpot + new Vector3(-6f, 0f, 0f) : Vector3.zero;
        public static Vector3 BridgeB => G != null ? G.ElfBridgeSpot + new Vector3(6f, 0f, 0f) : Vector3.zero;

        /// <summary>Canecas da taverna: o centro do salão, na altura do fogo.</summary>
        public static Vector3[] Mugs
        {
            get
            {
                if (G == null) return new[] { Vector3.zero };
                Rect a = G.elfTavernArea;
                return new[] { new Vector3(a.center.x, G.elfTavernFire.y, a.center.y) };
            }
        }

        /// <summary>Casa i de Lumenrael: em volta da fonte, de 72 em 72 graus.</summary>
        public static Vector3 House(int i)
        {
            if (G == null) return Vector3.zero;
            float a = i * 72f * Mathf.Deg2Rad;
            return G.elfFountain + new Vector3(Mathf.Sin(a) * 40f, 0f, Mathf.Cos(a) * 40f);
        }
    }
}
