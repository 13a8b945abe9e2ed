using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex
{
    // Terreno distante: a malha grossa do reino em volta do herói e o anel de montanhas
    // (BuildFar/BuildFarOuter, numa tarefa de fundo). O shader corta o miolo, onde o terreno de
    // verdade já está carregado (a máscara farMask).
    public partial class WorldMode : MonoBehaviour
    {
        Material ftMat, ftMatOuter;
        Mesh farMesh;
        GameObject farOuterGo;
        // resultado da tarefa (lido na thread principal quando farReady)
        volatile bool farReady, farOuterReady;
        Vector3[] farV;
        Color32[] farC;
        int[] farT;
        int farTCount;
        Task farJob, farOuterJob;
        Vector3[] foV;
        Color32[] foC;
        int[] foT;
        // máscara dos pedaços perto já prontos (64 x 64 células de ExploreCell)
        Texture2D farMask;
        byte[] farMaskBuf;
        float farMaskT;
        Vector4 farMaskRect;

        // por PerfTier: células por lado da malha de 6144 u (32, 48 e 64 u) e prédios distantes
        static readonly int[] FarCellsBy = { 192, 128, 96 };
        static readonly int[] FarBuildingsBy = { 400, 160, 0 };
        const float FarReach = 3000f;       // onde a névoa do terreno distante fecha

        static readonly int IdHazeColor = Shader.PropertyToID("_HazeColor");
        static readonly int IdHazeMax = Shader.PropertyToID("_HazeMax");
        static readonly int IdHazeStart = Shader.PropertyToID("_HazeStart");
        static readonly int IdHazeEnd = Shader.PropertyToID("_HazeEnd");
        static readonly int IdBright = Shader.PropertyToID("_Bright");
        static readonly int IdCutCenter = Shader.PropertyToID("_CutCenter");
        static readonly int IdCutR = Shader.PropertyToID("_CutR");
        static readonly int IdFogS = Shader.PropertyToID("_FogStart");
        static readonly int IdFogE = Shader.PropertyToID("_FogEnd");
        static readonly int IdDetail = Shader.PropertyToID("_Detail");
        static readonly int IdLoadMask = Shader.PropertyToID("_LoadMask");
        static readonly int IdMaskRect = Shader.PropertyToID("_MaskRect");
        static readonly int IdMaskOn = Shader.PropertyToID("_MaskOn");
        static readonly int IdSunDir = Shader.PropertyToID("_SunDir");
    }
}
