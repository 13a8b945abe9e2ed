using UnityEngine;

namespace SelvaNex
{
    /// <summary>Filões luminosos: cada filão ganha uma luz pulsante na cor do seu raro —
    /// mais forte e de alcance maior quanto mais raro — e os de raro 4 ou mais soltam
    /// faíscas no topo. Não roda em modo batch.</summary>
    public class VeinGlow : MonoBehaviour
    {
        Light lt;
        Color col;
        int rank;
        float baseI, seed, sparkT;
        Vector3 top;

        public static void Attach(GameObject go, Vector3 pos, Color c, int rank)
        {
            // Batch mode has no rendering, so no light or component is added there.
            if (go == null || Application.isBatchMode) return;
            var g = go.AddComponent<VeinGlow>();
            g.col = c;
            g.rank = rank;
            g.seed = Random.value * 10f;
            g.top = pos + Vector3.up * (1.6f + rank * 0.1f);
            // Luz própria, filha do filão, um pouco acima dele.
            var lg = new GameObject("VeinLight");
            lg.transform.SetParent(go.transform, false);
            lg.transform.position = pos + Vector3.up * 1.3f;
            g.lt = lg.AddComponent<Light>();
            g.lt.type = LightType.Point;
            g.lt.color = Color.Lerp(c, Color.white, 0.15f);
            // A higher rank gives a longer range and a brighter light; rank 4 gives a range of 7.9
            // and a base intensity of 2.1.
            g.lt.range = 3.5f + rank * 1.1f;
            g.baseI = 0.7f + rank * 0.35f;
            g.lt.intensity = g.baseI;
            g.lt.shadows = LightShadows.None;
            g.lt.renderMode = LightRenderMode.Auto;
        }

        void Update()
        {
            Vector3 camPos;
            // The light is only switched on or off when the value actually changes.
            if (lt == null || !PerfLod.CamPos(out camPos)) return;
            // A luz só acende perto da câmera: até o alcance das luzes reais, no máximo 70 m.
            float d2 = (camPos - transform.position).sqrMagnitude;
            float range = Mathf.Min(70f, DistanceCull.RealLight);
            bool near = d2 < range * range;
            if (lt.enabled != near) lt.enabled = near;
            if (!near) return;
            float t = Time.time + seed;
            // Two sine waves make the flicker irregular, between about 0.64 and 1.0 of the base
            // intensity.
            float k = 0.82f + 0.12f * Mathf.Sin(t * 1.6f) + 0.06f * Mathf.Sin(t * 4.3f);
            // Em cena escura a luz fica mais forte.
            float ambK = RenderSettings.ambientIntensity < 0.6f ? 1.3f : 1f;
            lt.intensity = baseI * k * ambK;
            // Sparks only appear for rank 4 and above, and only within 35 m of the camera.
            if (rank < 4 || d2 >= 35f * 35f) return;
            sparkT -= Time.deltaTime;
            if (sparkT <= 0f)
            {
                // A higher rank makes sparks come more often; at rank 6 the interval is divided by
                // 2.2.
                sparkT = Random.Range(0.25f, 0.6f) / (1f + (rank - 4) * 0.6f);
                Vector3 p = top + new Vector3(Random.Range(-0.7f, 0.7f), Random.Range(-0.8f, 0.2f), Random.Range(-0.7f, 0.7f));
                // The spark is a local effect only and is not sent over the network.
                using (NetSync.Scope _ls = NetSync.Local())
                    Fx.Mote(p, Vector3.up * Random.Range(0.6f, 1.4f), Color.white, col, Random.Range(0.06f, 0.11f), Random.Range(0.9f, 1.6f), -0.2f);
            }
        }
    }
}
