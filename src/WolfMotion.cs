using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Galope do lobo: correndo, o corpo todo balança para a frente e para trás e sobe a cada
    /// passada; parado, só respira. Mexe só na raiz do modelo (o Fighter anima os membros).
    /// </summary>
    public class WolfMotion : MonoBehaviour
    {
        Fighter f;
        Transform root;
        Vector3 basePos, lastPos;
        Quaternion baseRot;
        float phase, run, k;

        public static WolfMotion Attach(Fighter f)
        {
            if (f == null || f.model == null || f.model.root == null) return null;
            var w = f.gameObject.AddComponent<WolfMotion>();
            w.f = f;
            w.root = f.model.root;
            w.basePos = w.root.localPosition;
            w.baseRot = w.root.localRotation;
            w.lastPos = f.transform.position;
            // monstros maiores balançam mais devagar e com mais amplitude
            w.k = f.monsterDef != null ? Mathf.Clamp(f.monsterDef.scale, 0.5f, 3f) : 1f;
            w.phase = Random.value * 6f;
            return w;
        }

        void LateUpdate()
        {
            if (root == null || f == null) return;
            float dt = Time.deltaTime;
            Vector3 p = f.transform.position;
            Vector3 d = p - lastPos; d.y = 0f;
            lastPos = p;
            float speed = dt > 0f ? d.magnitude / dt : 0f;
            // 0 parado .. 1 correndo, suavizado para não dar tranco ao parar
            run = Mathf.MoveTowards(run, Mathf.Clamp01(speed / (4f * k)), dt * 3f);
            phase += dt * Mathf.Lerp(1.2f, 9f / Mathf.Sqrt(k), run);
            float lope = Mathf.Sin(phase);
            float breathe = Mathf.Sin(phase * 0.5f) * 0.01f * k * (1f - run);
            root.localPosition = basePos + Vector3.up * (Mathf.Abs(lope) * 0.06f * k * run + breathe);
            root.localRotation = baseRot * Quaternion.Euler(lope * 7f * run, 0f, 0f);
        }
    }
}
