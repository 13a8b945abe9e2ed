using UnityEngine;

namespace SelvaNex
{
    // Respiração do orb: a escala oscila suave (latido lento), desfasado entre
    // orbes para não baterem juntos. Puramente decorativo.
    public class OrbPulse : MonoBehaviour
    {
        private Vector3 baseScale;
        private float ph;

        private void Start()
        {
            baseScale = transform.localScale;
            // Random phase in 0..6 radians, nearly a full cycle, so orbs spawned together pulse
            // out of step.
            ph = Random.value * 6f;
        }

        private void Update()
        {
            // Scale swings between 88% and 112% of the starting scale, about 0.67 pulses per
            // second.
            transform.localScale = baseScale *
                (1f + 0.12f * Mathf.Sin(Time.time * 4.2f + ph));
        }
    }
}
