using System.Collections;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A regra de vitória de uma Festa (o "objetivo"): pontua, ganha casas e itens próprios (ids 9..11
    /// do tabuleiro), entra nos ganchos do turno e desenha o que é seu. Roda no anfitrião; o estado
    /// chega aos convidados pelos eventos tipo 8 (Apply) e pelo instantâneo (Write/Read).
    /// </summary>
    public interface IPartyGoal
    {
        string Title { get; }
        string Rule { get; }
        string ScoreName { get; }
        string SpaceName { get; }
        string SpaceDesc { get; }

        string ItemName(int k);
        string ItemDesc(int k);
        bool ItemNeedsTarget(int k);
        Color ItemColor(int k);

        bool Reserved(Vector3 p, float r);
        void OnBoardBuilt(Transform root);
        void BuildSpaceIcon(Vector3 o);
        void Reset(int seats);

        void OnGameStart();
        void OnTurnStart(int s);
        IEnumerator OnPassSpace(int s, int space);
        IEnumerator OnLandSpace(int s, int space);
        IEnumerator OnRoundEnd(int round);
        IEnumerator UseItem(int k, int s, int target);
        IEnumerator BoardEvent(int s);
        IEnumerator OnGameEnd();
        bool OnInput(int s, int kind, int a, int b);
        void OnMinigameResult(int s, int rank);
        bool IsGameOver();

        int ScoreOf(int s);
        int TieBreak(int s);
        int BotTargetSpace(int s);
        bool BotUseItem(int k, int s, out int target);
        int BotBuy(int s, int a, int b, int c);
        string BuyText(int a, int b, int c);
        string BuyYes(int a, int b, int c);
        string BuyNo(int a, int b, int c);

        void Tick(float dt);
        bool CameraOverride(out Vector3 target, out float dist, out float pitch);
        void DrawSeatRow(Rect r, int s);
        string TopLine();
        string ScoreText(int s);
        void DrawOverlay();

        void Write(BinaryWriter w);
        void Read(BinaryReader r);
        void Apply(PEv e);
    }
}
