using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Aura mítica: brasas na cor da paleta que sobem em volta do corpo (conjunto de peças míticas)
    /// ou correm ao longo da lâmina (arma mítica). Fica num objeto próprio, filho da peça, para a
    /// vitrine poder tirá-la sem tocar no resto.
    /// </summary>
    public class MythicAura : MonoBehaviour
    {
        Vector3 center, size;      // caixa local onde as brasas andam
        int axis = 1;              // eixo por onde sobem/correm (1 = y, 2 = z)
        float speed = 0.35f;
        Transform[] motes;
        float[] off;
        Vector3 moteSize;

        /// <summary>Aura do conjunto vestido: mais brasas quanto mais peças da mesma paleta.</summary>
        public static MythicAura Attach(Transform at, MythicSets.Pal p, int pieces)
        {
            if (at == null || p == null) return null;
            int n = 6 + 3 * Mathf.Clamp(pieces, 1, 4);
            return Make(at, p, new Vector3(0f, 0.5f, 0f), new Vector3(0.9f, 1.1f, 0.6f), 1, n, 0.045f, 0.35f);
        }

        /// <summary>Aura da arma: a caixa (centro e tamanho locais) cobre a lâmina, que corre em z.</summary>
        public static MythicAura AttachWeapon(Transform s, MythicSets.Pal p, Vector3 center, Vector3 size)
        {
            if (s == null || p == null) return null;
            return Make(s, p, center, size, 2, 8, 0.022f, 0.5f);
        }

        static MythicAura Make(Transform parent, MythicSets.Pal p, Vector3 center, Vector3 size, int axis, int n, float mote, float speed)
        {
            Transform t = VoxelFactory.Pivot(parent, Vector3.zero, "MythicAura");
            var a = t.gameObject.AddComponent<MythicAura>();
            a.center = center; a.size = size; a.axis = axis; a.speed = speed;
            a.moteSize = Vector3.one * mote;
            a.motes = new Transform[n];
            a.off = new float[n];
            var rng = new System.Random(p.index * 97 + n);
            for (int i = 0; i < n; i++)
            {
                Color c = i % 3 == 0 ? p.hot : p.glow;
                a.motes[i] = VoxelFactory.Cube(t, center, a.moteSize, c, true, false, false, "Brasa").transform;
                a.off[i] = (float)rng.NextDouble();
            }
            a.Place(0f);
            return a;
        }

        void Update() { Place(Time.time); }

        void Place(float time)
        {
            for (int i = 0; i < motes.Length; i++)
            {
                if (motes[i] == null) continue;
                // cada brasa percorre a caixa de ponta a ponta e volta ao começo; some nas pontas
                float u = Mathf.Repeat(off[i] + time * speed * (0.7f + 0.6f * off[i]), 1f);
                float a = off[i] * 37f + time * 1.3f;
                Vector3 q = center;
                Vector3 h = size * 0.5f;
                if (axis == 1)
                {
                    q.y += (u - 0.5f) * size.y;
                    q.x += Mathf.Cos(a) * h.x * 0.8f;
                    q.z += Mathf.Sin(a) * h.z * 0.8f;
                }
                else
                {
                    q.z += (u - 0.5f) * size.z;
                    q.x += Mathf.Sin(a) * h.x;
                    q.y += Mathf.Cos(a * 0.7f) * h.y;
                }
                motes[i].localPosition = q;
                motes[i].localScale = moteSize * Mathf.Sin(u * Mathf.PI);
            }
        }
    }
}
