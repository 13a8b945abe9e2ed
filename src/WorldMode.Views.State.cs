using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- primeira pessoa: a mão na frente da câmera ----
        static readonly Vector3 FpShoulder = new Vector3(0.55f, -0.75f, 0.35f);   // ombro, no espaço da câmera da mão
        static readonly Vector3 FpGrip = new Vector3(0.42f, -0.38f, 1.05f);       // onde a mão segura o item
        static readonly int FpColorId = Shader.PropertyToID("_Color");
        static readonly int FpBaseColorId = Shader.PropertyToID("_BaseColor");
        Camera fpHandCam;
        Transform fpVm, fpVmArm, fpVmItem;
        MaterialPropertyBlock fpVmMpb;
        float fpVmJab, fpVmAtk, fpVmSwing, fpVmPunch, fpVmBob, fpEyeT;
        Vector3 fpVmLastPos;
        Vector2 fpVmSway;
        bool fpAreaOk, fpAreaHint;

        // ---- vitrine dos companheiros (pets, montarias, espada voadora) ----
        Camera compCam;
        RenderTexture compRT;
        Transform compStage, compHolder;
        int compSel, compTab;
        PetFollower myPet;
        int swordPrevModel, swordPrevGlow, swordPrevAura;
        bool petNameFocused;

        // ---- vitrine do arquiteto (projetos do império) ----
        Camera impCam;
        RenderTexture impRT;
        Transform impStage, impHolder;
        int impTab;
        float impScanT;

        // chão da vitrine: ladrilhos de 4 m em xadrez e um degrau claro na borda
        static bool VitrineFloorCell(float x, float z, float r, out float y0, out float y1, out Color c)
        {
            y0 = -0.5f;
            bool rim = r > 44f;
            y1 = rim ? 0.3f : 0f;
            int t = (Mathf.FloorToInt(x / 4f) + Mathf.FloorToInt(z / 4f)) & 1;
            c = rim ? new Color(0.86f, 0.72f, 0.42f) : t == 0 ? new Color(0.88f, 0.86f, 0.82f) : new Color(0.72f, 0.7f, 0.68f);
            return true;
        }
    }
}
