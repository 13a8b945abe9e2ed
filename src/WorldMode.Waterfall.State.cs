using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- cachoeiras: sítios do WorldGen, procurados numa tarefa à parte ----
        List<WorldGen.FallSite> fallList;
        Task<List<WorldGen.FallSite>> fallJob;
        float fallScan, fallFadeScan, fallFxScan;
        MaterialPropertyBlock fallMpb;
        static Texture2D fallTex, fallSoft;
        static Mesh fallDisc;

        // propriedades do shader da água que cai (RennemexWaterfall / RennemexWaterFoam)
        static readonly int FallIdFade = Shader.PropertyToID("_Fade");
        static readonly int FallIdGlow = Shader.PropertyToID("_Glow");
        static readonly int FallIdSeed = Shader.PropertyToID("_Seed");
        static readonly int FallIdFlow = Shader.PropertyToID("_Flow");
        static readonly int FallIdLayer = Shader.PropertyToID("_Layer");
        static readonly int FallIdFoamR = Shader.PropertyToID("_FoamR");
        static readonly int FallIdRings = Shader.PropertyToID("_Rings");

        // ---- runas de vento e rastros do voo ----
        static readonly Color RuneWind = new Color(0.62f, 0.93f, 1f);
        static readonly Color RuneWindHi = new Color(0.88f, 1f, 1f);
        const float RuneDespawnDist = 220f;             // some além disto (nasce a 170 m)
        WorldGen runeGen;                               // o terreno para o qual as runas foram avaliadas
        float runeScanT;
        WindRune runeLast;                              // a última runa que lançou o herói
        float runeLaunchTop;                            // topo do último lançamento
        Transform windRoot;
        Material windMat;
    }
}
