using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- Arena PvP ranqueada: fila, convite, partida e treino ----
        static readonly Color ArenaGold = new Color(1f, 0.82f, 0.35f);
        static readonly Color ArenaRed = new Color(1f, 0.38f, 0.32f);
        static readonly Color ArenaBlue = new Color(0.4f, 0.72f, 1f);

        ArenaCore arenaCore;                 // a partida em que estou (null = fora)
        ArenaResultView arenaResult;
        Vector3 arenaOrigin, arenaReturn;
        Transform arenaRoot, arenaRing;
        bool arenaPractice, arenaSolo, arenaLeaving, arenaReturnSky;
        uint arenaSpectate;                  // aliado que a câmera acompanha depois de cair (0 = ninguém)
        int arenaLeftMatch;                  // partida de que saí (não me puxa de volta)
        float arenaAmbT, arenaLastState, arenaEnteredAt;

        // fila: 0 fora, 1 na fila, 2 partida encontrada, 3 em partida
        int arenaQ;
        byte arenaQMode;
        float arenaQAt, arenaQEst, arenaPenaltyEnd;
        int arenaQParty;
        bool arenaStatusGot, arenaHistGot;

        // convite "partida encontrada"
        bool arenaFoundOn, arenaFoundMine;
        int arenaFoundId, arenaFoundTotal, arenaFoundYes;
        byte arenaFoundMode, arenaFoundMap;
        float arenaFoundEnd;

        // ---- Coliseu de Himmelstor ----
        static readonly Color GladRed = new Color(0.9f, 0.3f, 0.26f);
        static readonly Color GladBlue = new Color(0.3f, 0.55f, 0.95f);
        static readonly string[] GladNames = { "Brutus", "Kassia", "Draven", "Lúcia", "Maximo", "Tércia", "Vulcano", "Ísis", "Otávio", "Selene", "Gaio", "Nerea" };
        Vector3 ColoGate => ColoCenter + new Vector3(0f, 0f, -34f);   // portão sul, fora da arena
        bool duelLost;
        int duelDifficulty, betAmount;
        float crowdTimer;
    }
}
