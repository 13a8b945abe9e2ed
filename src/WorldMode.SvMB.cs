using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Montador de malha de um pedaço do mundo de sobrevivência (roda fora da thread
        /// principal): vértices, normais, cores e triângulos, com caixas e quads prontos.</summary>
        public class SvMB
        {
            public readonly List<Vector3> v = new List<Vector3>();
            public readonly List<Vector3> n = new List<Vector3>();
            public readonly List<Color32> c = new List<Color32>();
            public readonly List<int> t = new List<int>();

            /// <summary>Quad a-b-c-d (dois triângulos a-b-c e a-c-d), todo numa cor.</summary>
            public void Quad(Vector3 a, Vector3 b, Vector3 d2, Vector3 d, Vector3 normal, Color col)
            {
                int s = v.Count;
                v.Add(a); v.Add(b); v.Add(d2); v.Add(d);
                Color32 cc = col;
                for (int i = 0; i < 4; i++) { n.Add(normal); c.Add(cc); }
                t.Add(s); t.Add(s + 1); t.Add(s + 2);
                t.Add(s); t.Add(s + 2); t.Add(s + 3);
            }

            /// <summary>Caixa de min a max; as faces de lado e de baixo escurecem um pouco (shade 0..1).</summary>
            public void Box(Vector3 min, Vector3 max, Color col, float shade = 0.85f)
            {
                Color side = new Color(col.r * shade, col.g * shade, col.b * shade, col.a);
                Color low = new Color(col.r * shade * shade, col.g * shade * shade, col.b * shade * shade, col.a);
                Vector3 a = min, b = max;
                Quad(new Vector3(a.x, b.y, a.z), new Vector3(a.x, b.y, b.z), new Vector3(b.x, b.y, b.z), new Vector3(b.x, b.y, a.z), Vector3.up, col);
                Quad(new Vector3(a.x, a.y, b.z), new Vector3(a.x, a.y, a.z), new Vector3(b.x, a.y, a.z), new Vector3(b.x, a.y, b.z), Vector3.down, low);
                Quad(new Vector3(a.x, a.y, a.z), new Vector3(a.x, b.y, a.z), new Vector3(b.x, b.y, a.z), new Vector3(b.x, a.y, a.z), Vector3.back, side);
                Quad(new Vector3(b.x, a.y, b.z), new Vector3(b.x, b.y, b.z), new Vector3(a.x, b.y, b.z), new Vector3(a.x, a.y, b.z), Vector3.forward, side);
                Quad(new Vector3(a.x, a.y, b.z), new Vector3(a.x, b.y, b.z), new Vector3(a.x, b.y, a.z), new Vector3(a.x, a.y, a.z), Vector3.left, side);
                Quad(new Vector3(b.x, a.y, a.z), new Vector3(b.x, b.y, a.z), new Vector3(b.x, b.y, b.z), new Vector3(b.x, a.y, b.z), Vector3.right, side);
            }

        }
    }
}
