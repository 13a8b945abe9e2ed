using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Estado do palco de karaokê do Reino dos Céus (Dedos Nervosos): a música, a pista de notas,
    // o placar e as luzes do palco.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- cores e teclas ----
        static readonly Color[] LaneColors =                              // Q W O P
        {
            VoxelFactory.Hex("ff4ad8"), VoxelFactory.Hex("4ae8ff"), VoxelFactory.Hex("ffd84a"), VoxelFactory.Hex("7aff6a"),
        };
        static readonly string[] LaneKeys = { "Q", "W", "O", "P" };
        static readonly Color[] KPal =                                    // painel de LED e refletores
        {
            VoxelFactory.Hex("ff4ad8"), VoxelFactory.Hex("4ae8ff"), VoxelFactory.Hex("ffd84a"),
            VoxelFactory.Hex("7aff6a"), VoxelFactory.Hex("b46bff"), VoxelFactory.Hex("ff7a3a"),
        };
        static readonly Color[] KaraMedals =                              // ouro, prata, bronze
        {
            new Color(1f, 0.83f, 0.3f), new Color(0.85f, 0.87f, 0.92f), new Color(0.82f, 0.55f, 0.3f),
        };
        static readonly Color[] DiffColors =                              // Fácil, Normal, Difícil
        {
            new Color(0.5f, 1f, 0.6f), new Color(0.45f, 0.8f, 1f), new Color(1f, 0.45f, 0.35f),
        };
        // braços do baterista em repouso (baquetas erguidas)
        static readonly Vector3 DrIdleR = new Vector3(-45f, -32f, 0f);
        static readonly Vector3 DrIdleL = new Vector3(-45f, 32f, 0f);
        // quadro do ranking, ao lado do salão (relativo ao centro do karaokê)
        static readonly Vector3 KBoardOffset = new Vector3(-8.6f, 2.6f, -8f);

        // ---- palco ----
        AudioSource karaAudio;
        Renderer[,] kLed;
        Light[] kSpots;
        List<Light> kStageLights;
        MaterialPropertyBlock kMpb;
        GameObject kStandMicHead;
        Transform[] kDrum;
        Vector3[] kDrumScale;
        Transform kBoard;
        Transform karaGuitarProp;
        float kBoardMoteT;

        // ---- a música em curso ----
        bool karaPlaying, karaResults;
        int karaSong;
        List<KNote> karaChart;
        int[] karaJudge;                 // -1 pendente, 0 errou, 1..3 bom/ótimo/perfeito
        int karaScore, karaCombo, karaMaxCombo, karaHits, karaMisses;
        int karaPartnerScore;
        int karaJudgeLast;
        float karaJudgeT = -9f;
        int kMilestone;
        float kMilestoneT = -9f;
        float kShakeT = -9f;
        float karaStartT;
        double karaDspStart;
        float karaClock, karaClockStamp;
        float kLiveEndT, kLiveNetT, karaScoreNetT, karaMissNetT;
        float kAuraAcc, kAuraRingT;
        Vector2 karaScroll;
        bool showKaraRank, karaTopLocal;

        // ---- ritmo (graves da música) ----
        float kBass, kBassAvg, kEnergy, kBeatPulse;
        int kBeats;

        // ---- microfone e bateria ----
        int kMicMove;
        float kMicNoteT, kMicDanceT;

        // ---- pista na tela (recalculada a cada quadro) ----
        float kCx, kNearW, kHitY, kLen;

        // câmera de antes de subir ao palco (ou à forja)
        float camPitch0, camHeight0, camYaw0;
    }
}
