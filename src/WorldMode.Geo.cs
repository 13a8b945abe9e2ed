using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // sorteio 0..1 de um gerador próprio (cada construtor passa o seu)
        static float F(System.Random r) => (float)r.NextDouble();

        // fuga da abertura: o corredor segue na faixa x, à frente do herói; `ahead` soma à dianteira
        void F(Fighter f, float x, float ahead)
        {
            const float FugaLead = 6.5f;
            if (f == null || player == null || !(f.brain is OpBrain b)) return;
            float pz = player.transform.position.z - oO.z;
            b.goal = OP(x, 0f, Mathf.Min(pz + FugaLead + ahead, 207f));
        }

        // variação de brilho de uma cor da ilha do lar (± k em cada canal)
        static Color HJit(Color c, System.Random r, float k)
        {
            float d = ((float)r.NextDouble() * 2f - 1f) * k;
            return new Color(Mathf.Clamp01(c.r + d), Mathf.Clamp01(c.g + d), Mathf.Clamp01(c.b + d), c.a);
        }

        // ---- abertura: peças montadas no referencial de `f` (frente) ----
        float OtF() => (float)otR.NextDouble();

        // cor de adereço a partir do hex
        static Color OtPr(string hex) => CaveKit.Prop(VoxelFactory.Hex(hex));

        // Caixa centrada em p + lado*x + f*z, meia-largura hx (lado) e hz (frente), de p.y+y0 a p.y+y1.
        // Sem lista vai para a decoração; em otS.geo colide.
        void OtC(Vector3 p, Vector3 f, float x, float z, float hx, float hz, float y0, float y1, Color col, bool glow = false, List<WorldGen.Box> to = null)
        {
            Vector3 side = new Vector3(f.z, 0f, -f.x);
            Vector3 c = p + side * x + f * z;
            float ex = Mathf.Abs(side.x) * hx + Mathf.Abs(f.x) * hz;
            float ez = Mathf.Abs(side.z) * hx + Mathf.Abs(f.z) * hz;
            var list = to ?? otS.deco;
            otS.Box(list, new Vector3(c.x - ex, p.y + y0, c.z - ez), new Vector3(c.x + ex, p.y + y1, c.z + ez), col, ReferenceEquals(list, otS.geo), glow);
        }

        // ---- survival: blocos ----
        // bloco que contém o ponto do mundo
        Vector3Int SvBlockOf(Vector3 p)
        {
            return new Vector3Int(Mathf.FloorToInt(p.x - svOrigin.x), Mathf.FloorToInt(p.y - svOrigin.y), Mathf.FloorToInt(p.z - svOrigin.z));
        }

        // id do bloco; 255 = não dá para ler (abaixo do fundo ou pedaço ainda não gerado)
        byte SvGet(int x, int y, int z)
        {
            if (y < 0) return 255;
            if (y >= SvWorldGen.H) return 0;
            SvChunk c = SvChunkAt(x, z);
            if (c == null || !c.genDone) return 255;
            return c.b[SvWorldGen.Idx(x & (SvWorldGen.CS - 1), y, z & (SvWorldGen.CS - 1))];
        }

        private sealed partial class CGen
        {
            float Y;                    // altura do chão da caverna (o y0 da Corrupção)
        }

        private sealed partial class CorruptTunnelScope
        {
            internal float Y;           // altura do chão
        }
    }
}
