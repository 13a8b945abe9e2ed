using UnityEngine;

namespace SelvaNex
{
    /// <summary>Chama de tocha/fogueira: a luz do objeto bruxuleia em volta de baseI.</summary>
    public class OpenFlicker : MonoBehaviour
    {
        public float baseI = 1f;
        Light lt;
        float seed;

        void Start()
        {
            lt = GetComponent<Light>();
            seed = Random.value * 100f;
        }

        void Update()
        {
            if (lt == null) return;
            float t = Time.time * 7f + seed;
            // duas ondas e um ruído lento dão a chama viva, entre ~75% e 110% de baseI
            float k = 0.9f + 0.1f * Mathf.Sin(t) + 0.06f * Mathf.Sin(t * 2.7f + 1.3f) + 0.08f * (Mathf.PerlinNoise(seed, Time.time * 3f) - 0.5f);
            lt.intensity = baseI * k;
        }
    }
}
