/*
 * Holds the mode's shared state as fields of the partial class, grouped by concern: run progress,
 * stage exit and the endless Beyond, selection and saved progress, combo, chests and shrines,
 * defense, online downed and revive, overlays, terrain, corruption, Bagunça and networking. The
 * other partial files read and write these fields directly. The expression properties combine them
 * into the checks those files share: standing at the exit, being inside a run, a local panel
 * holding input, and the network role.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Services.Multiplayer;
using UnityEngine;

namespace SelvaNex
{
    // Estado central do modo: instância, partida, mapa, rede e telas.
    public partial class SurvivorsMode : MonoBehaviour
    {
        public static SurvivorsMode I;
        /// <summary>Variante "Bagunça" (personagens, itens e mapas toscos) ligada.</summary>
        public static bool Bagunca;
        public Action onExit;

        // ---------- partida ----------
        private bool running;
        private St st = St.Select;
        private bool paused;
        private Camera cam;
        private Transform root, mapRoot;
        public Fighter player;
        private Fighter boss;
        private int phase;                     // 0 floresta, 1 deserto, 2 ermo corrompido, 3 alpes
        private int stageLevel;                // etapa 0..2 do mapa
        private float runClock, stageClock;
        /// <summary>
        /// kills counts every monster death handled by the host or in local play, while myKills
        /// counts only the local player's kills. On a client, OnDied updates myKills alone.
        /// </summary>
        private int kills, myKills, bankedKills, totalKills;
        private int xp;
        private int pendingLevels;
        private int charIndex, chosenWeapon;
        private float regen;
        private bool magnetAll;
        private int shotCount;
        private float passiveTimer;
        private bool wasBusy;
        /// <summary>
        /// Only the starting value; BeginStage sets it to 1.5 for each stage.
        /// </summary>
        private float spawnTimer = 1f;
        private int aliveMobs;
        private uint mobSeq, orbSeq, forceOrbId;
        private float runDmg, lastDealt;
        private Fighter lastDealer;
        private int lastScore;
        /// <summary>
        /// Set by SubmitRanking so that a run posts its score once.
        /// </summary>
        private bool rankSubmitted;
        private string myRankName;

        // ---------- etapa: altar, chefe e saída ----------
        private Vector3 altarPos;
        private bool altarFound;
        /// <summary>
        /// Both are reset by BeginStage each stage. Once bossDown is set, ComputeScore counts the
        /// current stage as won even before the exit is used.
        /// </summary>
        private bool bossCalled, bossDown;
        private uint bossNetId;
        private Transform exitCrystal;
        private Vector3 exitPos;
        private bool exitIsStage;              // true: portal para a próxima etapa; false: Cristal de Lumenrael (fim da jornada)
        private bool finalCalm;                // chefe final caiu: a horda para e o cristal espera
        private bool concluded;
        private bool endless;                  // seguiu para o Além
        private float endlessT;
        private int endlessTier;
        private bool overtimeAnnounced;
        /// <summary>
        /// Only a default: ApplyAtmosphere picks the value by map and stage, and HoldAtmosphere
        /// writes it back to the background every frame.
        /// </summary>
        private float stageTod = 0.45f;

        /// <summary>
        /// Distance is measured on the flat plane, so height is ignored, and the reach is
        /// ChestReach + 1.5 = 4 m. Both the stage portal and the final crystal use this check, and
        /// it is false while downed or outside St.Play.
        /// </summary>
        bool nearExit => exitCrystal != null && player != null && player.IsAlive && st == St.Play && !downed
                         && Combat.Flat(exitPos - player.transform.position).magnitude < ChestReach + 1.5f;

        /// <summary>
        /// Select, Dead and Victory are not among these states, so orb pickup and the network
        /// handlers that test this property stop there.
        /// </summary>
        bool InRunState => st == St.Play || st == St.LevelUp || st == St.Chest || st == St.Ghost || st == St.EndChoice;

        /// <summary>Algum painel local segura o cursor: o herói não age por baixo dele.</summary>
        public bool LocalMenuOpen => paused || MapUiOpen || tabOpen || st == St.LevelUp || st == St.Chest
                                     || st == St.EndChoice || st == St.Dead || st == St.Victory;

        // ---------- seleção e progresso ----------
        private int selChar, selMap, selDiff;
        private bool selShort;
        /// <summary>
        /// The selection fixed for the current run. PhaseName and PhaseColor read runMap clamped to
        /// the map count.
        /// </summary>
        private int runMap, runDiff;
        private bool runShort;
        private bool mapPickOpen;
        private int charTab;
        private bool[] unlocked;
        private int bestCleared;
        private int essence, essRun, essBanked;
        private int[] forgeLv;
        private bool forgeOpen, shopOpen, achOpen, rankOpen;
        private CharacterLook shopLook;
        private Item[] previewWeapons;
        private int[] lvCache;
        private int cxpStart, cxpBanked;
        private Texture2D lvCrystalTex;

        // ---------- combo / auréola ----------
        private int combo, comboBar, comboBest, auraTier;
        private float comboIdle;
        private AuraFx myAura;

        // ---------- baús, fontes, santuários, cortes ----------
        private Transform chestRoot, fountainRoot, shrineRoot, slashRoot;
        private SurvivorsChest openingChest;
        private bool chestPick, shrinePick;
        private int pendingChestRewards;
        private float chestStart, revealStart, menuT;
        private int crystalFlash;
        private float crystalSparkT;
        private static int hitFxFrame = -1, hitFxCount;     // orçamento de efeitos de acerto por quadro
        private int matsFlash;
        private static MonsterDef fountainDef;
        private int gearToastId, gearToastGrade;

        // ---------- defesa: escudo, segunda chance, ult ----------
        private bool shieldReady = true;
        private float shieldT;
        private Transform shieldVis;
        private int secondUsed;
        private bool ultWasReady;
        private Texture2D ultIconTex;

        // ---------- caído / reanimação (online) ----------
        private bool downed, downExpiring, downsWasSent;
        private bool holding, reviveNear;
        private ulong holdTarget, reviveNearId;
        private float downSendT, holdSendT, reviveMoteT;
        private Fighter spectate;

        // ---------- intro / overlays ----------
        private int introLevel = -1;
        private string introTop;
        private Fighter bossIntroFor;
        private bool camOn;
        private string tipTitle, tipBody;
        private Texture2D tipIcon;
        private Color tipCol = Color.white;

        // ---------- terreno do mapa ----------
        private System.Random mr = new System.Random(1);
        private List<WorldGen.Box> boxes, detail;
        private int tN;
        private short[] tH;
        private byte[] tF, tReg;
        private float[] tTmp, tDig;
        private int[] tQ;
        private Color32[] tCol;
        private float bOx, bOz, tRidge, tBasin;
        private Color sideDirt, sideRockA, sideRockB;
        private Material sLit, sGlow;
        private static Material sCrack, sVoidSky;
        private static bool sCorruptTried;

        // ---------- corrupção / chefe do ermo ----------
        private Fighter corruptDecorated, riftTarget;
        private bool bossTracked;
        private Vector3 bossLastPos, riftDest;
        /// <summary>
        /// Null until UpdateVoidMotes first runs in phase 2, which builds the motes once.
        /// </summary>
        private List<Transform> voidMotes;

        // ---------- Bagunça ----------
        private int bagKills, tamaKills;
        private float tamaBonus, bagSplatT = 3f;
        private int bagToastId, bagToastGrade;
        private Transform pineVis, plantVis, bladeVis;
        private Vector3 plantPos;

        // ---------- rede ----------
        private NetRole netRole;
        private ISession session;
        private NetworkManager nm;
        private ulong myNetId;
        private bool netHandlers, netBusy, roomsBusy, netLeaving;
        private string netDropMsg;
        private float helloT;
        private bool helloSent;
        private bool inRun;
        private bool lobbyReady, lobbyShort;
        private int lobbyMap, lobbyDiff;
        private int mySlot;
        private RoomService.Room passAsk;
        private float netStateT, netFxT, netMobT, netRunT, netPickT, netHitT;
        private Vector3 netLastPos;

        /// <summary>
        /// Off means local play. The flow code branches on these: a client sends requests to the
        /// host, the host applies them and broadcasts the result, and local play applies them
        /// directly.
        /// </summary>
        bool NetOn => netRole != NetRole.Off;
        bool NetHost => netRole == NetRole.Host;
        bool NetClient => netRole == NetRole.Client;
    }
}
