using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Ajudante da decoração de uma sala da raide: a sala, o sorteio e a altura do piso
        /// (Y); Prop empilha caixas sobre o piso, RandomFloorPos sorteia um ponto do chão da
        /// sala e Acc diz se o ponto é piso livre (e o reserva para a peça que vai ali).
        /// </summary>
        class RaidHall
        {
            public RaidRoom room;
            public System.Random r;
            public WorldMode self;
            public float Y;

            /// <summary>Caixa de tamanho size com o pé a y metros do piso, centrada em p (x/z).</summary>
            public void Prop(List<WorldGen.Box> list, Vector3 p, Vector3 size, float y, Color col, bool collide, bool glow)
            {
                Vector3 h = new Vector3(size.x * 0.5f, 0f, size.z * 0.5f);
                list.Add(new WorldGen.Box
                {
                    min = new Vector3(p.x - h.x, Y + y, p.z - h.z),
                    max = new Vector3(p.x + h.x, Y + y + size.y, p.z + h.z),
                    col = col, collide = collide, glow = glow,
                });
            }

            /// <summary>Ponto sorteado no chão da sala, a pelo menos margin metros das paredes.</summary>
            public Vector3 RandomFloorPos(float margin)
            {
                float hx = Mathf.Max(0f, room.hw * 2f - margin), hz = Mathf.Max(0f, room.hh * 2f - margin);
                return new Vector3(room.center.x + ((float)r.NextDouble() * 2f - 1f) * hx, Y,
                                   room.center.z + ((float)r.NextDouble() * 2f - 1f) * hz);
            }

            /// <summary>O ponto é piso da raide e ninguém decorou ali ainda? Se sim, fica reservado.</summary>
            public bool Acc(Vector3 p)
            {
                Vector2Int g = self.RCell(p);
                if (!self.RFl(g.x, g.y) || self.rdUsed.Contains(self.RI(g.x, g.y))) return false;
                self.MarkRaidDecor(p, 1);
                return true;
            }
        }
    }
}
