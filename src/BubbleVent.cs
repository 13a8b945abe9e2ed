using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Fonte de bolhas no fundo do mar: um punhado de cubinhos que sobem balançando, crescem um
    /// pouco e renascem na boca da fonte quando chegam ao topo.
    /// </summary>
    public class BubbleVent : MonoBehaviour
    {
        const int Count = 8;
        const float Rise = 9f;   // altura que cada bolha sobe antes de renascer
        readonly Transform[] bubbles = new Transform[Count];
        readonly float[] h = new float[Count], speed = new float[Count], phase = new float[Count];

        void Start()
        {
            Color c = new Color(0.75f, 0.92f, 1f, 0.55f);
            for (int i = 0; i < Count; i++)
            {
                bubbles[i] = VoxelFactory.Cube(transform, Vector3.zero, Vector3.one * 0.12f, c, true, false, false, "Bolha").transform;
                h[i] = Random.value * Rise;
                speed[i] = Random.Range(1.2f, 2.2f);
                phase[i] = Random.value * 6.28f;
            }
        }

        void Update()
        {
            float dt = Time.deltaTime, t = Time.time;
            for (int i = 0; i < Count; i++)
            {
                if (bubbles[i] == null) continue;
                h[i] += speed[i] * dt;
                if (h[i] > Rise) { h[i] = 0f; phase[i] = Random.value * 6.28f; }
                float k = h[i] / Rise;
                float sway = 0.25f * k;
                bubbles[i].localPosition = new Vector3(Mathf.Sin(t * 2.3f + phase[i]) * sway, h[i], Mathf.Cos(t * 1.9f + phase[i]) * sway);
                bubbles[i].localScale = Vector3.one * Mathf.Lerp(0.08f, 0.2f, k);
            }
        }
    }
}
