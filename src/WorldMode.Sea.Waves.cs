using UnityEngine;

namespace SelvaNex
{
    // Ondas em volta do herói (malha que segue a câmera), mar aberto ao fundo, vida marinha e
    // os ritmos do ciclo da noite; o terreno distante; o empurrão de oclusão do shader.
    public partial class WorldMode : MonoBehaviour
    {
        static readonly int WaveOnId = Shader.PropertyToID("_WaveOn");
        static readonly int WaveCId = Shader.PropertyToID("_WaveC");
        static readonly int OccCamId = Shader.PropertyToID("_OccCam");
        static readonly int OccPlayerId = Shader.PropertyToID("_OccPlayer");

        const float FarReachOuter = 8000f;      // névoa e plano de corte das montanhas além da borda

        // ---- malha de ondas ----
        GameObject waveObj;
        Mesh waveMesh;
        Material waveMat;
        Vector3[] waveVerts;
        Color32[] waveCols;
        byte[] waveWet;                         // 0 = seco; maior = mais fundo na célula
        byte[] waveShore;                       // distância (em células) até a margem, até 6
        bool[] waveBeach;                       // célula seca colada na água (espuma na areia)
        float[] waveDepth, waveSwell, rippleH;
        bool waveHomeWas;

        // ---- mar aberto, vida marinha, terreno distante ----
        GameObject farSea, farGo;
        Material farMat;
        Transform seaRoot;

        // ---- ritmos ----
        float lightSweep, nightCheck, seaCheck, waterTopT;

        // Céu da Ilha do Lar: o céu escolhido pelo dono (BuildPlot.sky 0..5) vira a hora forçada
        // do céu (Background.HomeSkyTod): 0 dia, 1 nublado (dia), 2 noite, 3 noite de neve,
        // 4 amanhecer, 5 entardecer.
        void ApplyHomeAtmos(Background bg)
        {
            int s = homeView != null && homeView.plot != null ? homeView.plot.sky : 0;
            switch (s)
            {
                case 2: bg.homeSky = 2; break;
                case 3: bg.homeSky = 3; break;
                case 4: bg.homeSky = 4; break;
                case 5: bg.homeSky = 1; break;
                default: bg.homeSky = 0; break;
            }
        }
    }
}
