using UnityEngine;

namespace SelvaNex
{
    /// <summary>Pulso de vida de um território dominado: uma luz na cor da guilda que bate como
    /// um coração no topo do núcleo e, perto da câmera, solta faíscas subindo a cada batida.</summary>
    public class TerrVitalFx : MonoBehaviour
    {
        Light lt;
        Color col;
        Vector3 at;
        float t, nextBeat;

        public void Setup(Vector3 worldPos, Color accent)
        {
            at = worldPos;
            col = accent;
            t = Random.value * 2f;
            if (Application.isBatchMode) return;
            var lg = new GameObject("PulsoDoTerritorio");
            lg.transform.SetParent(transform, false);
            lg.transform.position = worldPos;
            lt = lg.AddComponent<Light>();
            lt.type = LightType.Point;
            lt.color = Color.Lerp(accent, Color.white, 0.2f);
            lt.range = 14f;
            lt.intensity = 1f;
            lt.shadows = LightShadows.None;
        }

        void Update()
        {
            t += Time.deltaTime;
            // batida dupla a cada 1,6 s
            float c = Mathf.Repeat(t, 1.6f);
            float beat = Mathf.Exp(-Mathf.Pow((c - 0.1f) * 14f, 2f)) + 0.6f * Mathf.Exp(-Mathf.Pow((c - 0.35f) * 14f, 2f));
            if (lt != null) lt.intensity = 0.8f + beat * 1.6f;
            if (t < nextBeat) return;
            nextBeat = t + 1.6f;
            if (!PerfLod.CamPos(out Vector3 cam) || (cam - at).sqrMagnitude > 60f * 60f) return;
            using (NetSync.Local())
                for (int i = 0; i < 3; i++)
                    Fx.Mote(at + Random.insideUnitSphere * 0.8f, Vector3.up * Random.Range(1.2f, 2.4f), col, new Color(col.r, col.g, col.b, 0f), 0.12f, 1.2f, 0f);
        }
    }
}
