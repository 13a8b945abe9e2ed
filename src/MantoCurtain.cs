using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A cortina de luz do Manto na abertura: as peças ondulam de brilho devagar e, quando
    /// flare sobe (alguém atravessa, o trovão do Manto), acendem forte e vão apagando.
    /// </summary>
    public class MantoCurtain : MonoBehaviour
    {
        public float flare;

        Renderer[] parts;
        Color[] baseCols;
        float seed;

        void Start()
        {
            seed = Random.value * 10f;
            parts = GetComponentsInChildren<Renderer>();
            baseCols = new Color[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                baseCols[i] = parts[i] != null && parts[i].material != null ? parts[i].material.color : Color.white;
        }

        void Update()
        {
            flare = Mathf.MoveTowards(flare, 0f, Time.deltaTime * 0.7f);
            if (parts == null) return;
            float t = Time.time + seed;
            for (int i = 0; i < parts.Length; i++)
            {
                var r = parts[i];
                if (r == null) continue;
                float wave = 0.5f + 0.5f * Mathf.Sin(t * 1.3f + i * 0.7f);
                float k = 0.85f + 0.25f * wave + flare * 1.6f;
                Color b = baseCols[i];
                r.material.color = new Color(Mathf.Clamp01(b.r * k), Mathf.Clamp01(b.g * k), Mathf.Clamp01(b.b * k), Mathf.Clamp01(b.a * (0.8f + 0.2f * wave + flare * 0.4f)));
            }
        }
    }
}
