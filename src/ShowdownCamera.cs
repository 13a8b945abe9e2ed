using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Estado capturado da cena de confronto com o chefe (WorldMode.ShowdownRoutine): o centro,
    /// a direção do chefe para o jogador e as quatro tomadas (posição / alvo da câmera em k 0..1).
    /// </summary>
    public class ShowdownCamera
    {
        public Vector3 c;       // centro do chefe no chão
        public Vector3 toP;     // do chefe para o jogador, no plano
        public Vector3 side;    // lateral (up × toP)
        public Vector3 head;    // cabeça do chefe (antes da 3ª tomada)
        public float H;         // altura do chefe
        public float maxY;      // teto da câmera
        public float dist;      // distância de enquadramento
        public float Y0;        // chão

        static float E(float k) => Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(k));
        Vector3 Cl(Vector3 p) => new Vector3(p.x, Mathf.Clamp(p.y, Y0 + 0.8f, Mathf.Max(Y0 + 0.8f, maxY)), p.z);

        // 1: plano aberto do lado do jogador, descendo e se aproximando
        public Vector3 OpenShotPos(float k) => Cl(c + toP * (dist * Mathf.Lerp(1.4f, 1.15f, E(k))) + side * (dist * 0.2f) + Vector3.up * (H * 0.7f + 3f - 2f * E(k)));
        public Vector3 OpenShotLook(float k) => c + Vector3.up * (H * 0.55f);
        // 2: volta baixa em torno do chefe
        public Vector3 OrbitShotPos(float k) => Cl(c + Quaternion.Euler(0f, Mathf.Lerp(-40f, 40f, E(k)), 0f) * toP * (dist * 0.8f) + Vector3.up * 1.2f);
        public Vector3 OrbitShotLook(float k) => c + Vector3.up * (H * 0.7f);
        // 3: close na cabeça, empurrando um pouco
        public Vector3 HeadShotPos(float k) => Cl(head + toP * ((H * 0.45f + 3f) * (1f - 0.15f * E(k))) + side * (H * 0.15f) - Vector3.up * (H * 0.05f));
        public Vector3 HeadShotLook(float k) => head;
        // 4: recua alto por trás do jogador, mostrando a arena
        public Vector3 PullBackShotPos(float k) => Cl(c + toP * (dist * Mathf.Lerp(0.9f, 1.6f, E(k))) + Vector3.up * Mathf.Lerp(H * 0.5f, H * 0.9f + 6f, E(k)));
        public Vector3 PullBackShotLook(float k) => c + Vector3.up * (H * 0.5f);
    }
}
