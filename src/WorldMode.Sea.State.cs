using UnityEngine;

namespace SelvaNex
{
    // Estado do mar e do clima local: a vista do fundo do mar, o mergulho, o vento de areia e a onda de calor.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- mar e mergulho ----
        Transform diveRoot;                 // tudo que só existe debaixo d'água
        Light diveLight;                    // luz que acompanha o mergulhador
        GameObject oceanPlane;              // o plano do oceano do cenário (baixa ao mergulhar)
        Vector3 oceanPlaneBase;
        Color32[] oceanPlaneCols;           // cores originais dos vértices do plano
        bool oceanSearched;
        bool seaView;                       // o fundo do mar está visível
        float seaViewT, seaFarT;
        float diveEnterT;
        float diveCd;                       // mergulho da montaria voadora (rasante)
        float airHurtT, diveBubbleT, diveSpawnT, bedStreamT, underScan;
        Vector3 godCenter;                  // centro dos raios de luz submarinos
        bool seaSlowTold;
        bool mistWarned;

        // ---- vento de areia ----
        static readonly Color SandCol = new Color(0.86f, 0.72f, 0.5f);
        Transform sandRoot;
        ParticleSystem sandGrains, sandVeils;
        Material sandGrainMat, sandVeilMat;
        float sandGustT, sandK;

        // ---- onda de calor ----
        bool heatWaveOn, heatWaveShown;
        float heatWaveLeft, heatK;
    }
}
