using UnityEngine;

namespace SelvaNex
{
    /// <summary>"Pop" de chegada depois de um teleporte: a peça nasce pequena, passa um pouco do
    /// tamanho e volta ao normal em dur segundos; depois o componente se desliga.</summary>
    public class WarpPop : MonoBehaviour
    {
        Vector3 baseScale;
        bool haveBase;
        float t, dur;

        public void Restart(float duration)
        {
            if (!haveBase) { baseScale = transform.localScale; haveBase = true; }
            dur = Mathf.Max(0.05f, duration);
            t = 0f;
            enabled = true;
            transform.localScale = baseScale * 0.2f;
        }

        void Update()
        {
            if (!haveBase) { enabled = false; return; }
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / dur);
            // sai da mola: passa ~10% e assenta
            const float c1 = 1.70158f, c3 = c1 + 1f;
            float e = 1f + c3 * Mathf.Pow(k - 1f, 3f) + c1 * Mathf.Pow(k - 1f, 2f);
            transform.localScale = baseScale * Mathf.LerpUnclamped(0.2f, 1f, e);
            if (k >= 1f) { transform.localScale = baseScale; enabled = false; }
        }
    }
}
