using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Campo de cristais de gelo que cresce do chao, dura um tempo e depois se esfarela.
    /// </summary>
    public class FrostCrystals : MonoBehaviour
    {
        Transform[] tufts;
        float[] delay;
        Vector3[] scale0;
        float life, t;
        Color ice;
        bool shattered;

        public static void Spawn(Vector3 c, float R, Color ice, float life)
        {
            // Nothing is spawned in batch mode or when Fx.ExtraOk turns it down.
            if (Application.isBatchMode || !Fx.ExtraOk(c, 1, R)) return;
            FrostCrystals f = new GameObject("CampoCongelante").AddComponent<FrostCrystals>();
            f.transform.position = c;
            f.life = life;
            f.ice = ice;
            f.Build(c, R);
        }

        void Build(Vector3 c, float R)
        {
            List<Transform> ts = new List<Transform>();
            List<float> dl = new List<float>();
            Color iceHi = Color.Lerp(ice, new Color(0.35f, 0.6f, 0.95f), 0.35f);
            Color iceLo = Color.Lerp(ice, Color.white, 0.55f);
            // Alguns tufos espalhados dentro do campo e depois um anel externo alinhado
            // com a borda.
            int outer = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.RoundToInt(R * 3.2f), 10, 18);
            int core = 7;
            int total = core + outer;
            for (int i = 0; i < total; i++)
            {
                bool outerRing = i >= core;
                float ang = (outerRing
                    ? (float)(i - core) / outer * Mathf.PI * 2f + Random.Range(-0.12f, 0.12f)
                    : UnityEngine.Random.value * Mathf.PI * 2f);
                float rad = outerRing
                    ? R * Random.Range(0.92f, 1.02f)
                    : R * Mathf.Sqrt(UnityEngine.Random.value) * 0.8f;
                Vector3 p = new Vector3(c.x + Mathf.Cos(ang) * rad, 0f, c.z + Mathf.Sin(ang) * rad);
                p.y = GameBounds.GroundAt != null ? GameBounds.GroundAt(p.x, p.z) : c.y;
                // Ground samples more than 2.5 from the centre height fall back to c.y, so no tuft
                // floats or sinks on a steep drop.
                if (UnityEngine.Mathf.Abs(p.y - c.y) > 2.5f) p.y = c.y;

                GameObject cr = new GameObject("Tufo");
                Transform tuft = cr.transform;
                tuft.SetParent(transform, false);
                tuft.position = p;
                tuft.rotation = Quaternion.Euler(0f, Random.value * 360f, 0f);
                float S = outerRing ? Random.Range(0.6f, 1.1f) : Random.Range(0.35f, 0.75f);
                // 3 a 5 cacos por tufto, de tamanhos diferentes, pra nao dar a impressao
                // de que e so uma coisa multiplicada.
                int shards = UnityEngine.Random.Range(3, 6);
                for (int k = 0; k < shards; k++)
                {
                    GameObject sh = new GameObject("Lasca");
                    Transform piv = sh.transform;
                    piv.SetParent(tuft, false);
                    // o primeiro de cada tufto fica praticamente de pe, os outros inclinados
                    // pra fora em angulos variados, como lascas ao redor do mesmo pedaco.
                    float lean = k == 0 ? Random.Range(-6f, 6f) : Random.Range(18f, 42f);
                    piv.localRotation = Quaternion.Euler(lean,
                        k * (360f / shards) + Random.Range(-20f, 20f), 0f);
                    // o de pe tem a altura cheia; os outros saem MENORES.
                    float h = S * (k == 0 ? 1f : Random.Range(0.45f, 0.8f));
                    float rr = h * 0.22f;
                    // Tronco fino de baixo (prisma de 4 lados, rotacionado 45 pra ficar com
                    // aresta pra frente, nao face).
                    GameObject trunk = VoxelFactory.Cube(piv, new Vector3(0f, h * 0.38f, 0f),
                        new Vector3(rr, h * 0.76f, rr), (k % 2 == 0) ? ice : iceHi, true, false, false, "v");
                    trunk.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                    // Ponta mais fina em cima (cor mais clara).
                    GameObject mid = VoxelFactory.Cube(piv, new Vector3(0f, h * 0.86f, 0f),
                        new Vector3(rr * 0.55f, h * 0.26f, rr * 0.55f), iceLo, true, false, false, "v");
                    mid.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                }
                ts.Add(tuft);
                // Os de fora aparecem em sequencia ao redor do anel; os de dentro, em
                // tempos aleatorios.
                dl.Add(outerRing ? 0.05f + (i - core) * 0.012f : Random.Range(0f, 0.25f));
            }
            tufts = ts.ToArray();
            delay = dl.ToArray();
            // The built scale is saved before zeroing, because both growth and shatter scale
            // relative to it.
            scale0 = new Vector3[tufts.Length];
            for (int i = 0; i < tufts.Length; i++)
            {
                scale0[i] = tufts[i].localScale;
                tufts[i].localScale = Vector3.zero;
            }
            // Sem sombras.
            foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>())
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        void Update()
        {
            t += Time.deltaTime;
            // The shatter runs only once; the flag also keeps the growth code from running again.
            if (!shattered && t >= life)
            {
                shattered = true;
                // Ao fim da vida cada tufo solta um estouro de lascas.
                using (NetSync.Scope _ = NetSync.Local())
                    foreach (Transform tf in tufts)
                        if (tf != null) Fx.Burst(tf.position + Vector3.up * 0.4f,
                            Color.Lerp(ice, Color.white, 0.4f), 5, 4.5f, 0.07f, 0.45f, 10f, 0.6f);
            }
            if (shattered)
            {
                // encolhe do topo pro chao e some
                float k = 1f - Mathf.Clamp01((t - life) / 0.18f);
                for (int i = 0; i < tufts.Length; i++)
                    if (tufts[i] != null) tufts[i].localScale = scale0[i] * k;
                if (k <= 0f) Destroy(gameObject);
                // Returns here so the growth loop cannot overwrite the shrinking scale.
                return;
            }
            for (int i = 0; i < tufts.Length; i++)
            {
                if (tufts[i] == null) continue;
                float k = MagicFx.EaseOut((t - delay[i]) / 0.28f);
                // Overshoots about 12 % mid-growth for a springy pop, then settles at exactly 1.
                float over = k < 1f ? k * (1f + 0.12f * Mathf.Sin(k * Mathf.PI)) : 1f;
                // Before its delay k is negative, so the scale is held at 0.
                tufts[i].localScale = scale0[i] * Mathf.Max(0f, over);
            }
        }
    }
}
