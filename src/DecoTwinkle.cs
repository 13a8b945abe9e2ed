/*
 * Animates the vertex colours of a decoration mesh. At most every 0.085 s, and only while visible,
 * each vertex is recomputed from its base colour, mode, phase and shade, and the whole array is
 * written back to the mesh.
 */
using UnityEngine;

namespace SelvaNex
{
// Anima as cores dos vértices da decoração (pisca-pisca, chama, neon, vela) com Time.time +
// fase por face (mode[]/phase[]/shade[]).
public class DecoTwinkle : MonoBehaviour {
    /// <summary>
    /// baseCols, mode, phase, shade and cur are parallel per-vertex arrays that are set from
    /// outside; cur must be at least as long as baseCols.
    /// </summary>
    public Mesh mesh; public Color32[] baseCols, cur; public byte[] mode; public float[] phase, shade;
    MeshRenderer mr; float t;
    static readonly Color[] Xmas = { new Color(1f, .25f, .25f), new Color(.3f, 1f, .4f), new Color(1f, .82f, .25f),
        new Color(.35f, .6f, 1f), new Color(1f, .45f, .9f) };
    /// <summary>
    /// The random start delay staggers the refresh timing of separate instances.
    /// </summary>
    void Start() { mr = GetComponent<MeshRenderer>(); t = Random.value * .08f; }
    void Update() {
        if (mesh == null || baseCols == null) return;
        t -= Time.deltaTime; if (t > 0) return;
        t = .085f;
        if (mr != null && !mr.isVisible) return; // só atualiza colors32 quando visível
        float tm = Time.time;
        for (int k = baseCols.Length, i = 0; i < k; i++) {
            var bc = baseCols[i]; float s = phase[i]; float f;
            switch (mode[i]) {
                case 1:
                    // Mode 1 ignores the base colour and steps through the five Xmas colours about
                    // 1.1 times per second, scaled by shade.
                    int ci = (int)(tm * 1.1f + s * .8f) % Xmas.Length;
                    float g = Mathf.Repeat(tm * 1.1f + s * .8f, 1);
                    float sh1 = shade[i] * (g < .12f ? 1.15f : 1f); // brilho extra no início de cada cor
                    var cpr = Xmas[ci];
                    cur[i] = new Color(Mathf.Clamp01(cpr.r * sh1), Mathf.Clamp01(cpr.g * sh1),
                        Mathf.Clamp01(cpr.b * sh1), 1);
                    continue;
                // Two beating sines plus a fast ripple keep f roughly between 0.5 and 1.06.
                case 2: f = .78f + .22f * Mathf.Sin(tm * 11.3f + s) * Mathf.Sin(tm * 6.7f + s * 1.9f) + .06f * Mathf.Sin(tm * 23f + s); break;
                case 3: f = .72f + .28f * (.5f + .5f * Mathf.Sin(tm * 1.8f + s)); break;
                case 4: // NEON: liga/desliga por face
                    // Neon switches between full and 35% brightness every 1/1.4 ≈ 0.71 s.
                    var on_ = ((int)(tm * 1.4f + s * .2f) & 1) == 0;
                    float va = on_ ? 1f : .35f; cur[i] = new Color32((byte)Mathf.Clamp(bc.r * va, 0, 255),
                        (byte)Mathf.Clamp(bc.g * va, 0, 255), (byte)Mathf.Clamp(bc.b * va, 0, 255), 255); continue;
                case 5: // VELA
                    // Cubing keeps the sine's sign, so Max leaves only brief bright spikes above a
                    // 0.62 floor.
                    var p5 = Mathf.Sin(tm * 3.1f + s * 2.3f); f = .62f + .38f * Mathf.Max(0, p5 * p5 * p5);
                    break;
                default: // pulsação suave por face
                    var p = .5f + .5f * Mathf.Sin(tm * 2.6f + s * 1.7f); f = .45f + .55f * p * p; break;
            }
            // Clamping absorbs f above 1, which the flicker mode can produce. Alpha ends up 255 in
            // every mode.
            cur[i] = new Color32((byte)Mathf.Clamp(bc.r * f, 0, 255), (byte)Mathf.Clamp(bc.g * f, 0, 255),
                (byte)Mathf.Clamp(bc.b * f, 0, 255), 255);
        }
        mesh.colors32 = cur;
    }
}
}
