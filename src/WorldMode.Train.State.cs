using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- Locomotiva Celestial: a via ----
        Vector3[] trP;                  // pontos da via, um a cada TrStep
        int[] trPiece;                  // trecho de cada ponto
        int[] trPieceA, trPieceB;       // primeiro e último ponto de cada trecho
        bool[] trSkyAt;                 // ponto no trecho aéreo (entre os anéis)
        float trLen;
        Transform trainRoot;
        TrainSet[] trains;
        double trainClockBase;          // relógio do servidor amortecido (todos veem o trem no mesmo lugar)
        bool trainClockSet;
        float trainWarpT;               // clarão da passagem pelo portal (1,6 s)

        // ---- bancos dos vagões (local ao vagão) ----
        static readonly Vector3[] TrSeats =
        {
            new Vector3(-1f, 0.9f, -2.7f), new Vector3(1f, 0.9f, -2.7f),
            new Vector3(-1f, 0.9f, -0.9f), new Vector3(1f, 0.9f, -0.9f),
            new Vector3(-1f, 0.9f, 0.9f), new Vector3(1f, 0.9f, 0.9f),
            new Vector3(-1f, 0.9f, 2.7f), new Vector3(1f, 0.9f, 2.7f),
        };
        int rideTrain, rideCar, rideSeat, trainSitFrame;
        Interactable trainSeatInter;
        bool trainSeatAvail;
        int trainSeatCar, trainSeatIdx;

        // ---- visual ----
        Mesh[] trNightMesh;             // janelas acesas de cada tipo de vagão
        Color[][] trNightBase;
        static Material trNightMat, trRibMat;
        Texture2D upArrowTex;

        // ---- estação: subir à plataforma ----
        float travel;                   // duração da subida à plataforma (s)
        static Vector3 LocalSpawn;      // último ponto de chegada por estação
        Vector3 pendingSpawn;

        void PlacePlayer()
        {
            if (player == null) return;
            Color c = VoxelFactory.Hex("63e6ff");
            WarpOut(player.transform.position, c);
            player.Teleport(pendingSpawn);
            WarpIn(pendingSpawn, c);
            CameraRig.I?.SnapTo(pendingSpawn + Vector3.up, CameraRig.I.followDist);
            Sfx.Play(Snd.Blink, 0.6f, 1.2f, 0.06f);
        }

        // senta no banco livre do vagão em que está; sem banco livre, fica de pé no ponto
        void StartPassenger(int k, Vector3 at)
        {
            if (player == null || k < 0) return;
            if (trainSeatAvail) { TrainSit(k, trainSeatCar, trainSeatIdx); return; }
            player.Teleport(at);
        }

        // ---- montagem da estação: o referencial da estação em construção ----
        StationBuilder stFrame;

        // ponto a lat da via (lado de fora), altura y e avanço along
        Vector3 S(float lat, float y, float along) => stFrame.At(lat, y, along);

        // caixa da estação (meias medidas hl ao longo da via e hw de lado)
        void BN(WorldGen.MB m, WorldGen.MB col, float lat, float y0, float y1, float along, float hl, float hw, Color c, bool glow, bool solid, bool bottom)
        {
            stFrame.m = m; stFrame.col = col;
            stFrame.Box(lat, y0, y1, along, hl, hw, c, glow, solid, bottom);
        }
    }
}
