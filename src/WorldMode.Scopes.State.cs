using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // tampa de túnel da Corrupção: o mundo, as listas de caixas e as cores do trecho
        private sealed partial class CorruptTunnelScope
        {
            internal WorldMode owner;
            internal List<WorldGen.Box> solid, deco;
            internal Color crysA, crackA;
            internal System.Random rng;

            float Next01() => (float)(rng ?? (rng = new System.Random(7))).NextDouble();

            // teto da camada aberta no ponto (chão copiado + a altura do túnel); sem mapa, infinito
            float CaveRoofY(Vector3 p)
            {
                if (owner == null || !owner.corruptOpenMap) return float.PositiveInfinity;
                return owner.CorruptGroundAt(p.x, p.z) + TunnelCeil;
            }

            static void AddBox(List<WorldGen.Box> to, Vector3 min, Vector3 max, Color col, bool glow, bool collide)
            {
                to?.Add(new WorldGen.Box { min = min, max = max, col = col, glow = glow, collide = collide });
            }
        }

        // atalho de depuração: vai ao ponto fixo ou ao ponto calculado na hora
        private sealed partial class DebugJumpScope
        {
            Vector3 TargetSpot() => spotFn != null ? spotFn() : target;
        }

        // conversão e rótulos do mapa do céu: retângulo r mostra view metros a partir de (vx0, vz0)
        partial class SkyMapScope
        {
            internal WorldMode owner;
            internal Rect r;
            internal float view, vx0, vz0;
            internal Vector2 mouse;
            internal bool click;
            internal string pendingNav;        // navegação pedida pelo clique num rótulo ("zoom" se nenhuma)
            internal Vector3 pendingAt;
        }
    }
}
