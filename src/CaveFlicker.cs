using UnityEngine;

namespace SelvaNex
{
    // Suaviza as luzes da caverna: levemente instável e escalonada por posição —
    // nunca pisca, só ondeia perto do valor base.
    public class CaveFlicker : MonoBehaviour
    {
        public float baseIntensity = 1f;
        public float amount = 0.12f;
        public float speed = 2.2f;
        private Light li;
        private float seed;

        void Awake()
        {
            li = GetComponent<Light>();
            Vector3 p = transform.position;
            // Seed comes from the map position, so lights at different spots drift out of step;
            // the modulo keeps it under 100 so the noise input stays small.
            seed = Mathf.Abs(p.x * 0.37f + p.z * 0.11f) % 100f;
        }

        void Update()
        {
            if (li == null) return;
            float n = Mathf.PerlinNoise(Time.time * speed + seed, seed); // 0..1
            // Noise 0..1 maps to ±amount around the base: with amount 0.12, n=0 gives 0.88×, n=1
            // gives 1.12×.
            li.intensity = baseIntensity * (1f + amount * (n - 0.5f) * 2f);
        }
    }
}
