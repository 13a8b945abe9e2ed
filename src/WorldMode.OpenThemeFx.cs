using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Peça animada das masmorras abertas: gira (graus/s), flutua (bob, em metros),
        /// pulsa de tamanho e faz a luz li acompanhar o pulso. heartbeat = pulso duplo de coração.</summary>
        public class OpenThemeFx : MonoBehaviour
        {
            public float spin, bob, bobSpeed = 1f, pulse, pulseSpeed = 1f;
            public bool heartbeat;
            public Light li;
            public float lightBase, lightAmt;

            Vector3 basePos, baseScale;
            float seed;

            void Start()
            {
                basePos = transform.localPosition;
                baseScale = transform.localScale;
                seed = Random.value * 10f;
            }

            void Update()
            {
                float t = Time.time + seed;
                if (spin != 0f) transform.Rotate(0f, spin * Time.deltaTime, 0f, Space.Self);
                if (bob != 0f) transform.localPosition = basePos + Vector3.up * Mathf.Sin(t * bobSpeed * Mathf.PI * 2f) * bob;
                // o pulso vai de -1 a 1; o coração bate duas vezes e descansa
                float k;
                if (heartbeat)
                {
                    float c = Mathf.Repeat(t * pulseSpeed, 1f);
                    k = Mathf.Exp(-Mathf.Pow((c - 0.1f) * 18f, 2f)) + 0.7f * Mathf.Exp(-Mathf.Pow((c - 0.3f) * 18f, 2f));
                    k = k * 2f - 1f;
                }
                else k = Mathf.Sin(t * pulseSpeed * Mathf.PI * 2f);
                if (pulse != 0f) transform.localScale = baseScale * (1f + pulse * k);
                if (li != null) li.intensity = Mathf.Max(0f, lightBase * (1f + lightAmt * k));
            }
        }
    }
}
