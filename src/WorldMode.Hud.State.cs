using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- cores de interface ----
        public static readonly Color SideBlue = new Color(0.45f, 0.72f, 1f);            // missões secundárias
        public static readonly Color CraftGreen = new Color(0.5f, 0.9f, 0.45f);         // missões de ofício
        static readonly Color CraftOrange = new Color(1f, 0.62f, 0.25f);
        public static readonly Color FamilyCol = new Color(1f, 0.6f, 0.78f);
        public static readonly Color HallViolet = new Color(0.72f, 0.5f, 1f);
        static readonly Color TalkCol = new Color(0.55f, 0.92f, 0.85f);
        static readonly Color GliderTeal = new Color(0.35f, 0.9f, 0.82f);
        static readonly Color PkRed = new Color(0.95f, 0.28f, 0.26f);
        static readonly Color RacialPrim = new Color(1f, 0.72f, 0.3f);                  // Primordiais (Aurivantus)
        static readonly Color RacialElf = new Color(0.55f, 1f, 0.7f);                   // Lumerianos (Lumenrael)
        static readonly Color SettleCol = new Color(0.62f, 0.9f, 0.62f);
        static readonly Color TrMapTrain = new Color(0.55f, 0.95f, 1f);
        static readonly Color TrMapStation = new Color(0.95f, 0.82f, 0.45f);
        static readonly Color QdXp = new Color(0.6f, 0.8f, 1f);
        static readonly Color QdItem = new Color(0.8f, 0.95f, 0.6f);

        // ---- medidas que vários trechos repetem ----
        const int WaveN = 90;                   // grade das ondas: (WaveN+1)² vértices, 2 m cada, centro em 45
        const float HeroCount = 1.55f;
        const float CpEventR = 75f;
        const float CoreLeftW = 380f;           // largura da barra de vida do HUD central
        const int EgMaxFruits = 48;
        const int ObjStove = 111, ObjAlchemy = 113;
        const long CraftCooldownSec = 6 * 3600; // missões de ofício repetem a cada 6 h
        const string GliderQuest = "isolde_planador";
        const string WeaponVendorRole = "Armeiro Viajante";

        // ---- cartão de missão concluída ----
        static Color QdA(Color c, float k) => new Color(c.r, c.g, c.b, c.a * k);

        // fila o cartão: XP e Ygras viram as primeiras fichas; fichas sem texto são puladas
        void ShowQuestDone(string kind, string title, string what, string from, Color col, int xp, int gold, params (string, Color)[] chips)
        {
            var card = new QDoneCard { kind = kind, title = title, what = what, from = from, col = col };
            if (xp > 0) card.chips.Add(("+" + xp + " XP", QdXp));
            if (gold > 0) card.chips.Add(("+" + gold + " Ygras", MainGold));
            if (chips != null) foreach (var c in chips) if (!string.IsNullOrEmpty(c.Item1)) card.chips.Add(c);
            qdoneQueue.Add(card);
            Sfx.Play(Snd.Victory, 0.45f, 1.3f);
        }

        // ---- HUD ----
        System.Action pendingTip;               // dica a desenhar por cima de tudo no fim do OnGUI
        float lvShown = -1f, hudLevelPop;
        static float ringShown = -1f;
        int lvShownLevel = -1;
        float statusTimer, fxSendTimer, partyPosTimer, trailT, dungeonTpReady;
        float questTrackerBottom = -1f;
        static int guidePref = -1;                     // guia das missões (-1 = ainda não lido das prefs)
        int chatOpenFrame;
        Dialog dialogSeen; Npc dialogNpc; float dialogAt;
        WorldNet.Remote remoteCrestFor;         // herói remoto cujo brasão está sendo desenhado
        float elixirT;                          // recarga do próximo frasco de elixir (15 s)
        float cjCheckT;                         // reconsulta da lista de ofícios
        Vector2 storageScrollL, storageScrollR;

        // ---- cartões de personagem (clique num herói) ----
        bool cardVolDrag, cardAtMouse;
        float cardOpenAt;
        Vector2 cardMouse;
        Rect cardRect;

        // ---- PK ----
        float pkFxT;
        static Texture2D pkTex, arenaTex;

        // espada do ícone de PK na grade 16×16: uma na diagonal, a outra espelhada (cruzadas)
        // 1 lâmina · 2 guarda · 3 punho · 5 brilho
        static void PaintPkSprite(bool mirror, ref int[,] g)
        {
            for (int i = 0; i < 16; i++)
            {
                int x = mirror ? 15 - i : i, y = i;
                int code = i < 2 ? 5 : i < 10 ? 1 : i == 10 ? 2 : i < 14 ? 3 : 2;
                if (g[x, y] == 0 || code == 2) g[x, y] = code;
                if (i >= 1 && i < 10)
                {
                    int x2 = mirror ? x - 1 : x + 1;
                    if (x2 >= 0 && x2 < 16 && g[x2, y] == 0) g[x2, y] = i < 3 ? 5 : 1;
                }
                if (i == 10)
                    for (int k = -2; k <= 2; k++)
                    {
                        int gx = x + (mirror ? k : -k), gy = y + k;
                        if (gx >= 0 && gx < 16 && gy >= 0 && gy < 16) g[gx, gy] = 2;
                    }
            }
        }

        // ---- teleporte racial ----
        float racialHp, racialFx;

        // ---- missões secundárias: âncora do guia ----
        SqDef sqAnchorQ;
        Vector3 sqAnchorPos;
        bool sqAnchorOk, sqAnchorSky;
        SideGiver[] sideGivers;
        List<Folk> folk;
        WorldGen.Settlement curSettle;
        float mistT;
        int storeScope; float storeReqT;

        // ---- guarda-roupa e chapelaria ----
        int wardrobeTab;
        bool hatShop;
        WorldSave wardFor;                      // save cujas chaves do guarda-roupa estão carregadas
        float wardT, wetScan;
        static readonly string[] WardGradeNames = { "Todos", "Comum", "Raro", "Épico", "Lendário", "Celestial", "Mítico", "Divino" };

        // ---- armeiro viajante ----
        WeaponVendor wshop;
        int wshopRar, wshopLvIdx;
        Vector2 wshopScroll;
        static readonly Rarity[] WShopRarities = { Rarity.Common, Rarity.Rare, Rarity.Epic };
        static readonly float[] WShopRarityMult = { 1f, 3.5f, 10f };

        // ---- comida grátis das tavernas: nome, buff, cura (fração da vida), cor do prato ----
        static readonly (string, BuffKind, float, string)[] FoodMenu =
        {
            ("Ensopado de Nuvem", BuffKind.Regen, 0.35f, "c87a3a"),
            ("Pão de Mel Celeste", BuffKind.Xp, 0.2f, "e2b65a"),
            ("Torta de Frutas Estelares", BuffKind.Speed, 0.25f, "d9433f"),
            ("Espeto de Dragão", BuffKind.Damage, 0.3f, "8a3a22"),
            ("Chá de Runas", BuffKind.Cooldown, 0.15f, "4aa86a"),
            ("Queijo das Alturas", BuffKind.Crit, 0.2f, "f4e2a0"),
        };

        // ---- ferramentas (picareta e machado, graus 0..6) ----
        static readonly string[] ToolMetal = { "Pedra", "Cobre", "Ferro", "Prata", "Lunarita", "Adamantita", "Estrelita" };
        static readonly int[] ToolOreOf = { 12, 12, 13, 14, 15, 16, 17 };      // minério de cada grau
        static readonly Texture2D[] axeIcons = new Texture2D[7], pickIcons = new Texture2D[7];
        static readonly string[] AxePat =
        {
            "................", "......bbbb......", ".....bhhbbb.....", "....bhhbbbbb....",
            "....bbbbbbbbg...", ".....bbbbbbgw...", "......bbdbgw....", ".........gw.....",
            "........gw......", ".......gw.......", "......gw........", ".....gw.........",
            "....gw..........", "...gw...........", "..dd............", "................",
        };
        static readonly string[] PickPat =
        {
            "................", "...bbbbbbbbb....", "..bhhhbbbbbbb...", ".bb....gg...bb..",
            "bb.....gw....bb.", "b......gw.....b.", ".......gw.......", ".......gw.......",
            ".......gw.......", ".......gw.......", ".......gw.......", ".......gw.......",
            ".......gw.......", ".......gw.......", ".......dd.......", "................",
        };
        static readonly string[] UpArrowPat =
        {
            "................", ".......bb.......", "......bbbb......", ".....bbbbbb.....",
            "....bbbbbbbb....", "...bbbbbbbbbb...", "..bbbbbbbbbbbb..", "......bbbb......",
            "......bbbb......", "......bbbb......", "......bbbb......", "......bbbb......",
            "......bbbb......", "......bbbb......", "................", "................",
        };

        // ---- planador ----
        float gliderFallT, gliderHintA;
        bool gliderHintOn;

        // ---- marcador de destino ----
        bool hasWaypoint, waypointSky;

        // ---- chuva: respingos, coroas e anéis no chão ----
        ParticleSystem rainDrops, rainCrowns, rainRings;
        bool rainFxFailed, rainCovered;
        float rainSplashAcc, rainCoverT, rainIndoor;
        static Texture2D rainDotTex, rainCrownTex, rainRingTex;

        // ---- túmulo e reviver ----
        Tomb myTomb;
        float tombResend, reviveT;
        uint revivingId;
        static readonly string[] ReviveCross = { "..###..", "..###..", "#######", "#######", "..###..", "..###..", "..###.." };

        // ---- cachoeiras e água ----
        AudioClip fallClip;
        bool fallClipLoaded;
        GameObject fallBuilding;
        static Material fallMat, fallFoamMat, fallJetMat, fallMistMat, fallSparkMat;
        Vector3 lastSplashSoundP;
        static Material egAddMat;

        // material aditivo compartilhado dos halos e jatos
        static Material EgAddMat()
        {
            if (egAddMat != null) return egAddMat;
            Shader sh = Resources.Load<Shader>("RennemexAdditive");
            if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
            egAddMat = new Material(sh) { renderQueue = 3005, hideFlags = HideFlags.HideAndDontSave };
            return egAddMat;
        }

        // ---- tela da Suprema (GL) ----
        static Material riftAlphaMat, riftAddMat;

        static void RiftMats()
        {
            if (riftAlphaMat == null)
            {
                Shader a = Shader.Find("Sprites/Default");
                if (a != null) riftAlphaMat = new Material(a) { hideFlags = HideFlags.HideAndDontSave };
            }
            if (riftAddMat == null)
            {
                Shader s = Resources.Load<Shader>("RennemexAdditive");
                if (s == null || !s.isSupported) s = Shader.Find("Sprites/Default");
                if (s != null) riftAddMat = new Material(s) { hideFlags = HideFlags.HideAndDontSave };
            }
        }

        // retângulo de (x0, y0) a (x1, y1) em pixels, uma cor
        static void GLQuad(float x0, float y0, float x1, float y1, Color c)
        {
            Vector2 a = new Vector2(x0, y0), b = new Vector2(x1, y0), d = new Vector2(x1, y1), e = new Vector2(x0, y1);
            GLTri(a, b, d, c, c, c);
            GLTri(a, d, e, c, c, c);
        }

        // cor com o balanço do vento no alfa (0 = firme, 1 = balança todo)
        static Color Sw(Color c, float sway) => CaveKit.Sway(c, sway);

        // ---- conquista de território, estandartes e Império ----
        float terrVisT, terrHitSendT;
        bool terrStateAsked, terrPlantPending, terrNpcDirty;
        int terrHirePrice;                      // preço da contratação, descontado quando o servidor confirmar
        int terrUiMode;                         // 0 contratos do território · 1 loja do Império
        Vector3[] terrShrinePos;
        GameObject bannerGhost;
        string bannerGhostWhy;
        bool bannerGhostOk;
        Vector3 bannerGhostPos;
        int bannerPlaceMode;
        bool warContested;
        float warReqT, warLocalTick;
        bool auriSvcBuilt;

        // o Império roda mesmo sem servidor: com a loja aberta, o inventário se mantém atualizado
        void UpdateImperial(float dt)
        {
            if (terrUiMode == 1 && homeUi == 7) ImpAskInv();
            else if (!WorldNet.Online && !impInvLocalLoaded) ImpLoadLocal();
        }

        // ---- roda de conversa ----
        uint talkIn;                            // anfitrião da roda em que estou (0 = nenhuma)
        bool talkHosting, talkMin, talkFocused;
        float talkNetT;
        uint nearTalk;
        Vector2 talkScroll;
        GUIStyle talkStyle;

        // ---- escolha da arma inicial (palco ou mapa) ----
        Fighter stageHero;
        Camera stageCam;
        bool stageDrag, starterOv;
        float stageYawVel, starterOpenT, starterPickT, starterSelT, starterDemoT;
        int starterDemoStep;
        float starterMinHp = -1f, starterMaxHp, starterMinRange, starterMaxRange;
        Vector3 starterFace = Vector3.forward;
        Rect lastCardRect;
        // na abertura a escolha é feita no mapa, com o Ferreiro Hask
        bool StarterInMap => inOpening;

        // ---- instâncias ----
        // altura do modelo de um chefe (para enquadrar a câmera e os anéis)
        float BossHeightOf(MonsterDef def)
        {
            if (def == null) return 3f;
            return 2f * def.scale * (def.giant ? 1.5f : 1f) * (def.boss ? 1.2f : 1f);
        }

        // teto acima do chão no ponto, dentro da instância atual
        float InstCeilAt(Vector3 p)
        {
            if (inRaid && rCeil != null) return RdCeil(p);
            if (inDungeon && dCeil != null)
            {
                var c = WorldCell(p);
                if (c.x >= 0 && c.y >= 0 && c.x < GridN && c.y < GridN && dFloor[GI(c.x, c.y)]) return dCeil[GI(c.x, c.y)];
                return TunCeil;
            }
            return 60f;
        }

        // ---- coleta ----
        IEnumerator Mine(int i) => MineRoutine(i);

        // o corte para se o herói cancela (F), se fere, morre ou a árvore some
        bool ChopInterrupted(ref ChopState c)
        {
            var a = new ChopCapture { i = c.i, cancel = c.cancel, hp0 = c.hp0, startFrame = c.startFrame };
            bool r = ChopStopped(ref a);
            c.cancel = a.cancel;
            return r;
        }

        List<WorldGen.Box> nbSolid;             // chão sólido da noite sem lua (montagem)

        // ---- montagem de um veio de minério (BuildVein): caixas relativas ao veio ----
        VeinBuilder veinB;

        void AddBox(float x, float y, float z, float sx, float sy, float sz, Color c, bool col, bool g) => veinB.AddBox(x, y, z, sx, sy, sz, c, col, g);
    }
}
