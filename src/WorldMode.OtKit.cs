using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Peças do cenário temático das cavernas abertas (Ot*): consultas à grade da masmorra
    // (piso, teto, paredes) e caixas no referencial de uma parede ou de um adereço.
    public partial class WorldMode : MonoBehaviour
    {
        System.Random otR;              // sorteio do cenário temático (um fluxo por caverna)
        float otY;                      // altura do piso da caverna temática

        const string OpeningTitle = "A Caravana do Manto";

        // paletas de cogumelo { chapéu embaixo, chapéu em cima, lamela, brilho }
        static readonly string[][] OtShroomCols =
        {
            new[] { "6a2a8a", "9a4ac0", "e0a0ff", "c070ff" },
            new[] { "1e5a7a", "2e86b0", "9ae8ff", "5ad0ff" },
            new[] { "7a2a2a", "b0443a", "ffc0a0", "ff7a5a" },
            new[] { "2a6a3a", "3e9a50", "c0ffb0", "7aff8a" },
            new[] { "7a5a1a", "b08a2a", "fff0a0", "ffd04a" },
            new[] { "5a1e4a", "8a2e70", "ffb0e8", "ff70d0" },
            new[] { "2a3a7a", "3e56b0", "b0c8ff", "7a9aff" },
        };

        static Color OtH(string hex) => VoxelFactory.Hex(hex);

        // direção no plano a partir do ângulo (radianos)
        static Vector3 OtDir(float ang) => new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));

        // eixo da grade mais próximo de v (±x ou ±z)
        static Vector3 OtAxis(Vector3 v)
        {
            if (Mathf.Abs(v.x) >= Mathf.Abs(v.z)) return new Vector3(v.x < 0f ? -1f : 1f, 0f, 0f);
            return new Vector3(0f, 0f, v.z < 0f ? -1f : 1f);
        }

        // hash estável de uma célula da grade (igual em todo build da mesma caverna)
        uint OtHash(int gx, int gz)
        {
            unchecked
            {
                uint h = (uint)gx * 73856093u ^ (uint)gz * 19349663u ^ (uint)(openIdx + 1) * 83492791u;
                h ^= h >> 13; h *= 0x5bd1e995u; h ^= h >> 15;
                return h;
            }
        }

        // há piso caminhável na célula de p?
        bool OtFloor(Vector3 p)
        {
            if (dFloor == null) return false;
            Vector2Int c = WorldCell(p);
            if (c.x < 0 || c.y < 0 || c.x >= GridN || c.y >= GridN) return false;
            return dFloor[GI(c.x, c.y)];
        }

        // altura do teto acima do piso na célula de p (0 fora do piso)
        float OtCeil(Vector3 p)
        {
            if (dCeil == null || !OtFloor(p)) return 0f;
            Vector2Int c = WorldCell(p);
            return dCeil[GI(c.x, c.y)];
        }

        // quanto piso há a partir de p na direção dir, até max
        float OtEdge(Vector3 p, Vector3 dir, float max)
        {
            dir.y = 0f;
            if (dir.sqrMagnitude < 1e-6f) return 0f;
            dir.Normalize();
            const float step = 0.5f;
            for (float d = step; d <= max; d += step)
                if (!OtFloor(p + dir * d)) return d - step;
            return max;
        }

        // ponto encostado na parede do salão (centro ctr, raio rad) no ângulo ang, recuado reach
        // para dentro; f aponta para o salão. Falso se não há parede por perto ou não cabe.
        bool OtWallSpot(Vector3 ctr, float rad, float ang, float reach, out Vector3 p, out Vector3 f)
        {
            Vector3 d = OtDir(ang);
            float lim = rad * 1.6f + 4f;
            float e = OtEdge(new Vector3(ctr.x, otY, ctr.z), d, lim);
            f = OtAxis(-d);
            p = new Vector3(ctr.x, otY, ctr.z) + d * (e - reach);
            p.y = otY;
            return e < lim && e > reach && OtFloor(p);
        }

        // Caixa no referencial de `face` (f = frente): x lateral, y altura, z profundidade.
        void OtB(Vector3 face, Vector3 f, float x0, float y0, float z0, float x1, float y1, float z1, Color col, bool glow = false, List<WorldGen.Box> to = null)
        {
            OtC(face, f, (x0 + x1) * 0.5f, (z0 + z1) * 0.5f, Mathf.Abs(x1 - x0) * 0.5f, Mathf.Abs(z1 - z0) * 0.5f, y0, y1, col, glow, to);
        }

        // Casca de gelo translúcida (mesmo referencial de OtC), fora do lote de caixas opacas.
        void OtIceB(Vector3 p, Vector3 f, float x, float z, float hx, float hz, float y0, float y1, Color col)
        {
            if (dungeonRoot == null) return;
            Vector3 side = new Vector3(f.z, 0f, -f.x);
            Vector3 c = p + side * x + f * z;
            float ex = Mathf.Abs(side.x) * hx + Mathf.Abs(f.x) * hz;
            float ez = Mathf.Abs(side.z) * hx + Mathf.Abs(f.z) * hz;
            GameObject go = VoxelFactory.Cube(dungeonRoot, Vector3.zero, new Vector3(ex * 2f, y1 - y0, ez * 2f), col, true, false, false, "Gelo");
            go.transform.position = new Vector3(c.x, p.y + (y0 + y1) * 0.5f, c.z);
            Shader sh = Shader.Find("Sprites/Default");
            if (sh != null) go.GetComponent<MeshRenderer>().sharedMaterial = new Material(sh) { color = col, renderQueue = 3010 };
        }

        // ---- Memorial da Fratura: peça da estátua em coordenadas locais (x lateral, y do pé,
        // z para a frente = a entrada), em escala 1,5 a partir do centro do memorial ----
        void Cube(float x, float y, float z, float w, float h, float d, Color col, bool collide = false, bool glow = false)
        {
            const float S = 1.5f;
            Vector2 m = skyMemorialXZ;
            bool planeZ = Mathf.Abs(memEntry.x) > Mathf.Abs(memEntry.y);
            float fs = planeZ ? Mathf.Sign(memEntry.x) : Mathf.Sign(memEntry.y);
            if (planeZ) SB(m.x + z * fs * S, y * S, m.y - x * fs * S, d * S, h * S, w * S, col, collide, glow);
            else SB(m.x + x * fs * S, y * S, m.y + z * fs * S, w * S, h * S, d * S, col, collide, glow);
        }

        // o Cube do VoxelFactory (a classe tem um Cube próprio, que esconde o `using static`)
        static GameObject Cube(Transform parent, Vector3 localPos, Vector3 scale, Color color, bool unlit = false, bool collider = false, bool shadows = true, string name = "v")
            => VoxelFactory.Cube(parent, localPos, scale, color, unlit, collider, shadows, name);
    }
}
