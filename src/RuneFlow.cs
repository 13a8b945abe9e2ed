using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Fluxo rúnico do conjunto vestido: ao vestir, uma runa de luz sai do peito (âncora) e corre
    /// até cada peça, onde fica pulsando. Com Settled (ícones, vitrine) as runas já nascem no lugar.
    /// </summary>
    public class RuneFlow : MonoBehaviour
    {
        /// <summary>Ligado enquanto se monta um modelo parado (foto do ícone): sem a corrida inicial.</summary>
        public static bool Settled;

        static readonly Color RuneGlow = VoxelFactory.Hex("63e6ff");
        const int MaxRunes = 8;

        readonly List<Transform> runes = new List<Transform>();
        readonly List<Vector3> from = new List<Vector3>(), to = new List<Vector3>();
        float t0, dur;

        public static RuneFlow Attach(Transform host, List<Transform> groups, Vector3 anchor, float scale)
        {
            if (host == null || groups == null || groups.Count == 0) return null;
            var f = host.gameObject.AddComponent<RuneFlow>();
            f.dur = 0.6f * Mathf.Clamp(scale, 0.5f, 3f);
            f.t0 = Time.time;
            for (int i = 0; i < groups.Count && f.runes.Count < MaxRunes; i++)
            {
                Transform g = groups[i];
                if (g == null) continue;
                Vector3 target = Center(g);
                Transform r = VoxelFactory.Cube(g, target, Vector3.one * 0.04f, RuneGlow, true, false, false, "Runa").transform;
                f.runes.Add(r);
                f.from.Add(Settled ? target : g.InverseTransformPoint(anchor));
                f.to.Add(target);
            }
            if (Settled) f.dur = 0f;
            f.Place(Settled ? 1f : 0f, Time.time);
            return f;
        }

        // centro das peças do grupo, no espaço do grupo
        static Vector3 Center(Transform g)
        {
            Vector3 sum = Vector3.zero;
            int n = 0;
            foreach (MeshRenderer r in g.GetComponentsInChildren<MeshRenderer>(true))
            {
                sum += g.InverseTransformPoint(r.transform.position);
                n++;
            }
            return n > 0 ? sum / n : Vector3.zero;
        }

        void Update()
        {
            float u = dur > 0f ? Mathf.Clamp01((Time.time - t0) / dur) : 1f;
            Place(u, Time.time);
        }

        void Place(float u, float time)
        {
            float e = u * u * (3f - 2f * u);
            for (int i = 0; i < runes.Count; i++)
            {
                if (runes[i] == null) continue;
                // corre num arco até a peça; chegando, pulsa devagar
                Vector3 p = Vector3.Lerp(from[i], to[i], e) + Vector3.up * Mathf.Sin(e * Mathf.PI) * 0.25f;
                runes[i].localPosition = p;
                float pulse = u >= 1f ? 1f + Mathf.Sin(time * 3f + i) * 0.25f : 1.3f;
                runes[i].localScale = Vector3.one * 0.04f * pulse;
            }
        }
    }
}
