using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Estado da Corrupção: os pontos corrompidos do mundo (eventos de hordas) e a
    // Corrupção Dimensional (instância em grupo com packs, barra, arena e chefe).
    public partial class WorldMode : MonoBehaviour
    {
        // ---- paleta ----
        static readonly Color CpPurple = new Color(0.7f, 0.35f, 1f);
        static readonly Color PurifyGold = new Color(1f, 0.85f, 0.4f);
        static readonly Color CorruptDeep = new Color(0.28f, 0.1f, 0.42f);
        static readonly Color CorruptFire = new Color(1f, 0.45f, 0.25f);
        static readonly Color MechOut = new Color(1f, 0.3f, 0.45f);     // sair do círculo
        static readonly Color MechIn = new Color(0.45f, 0.85f, 1f);     // ir para perto do chefe
        static readonly Color MechCross = new Color(1f, 0.75f, 0.25f);  // as ruas da cruz
        static readonly Color MechSafe = new Color(0.55f, 1f, 0.6f);    // o anel seguro

        // ---- pontos de corrupção (eventos de hordas) ----
        List<CorruptPoint> cpoints;
        CorruptPoint cpEvent;               // evento em curso (um por vez)
        int cpWave;                         // onda atual (0..3; 4 = coração exposto)
        int cpWaveTotal;                    // monstros da onda (para a barra)
        bool cpWaveStarted;
        bool cpSpawning;
        float cpWaveDelay;
        Transform cpFxRoot;
        Interactable cpPurifyI;
        string cpId;                        // ponto da missão principal (purificação guiada)
        MainQuestPhase mainQuest;

        /// <summary>Alguma instância em curso: Corrupção e masmorras se travam.</summary>
        bool dungeonActive => inDungeon;

        /// <summary>O que descreve a instância em curso (para as mensagens de bloqueio).</summary>
        InstMeta dungeonMeta => new InstMeta
        {
            Title = inRaid ? "a raide" : inCorruption ? "a Corrupção"
                  : inOpen ? WorldGen.OpenName(dungeonZone) : DungeonName(dungeonZone)
        };

        sealed class InstMeta { public string Title; }

        /// <summary>Purificação da missão principal: o mesmo rito do ponto, no ponto do evento.</summary>
        IEnumerator MainPurifyInstance()
        {
            var c = cpEvent;
            if (c == null) yield break;
            yield return CpPurify(c);
        }

        // ---- Corrupção Dimensional: instância ----
        const float CorruptY = -1000f;          // altura do chão da camada da Corrupção
        const float CorruptRunTime = 480f;      // 8 minutos por run
        // Faixas da Ruptura (1..50): cada faixa tem a sua cor no mapa das Rupturas
        static readonly int[] BandStart = { 1, 6, 11, 21, 31, 41 };
        static readonly int[] BandEnd = { 5, 10, 20, 30, 40, 50 };

        int corruptSeed;
        Vector3 corruptOrigin;
        Vector3 corruptReturn;
        bool corruptFromSky;
        Vector3 corruptRunStart;
        Vector3 corruptArenaStart;
        Vector3 corruptArenaCenter;
        GameObject corruptArenaFx;
        float corruptTimeLeft;
        float corruptElapsed;
        float corruptProgress;
        float corruptShown;                 // barra desenhada (segue corruptProgress)
        float corruptGainPulse;
        float corruptClearTime;
        float corruptEndAt;
        float corruptLastState;
        float corruptBossSpawnAt;
        bool corruptBossSpawned;
        bool corruptChestOpen;
        bool corruptUnlockedNext;
        bool corruptNewRecord;
        bool corruptUnstable;
        bool corruptSurge1, corruptSurge2;
        float corruptShiftReadyAt;
        bool showCorruptResult;
        int corruptActive;                  // monstros vivos dos packs
        int corruptLastRoom;
        int corruptPanelTab;
        int corruptPendingVia;
        uint corruptPendingOwner;
        float corruptGrowTimer, corruptRoomTimer, corruptPackTimer, corruptStateTimer;
        Texture2D corruptMap;
        bool[] cFloor;                      // piso de cada célula do mapa aberto (grade CGrid)
        bool corruptHasHeart;
        Vector3 corruptHeart;
        static readonly Dictionary<Zone, List<MonsterDef>> corruptDefsByZone = new Dictionary<Zone, List<MonsterDef>>();
        static readonly Dictionary<Zone, Vector2> corruptZoneAvg = new Dictionary<Zone, Vector2>();
        static readonly Dictionary<int, MonsterDef> corruptTinted = new Dictionary<int, MonsterDef>();

        // ---- chefe, afixos e mecânicas ----
        Fighter corruptBoss;
        uint corruptBossNetId;
        float corruptBossUnit;              // dano-base dos golpes do chefe
        int corruptAffixSalt;
        bool corruptShield50;
        int corruptShieldNet;
        GameObject corruptShieldFx;
        SpriteRenderer corruptShieldSr;
        GameObject corruptShieldRune;
        bool corruptRiftPending;
        float corruptRiftAt;
        Vector3 corruptRiftDest, corruptRiftLook;
        float corruptTrailT;
        Vector3 corruptLastTrail;
        float corruptFireTick;
        float corruptTetherT;
        static MonsterDef corruptCrystalDef;
        static Mesh corruptCrystalMesh;
        static Material corruptCrystalMat;
        static bool corruptCrystalTried;

        static readonly string[] CAffixNames = { "Pulso do Vazio", "Invocador", "Chão Ardente", "Escudo de Cristal", "Chuva de Fragmentos", "Fenda Instável" };
        static readonly string[] CAffixHints =
        {
            "ondas saem do chefe: pule quando chegarem",
            "o chefe chama reforços do vazio",
            "o chefe deixa brasas no chão por onde passa",
            "cristais blindam o chefe: quebre-os primeiro",
            "fragmentos caem do céu: saia das marcas",
            "o chefe some numa fenda e reaparece perto de alguém",
        };
        static readonly Color[] CAffixColors =
        {
            new Color(0.75f, 0.42f, 1f),    // pulso do vazio
            new Color(1f, 0.42f, 0.84f),    // invocador
            new Color(1f, 0.45f, 0.25f),    // chão ardente
            new Color(0.5f, 0.88f, 1f),     // escudo de cristal
            new Color(0.9f, 0.82f, 1f),     // chuva de fragmentos
            new Color(1f, 0.25f, 0.55f),    // fenda instável
        };
        static readonly string[] MechNames = { "FUGA DO VAZIO", "ABRAÇO DO ABISMO", "ECO DUPLO", "COLAPSO INVERSO", "CRUZ DO VAZIO" };
        static readonly string[] MechHints =
        {
            "saia do círculo antes que ele exploda",
            "corra para perto do chefe",
            "saia do círculo e depois volte para perto do chefe",
            "fique perto do chefe e depois saia do círculo",
            "fique entre as linhas da cruz: elas giram",
        };

        // ---- altar do céu ----
        Vector2 skyAltarXZ;
        bool skyAltarFound;
        float altarTimer;

        /// <summary>Índice em corruptBiomes do ponto (mapa aberto: a célula; salões: o salão), -1 fora.</summary>
        int CorruptBioAt(Vector3 p)
        {
            if (cBio != null)
            {
                Vector2Int c = CCellOf(p);
                if (CIn(c.x, c.y)) return cBio[CI(c.x, c.y)];
            }
            int r = CorruptRoomAt(p);
            return r >= 0 ? corruptRooms[r].bio : -1;
        }

        /// <summary>Escuridão 0..1 da célula do mapa aberto (0 fora dele).</summary>
        public float CorruptDarkAt(Vector3 p)
        {
            if (cDark == null) return 0f;
            Vector2Int c = CCellOf(p);
            return CIn(c.x, c.y) ? cDark[CI(c.x, c.y)] / 255f : 0f;
        }
    }
}
