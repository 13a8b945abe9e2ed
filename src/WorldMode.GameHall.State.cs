using UnityEngine;

namespace SelvaNex
{
    // Praça do Salão de Jogos (Himmelstor, em 60,170,-178): pista de dança, campo de bola,
    // camas elásticas e o parkour até o sino.
    public partial class WorldMode : MonoBehaviour
    {
        Transform glRoot;
        bool glNear, glBeamsOn;
        float glLobbyT;
        Vector3 glLastPP;
        Dialog glRankDlg;

        // ---- pista de dança: ladrilhos e painéis de LED no ritmo ----
        static readonly Color[] GlTilePalette =
        {
            new Color(1f, 0.35f, 0.82f), new Color(0.35f, 0.91f, 1f), new Color(1f, 0.89f, 0.35f),
            new Color(0.66f, 0.42f, 1f), new Color(0.35f, 1f, 0.6f), new Color(1f, 0.6f, 0.29f),
        };
        static readonly Color GlDim = new Color(0.12f, 0.1f, 0.18f);   // ladrilho apagado
        static readonly Color GlHot = new Color(1f, 0.96f, 0.86f);     // ladrilho no estouro
        const float GlBeatLen = 0.5084746f;                           // 118 batidas por minuto
        Vector3 glDanceC;                   // centro da pista
        Transform glDisco;                  // globo espelhado
        Npc glDj;
        Material[] glMats;                  // paleta + apagado + estouro
        int[] glTileCur, glLedCur;          // cor atual de cada ladrilho / LED (+1; 0 = nunca pintado)
        int glBeat;
        float glBeatT;
        int glBounceCombo;                  // pulos seguidos na cama elástica

        // ---- campo de bola ----
        Rect glPitch;                       // em x/z do mundo
        Transform glBall;
        Vector3 glBallP, glBallV, glBallHome;
        Vector3 glGoalL, glGoalR;
        int glScoreL, glScoreR;

        // ---- parkour: pisos (x, z relativos ao centro da praça; y sobre o chão; largura, fundo, tipo) ----
        // tipo 0 plataforma, 1 passarela, 2 dado, 3 impulso (+x na fila sul, +z depois), 4 impulso final para a torre
        static readonly float[,] GlCourse =
        {
            { -27f,   -31f,   2f,   3f,   3f,   0 },
            { -22f,   -31f,   3f,   2.5f, 2.5f, 0 },
            { -16.5f, -31.5f, 3.5f, 5f,   0.8f, 1 },
            { -11f,   -31f,   4f,   2.5f, 2.5f, 2 },
            { -6f,    -31f,   5f,   3f,   3f,   3 },
            { 4f,     -31f,   6.5f, 3f,   3f,   0 },
            { 9.5f,   -30.5f, 7.2f, 2.2f, 2.2f, 2 },
            { 15f,    -31f,   7.8f, 3f,   3f,   0 },
            { 20.5f,  -31f,   8.5f, 3f,   3f,   3 },
            { 30.5f,  -29.5f, 9.5f, 3.5f, 3.5f, 0 },
            { 31f,    -23.5f, 10f,  0.8f, 5f,   1 },
            { 31f,    -17f,   10.8f, 3f,  3f,   3 },
            { 31f,    -4f,    12.3f, 2.5f, 2.5f, 2 },
            { 31f,    2f,     13f,  3f,   3f,   0 },
            { 31f,    8f,     13.5f, 0.8f, 5f,  1 },
            { 31f,    14f,    14f,  3f,   3f,   0 },
            { 31f,    20f,    14.2f, 3f,  3f,   0 },
            { 31.5f,  25.5f,  14.5f, 2.5f, 2.5f, 4 },
        };
        bool glPkOn;
        float glPkT0;
        Vector3 glPkStart, glPkBell;
        float glPkShowTime, glPkShowUntil;
        bool glPkShowRecord;
        Transform glBellT;
        float glBellSwing;
    }
}
