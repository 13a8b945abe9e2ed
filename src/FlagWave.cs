using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Estandarte ao vento: balança o pivô inteiro em volta da haste (não mexe em cubos soltos,
    /// por isso CharMerge o aceita).
    /// </summary>
    public class FlagWave : MonoBehaviour
    {
        Quaternion baseRot;
        float seed;

        void Start()
        {
            baseRot = transform.localRotation;
            seed = Random.value * 10f;
        }

        void Update()
        {
            float t = Time.time + seed;
            float yaw = Mathf.Sin(t * 1.7f) * 9f + Mathf.Sin(t * 4.3f) * 3f;
            float roll = Mathf.Sin(t * 2.3f) * 2.5f;
            transform.localRotation = baseRot * Quaternion.Euler(0f, yaw, roll);
        }
    }
}
