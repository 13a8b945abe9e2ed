using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Estado e consultas da grade do gerador de cavernas da Corrupção: uma célula de 1 m por
        /// índice I(x, z) (CGrid × CGrid, a mesma grade de CCellOf). O carve (Run) preenche os
        /// mapas; a decoração dos salões só os lê e reserva espaço em mark.
        /// </summary>
        private sealed partial class CGen
        {
            WorldMode owner;                            // o mundo que gerou esta caverna

            // ---- mapas da grade ----
            byte[] kind = new byte[CGrid * CGrid];      // 0 = rocha, 1 = chão aberto
            byte[] mark = new byte[CGrid * CGrid];      // bit 1 = célula reservada por uma peça
            byte[] ledge = new byte[CGrid * CGrid];     // rocha com degrau: altura em meias unidades
            byte[] wDist = new byte[CGrid * CGrid];     // rocha: distância até o chão (1 = face da parede)
            byte[] fDist = new byte[CGrid * CGrid];     // chão: distância até a parede
            int[] reg = NewRegMap();                    // região de cada célula (-1 = nenhuma)
            float[] wTop = new float[CGrid * CGrid];    // topo da parede acima de Y
            float[] ceil = new float[CGrid * CGrid];    // teto acima de Y

            // ---- salões, corredores e marcos ----
            List<CRoom> rooms = new List<CRoom>();
            List<Cor> cors = new List<Cor>();
            List<Reg> regs = new List<Reg>();           // salões primeiro, depois os corredores
            List<Vector3> arenas = new List<Vector3>();
            List<Chasm> chasms = new List<Chasm>();
            Vector3 heart;                              // o Coração da Corrupção (o "keep")
            bool hasHeart;
            List<WorldGen.Box> fence = new List<WorldGen.Box>();   // colisão das jaulas
            readonly List<LSpec> lights = new List<LSpec>();       // luzes pedidas pela decoração

            // rachaduras acima desta altura vão para a malha de cima (some com o corte do teto)
            float cut => Y + 10f;

            static int[] NewRegMap()
            {
                var a = new int[CGrid * CGrid];
                for (int i = 0; i < a.Length; i++) a[i] = -1;
                return a;
            }

            // ---- célula ↔ mundo ----
            Vector3 GridO
            {
                get
                {
                    var w = owner ?? WorldMode.I;
                    return new Vector3(w.corruptOrigin.x - CpFieldR, Y, w.corruptOrigin.z - GalHoldZ1);
                }
            }

            Vector3 W(int x, int z) { Vector3 o = GridO; return new Vector3(o.x + x + 0.5f, Y, o.z + z + 0.5f); }

            int IdxAt(Vector3 p)
            {
                Vector3 o = GridO;
                int x = Mathf.FloorToInt(p.x - o.x), z = Mathf.FloorToInt(p.z - o.z);
                return CIn(x, z) ? I(x, z) : -1;
            }

            bool FloorAt(Vector3 p) { int i = IdxAt(p); return i >= 0 && kind[i] == 1; }

            // o chão da caverna é plano na altura Y
            float FloorYAt(int i) => Y;

            float CeilAt(Vector3 p) { int i = IdxAt(p); return i >= 0 && ceil[i] > 0f ? ceil[i] : 10f; }

            // ---- reservas ----
            void MarkSolid(Vector3 p, float r)
            {
                Vector3 o = GridO;
                int x0 = Mathf.FloorToInt(p.x - o.x - r), x1 = Mathf.FloorToInt(p.x - o.x + r);
                int z0 = Mathf.FloorToInt(p.z - o.z - r), z1 = Mathf.FloorToInt(p.z - o.z + r);
                for (int z = z0; z <= z1; z++)
                    for (int x = x0; x <= x1; x++)
                    {
                        if (!CIn(x, z)) continue;
                        float dx = o.x + x + 0.5f - p.x, dz = o.z + z + 0.5f - p.z;
                        if (dx * dx + dz * dz <= r * r) mark[I(x, z)] |= 1;
                    }
            }

            // todo o disco de raio r é chão livre da região hi, longe da rota e das arenas
            bool Clear(CRoom h, int hi, Vector3 p, float r)
            {
                Vector3 o = GridO;
                int cx = Mathf.FloorToInt(p.x - o.x), cz = Mathf.FloorToInt(p.z - o.z), n = Mathf.CeilToInt(r);
                for (int z = cz - n; z <= cz + n; z++)
                    for (int x = cx - n; x <= cx + n; x++)
                    {
                        if ((x - cx) * (x - cx) + (z - cz) * (z - cz) > r * r) continue;
                        if (!CIn(x, z)) return false;
                        int i = I(x, z);
                        if (kind[i] != 1 || (mark[i] & 1) != 0 || reg[i] != hi) return false;
                    }
                return PathDist(h, p) >= r + 1.5f && !NearArena(p, r + 6f) && !NearKeep(p, r + 2f);
            }

            // ponto do salão a uma fração [a, b] do raio com folga r
            bool Spot(CRoom h, int hi, System.Random rg, float a, float b, float r, out Vector3 pos)
            {
                for (int t = 0; t < 24; t++)
                {
                    float ang = F(rg) * Mathf.PI * 2f;
                    Vector3 p = h.c + Dir(ang) * (h.r * Mathf.Lerp(a, b, F(rg)));
                    if (!Clear(h, hi, p, r)) continue;
                    pos = new Vector3(p.x, Y, p.z);
                    return true;
                }
                pos = h.c;
                return false;
            }

            // ponto de chão livre qualquer do salão
            bool FreeSpot(CRoom h, System.Random rd, out Vector3 pos)
            {
                for (int t = 0; t < 12; t++)
                {
                    Vector3 p = h.c + Dir(F(rd) * Mathf.PI * 2f) * (Mathf.Sqrt(F(rd)) * h.r * 0.95f);
                    int i = IdxAt(p);
                    if (i < 0 || kind[i] != 1 || (mark[i] & 1) != 0 || fDist[i] < 2) continue;
                    pos = new Vector3(p.x, FloorYAt(i), p.z);
                    return true;
                }
                pos = h.c;
                return false;
            }

            // ponto de chão junto à parede do salão; dn aponta da parede para dentro
            bool EdgeSpot(CRoom h, System.Random rd, out Vector3 pos, out Vector3 dn)
            {
                for (int t = 0; t < 12; t++)
                {
                    Vector3 d = Dir(F(rd) * Mathf.PI * 2f);
                    float rr = HallRad(h, Mathf.Atan2(d.z, d.x));
                    Vector3 p = h.c + d * Mathf.Max(0f, rr - 0.5f);
                    int i = IdxAt(p);
                    if (i < 0 || kind[i] != 1 || (mark[i] & 1) != 0) continue;
                    pos = new Vector3(p.x, FloorYAt(i), p.z);
                    dn = -d;
                    return true;
                }
                pos = h.c; dn = Vector3.forward;
                return false;
            }

            // distância do centro do salão até a parede, no ângulo th
            float HallRad(CRoom h, float th)
            {
                Vector3 d = Dir(th);
                float r = 0f;
                for (float s = 1f; s < h.r * 2.5f; s += 1f)
                {
                    int i = IdxAt(h.c + d * s);
                    if (i < 0 || kind[i] != 1) break;
                    r = s;
                }
                return Mathf.Max(r, 2f);
            }

            float PathDist(CRoom h, Vector3 p)
            {
                if (h.path.Count == 0) return Fl(p - h.c).magnitude;
                float best = float.MaxValue;
                foreach (Vector3 q in h.path) best = Mathf.Min(best, Fl(p - q).sqrMagnitude);
                return Mathf.Sqrt(best);
            }

            bool NearArena(Vector3 p, float d)
            {
                foreach (Vector3 a in arenas) if (Fl(p - a).sqrMagnitude < d * d) return true;
                return false;
            }

            bool NearKeep(Vector3 p, float d) => hasHeart && Fl(p - heart).magnitude < d + 3f;

            // ---- caixas e luzes ----
            void AddLight(Vector3 p, Color c, float range, float inten, byte kind)
            {
                lights.Add(new LSpec { p = p, c = c, range = range, inten = inten, kind = kind });
            }

            // ---- auxiliares ----
            static Vector3 Dir(float a) => new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            static Vector3 Fl(Vector3 v) => new Vector3(v.x, 0f, v.z);
            static Color Dk(Color c) => Color.Lerp(c, Color.black, 0.2f);
            static int Cnt(int n, float k) => Mathf.Max(0, Mathf.RoundToInt(n * k));

            // brilho das rachaduras (roxo saudável, mais forte com k) e a borda queimada
            static Color Bright(System.Random rd, float k)
            {
                Color c = CaveKit.Mul(CrackCol(rd), k);
                c.a = 1f;
                return c;
            }

            static Color Burnt(System.Random rd) => Color.Lerp(CHex("1a0c22"), CHex("2e1638"), F(rd));
        }
    }
}
