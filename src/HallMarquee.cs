using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Letreiro de lâmpadas do Salão: uma em cada três apaga e o buraco corre pela fileira
    /// (efeito de perseguição de marquise).
    /// </summary>
    public class HallMarquee : MonoBehaviour
    {
        public GameObject[] bulbs;
        const float Step = 0.18f;
        float t;
        int phase = -1;

        void Update()
        {
            if (bulbs == null || bulbs.Length == 0) return;
            t += Time.deltaTime;
            int p = Mathf.FloorToInt(t / Step) % 3;
            if (p == phase) return;
            phase = p;
            for (int i = 0; i < bulbs.Length; i++)
                if (bulbs[i] != null) bulbs[i].SetActive((i + p) % 3 != 0);
        }
    }
}
