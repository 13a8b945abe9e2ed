using UnityEngine;

namespace SelvaNex
{
    /// <summary>Gira uma peça do território em volta do eixo vertical (graus por segundo) e a faz
    /// flutuar (bob = altura do sobe e desce, em metros).</summary>
    public class TerrSpin : MonoBehaviour
    {
        Transform target;
        float speed, bob, phase;
        Vector3 basePos;

        public void Setup(Transform target, float degPerSec, float bob)
        {
            this.target = target;
            speed = degPerSec;
            this.bob = bob;
            phase = Random.value * 10f;
            if (target != null) basePos = target.localPosition;
        }

        void Update()
        {
            if (target == null) return;
            float dt = Time.deltaTime;
            target.Rotate(0f, speed * dt, 0f, Space.World);
            if (bob > 0f)
            {
                phase += dt * 1.3f;
                target.localPosition = basePos + Vector3.up * (Mathf.Sin(phase) * bob);
            }
        }
    }
}
