using UnityEngine;

namespace SelvaNex
{
    /// <summary>Asa de anjo das peças de élite: a asa balança devagar e as penas de cima batem um pouco atrasadas.</summary>
    public class AngelWingSway : MonoBehaviour
    {
        public float side = 1f;           // -1 asa esquerda, +1 direita (espelha os ângulos)
        public Transform[] feathers;      // penas que batem com o aleteio

        Quaternion baseRot;
        Quaternion[] featherBase;
        float phase;

        void Start()
        {
            baseRot = transform.localRotation;
            featherBase = new Quaternion[feathers != null ? feathers.Length : 0];
            for (int i = 0; i < featherBase.Length; i++)
                featherBase[i] = feathers[i] != null ? feathers[i].localRotation : Quaternion.identity;
            phase = Random.value * 6f;
        }

        void Update()
        {
            float t = Time.time * 1.6f + phase;
            transform.localRotation = baseRot * Quaternion.Euler(0f, side * Mathf.Sin(t) * 7f, side * Mathf.Sin(t + 0.6f) * 4f);
            for (int i = 0; i < featherBase.Length; i++)
            {
                if (feathers[i] == null) continue;
                // cada pena vem um pouco depois da anterior: a batida corre da base para a ponta
                feathers[i].localRotation = featherBase[i] * Quaternion.Euler(0f, 0f, side * Mathf.Sin(t * 1.5f - i * 0.35f) * 3f);
            }
        }
    }
}
