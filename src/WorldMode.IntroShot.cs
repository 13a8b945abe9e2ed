using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Tomadas da intro da Árvore Mãe (IntroMotherTree): o voo p0 → p3 até o jogador e o close
        /// final. As narrações 2 e 3 entram durante o voo; a tela escurece no fim do close.
        /// </summary>
        private class IntroShot
        {
            public WorldMode owner;
            public Vector3 spot, face, side, tree;
            public Vector3 p0, p1, p2, p3;
            public bool first, second;
            public Vector3 from, look0, near, look1;

            /// <summary>Ponto na linha de chegada, a d da árvore e h de altura, aberto para o lado.</summary>
            public Vector3 Orbit(float d, float h) => tree - face * d + side * (d * 0.35f) + Vector3.up * h;

            static Vector3 CatRom(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float t)
            {
                float t2 = t * t, t3 = t2 * t;
                return 0.5f * (2f * b + (c - a) * t + (2f * a - 5f * b + 4f * c - d) * t2 + (3f * b - a - 3f * c + d) * t3);
            }

            /// <summary>Curva suave por p0, p1, p2, p3 (k 0..1).</summary>
            public Vector3 PathAt(float k)
            {
                Vector3[] p = { p0, p1, p2, p3 };
                float f = Mathf.Clamp01(k) * 3f;
                int i = Mathf.Min(2, Mathf.FloorToInt(f));
                Vector3 a = p[Mathf.Max(0, i - 1)], b = p[i], c = p[i + 1], d = p[Mathf.Min(3, i + 2)];
                return CatRom(a, b, c, d, f - i);
            }

            public Vector3 FlyPos(float k) => PathAt(E(k));
            public Vector3 FlyLook(float k) => Vector3.Lerp(tree + Vector3.up * 40f, spot + Vector3.up * 1.5f + face * 6f, Mathf.Pow(E(k), 1.5f));

            public void FlyTick(float k)
            {
                if (!first && k >= 0.25f) { first = true; owner.Narrate(IntroLines[2]); }
                if (!second && k >= 0.62f) { second = true; owner.Narrate(IntroLines[3]); }
            }

            public Vector3 CloseUpPos(float k) => Vector3.Lerp(from, near, E(k));
            public Vector3 CloseUpLook(float k) => Vector3.Lerp(look0, look1, E(k));

            // o fim do close escurece para o preto em que a intro termina
            public void CloseUpTick(float k)
            {
                owner.opFadeCol = Color.black;
                owner.opFade = Mathf.Clamp01((k - 0.8f) / 0.2f);
            }
        }
    }
}
