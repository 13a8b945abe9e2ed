using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- cores de mensagens ----
        static readonly Color GmGold = new Color(1f, 0.84f, 0.3f);
        static readonly Color WhisperCol = new Color(1f, 0.62f, 0.92f);
        const string FG = "ffd37f";                      // aviso dourado (toasts da Ascensão)

        // ---- medidas e contas repetidas ----
        public const float MemStoneR = 14.2f;            // anel das pedras do Memorial
        const float GalHBx0 = -4.8f;                      // janela de ponta (espelho de GalHAx1)
        const float TerrDropR = 860f;                     // território aberto só fecha além disto (abre a TerrSubR)
        const int InnMealPrice = 150;

        // Castelo Imperial: ilha própria no céu (chão em y = 170), pátio de 68 m
        static readonly Vector3 CastlePos = new Vector3(-150f, 170f, 110f);
        Transform towerBook;                              // o livro da Torre Celestial (brilha ao ascender)

        // ---- origem da instância atual (masmorra, ilha do lar, survival) ----
        Vector3 dOrigin;

        // ---- árvore de talentos / Ascensão ----
        int treeTab;                                      // 0 constelação, 1 Ascensão
        static readonly string[] AscStatNames = { "Força Celeste", "Vigor Celeste", "Agilidade Celeste", "Foco Celeste", "Égide Celeste", "Fortuna Celeste" };
        static readonly string[] AscStatDesc = { "+2% de dano", "+3% de vida máxima", "+1% de velocidade", "+2% de recarga", "-1,5% de dano recebido", "+1% de crítico" };
        float attrShown;
        WorldSave grimFixed;                              // save cujas teclas da arma 2 já foram limpas
        float keyQueuedT;
        float castT;

        // ---- painel do personagem ----
        int charTab, charSel;
        bool showTitles;
        Vector2 wardScroll;

        // ---- coleção ----
        int collSec;
        List<int>[] collLooks;
        string collTip;
        Vector2 collScroll;
        static readonly CosmeticKind[] CollKinds = { CosmeticKind.Hair, CosmeticKind.Outfit, CosmeticKind.Eyes, CosmeticKind.Accessory, CosmeticKind.Mouth, CosmeticKind.Makeup };
        static readonly string[] CollKindNames = { "Cabelos", "Roupas", "Olhos", "Acessórios", "Bocas", "Maquiagem" };

        // ---- clima e ambiente ----
        float heatNear, sandNear, coldNear, swampNear;
        float climateTimer, breathTimer, ambientTimer, airFxT, bedT;
        float bedForest, bedWater, bedWinter;
        static Texture2D frostTex;
        Transform ambientRoot;
        static readonly Dictionary<int, Material> spiritMats = new Dictionary<int, Material>();
        GUIStyle tipStyle;

        // ---- vigias do visual do herói ----
        CharacterLook visGoodLook;
        int visFixTries, visLostTries;
        long visFixSig;

        // ---- ilha: abrigos e ferramentas fixas ----
        float penPromptT;
        bool syncingFixed;

        // ---- projetos do império (erguer no território) ----
        bool bpOk;
        int bpKind, bpMoveId;

        // ---- chefes do mundo (tempo de volta) ----
        WorldGen bossIdxGen;

        // ---- Patrulheira Bram: caçadas de 50 monstros, uma depois da outra ----
        static readonly BramQuest[] BramQuests =
        {
            new BramQuest { title = "Limpeza dos Prados", intro = "Os monstros estão cercando as fazendas do prado. Derrote 50 deles e as famílias voltam a colher em paz.", xp = 400, gold = 300 },
            new BramQuest { title = "A Estrada do Bosque", intro = "A estrada que corta o bosque virou toca de lobos e goblins. Derrote 50 monstros e os mercadores voltam a passar.", xp = 900, gold = 600 },
            new BramQuest { title = "Vigília nos Pântanos", intro = "Coisas se arrastam do pântano à noite. Derrote 50 monstros antes que cheguem às aldeias.", xp = 1600, gold = 1000 },
            new BramQuest { title = "As Dunas Inquietas", intro = "Escorpiões e golems tomaram os caminhos do deserto. Derrote 50 monstros e as caravanas agradecem.", xp = 2600, gold = 1500 },
            new BramQuest { title = "O Último Posto", intro = "Meu último pedido: as fronteiras geladas. Derrote 50 monstros e os prados ficam seguros de vez.", xp = 4000, gold = 2400 },
        };

        // ---- ícones: um cubo do modelo (cor em hex; emissive = aceso) ----
        void Cell(Transform t, Vector3 pos, Vector3 size, string hex, bool emissive)
        {
            VoxelFactory.Cube(t, pos, size, C(hex), emissive, false, true);
        }

        // título atual com setas para trocar e um botão para a lista inteira
        void DrawTitlePicker(Rect r, Vector2 m)
        {
            Gui.RoundRect(r, new Color(0f, 0f, 0f, 0.25f), 10f);
            int cur = Titles.Unlocked(Save, Save.title) ? Save.title : -1;
            if (Gui.Button(new Rect(r.x + 4f, r.y + 4f, 40f, r.height - 8f), "‹", Gui.PanelLight, 18)) CycleTitle(-1);
            if (Gui.Button(new Rect(r.xMax - 44f, r.y + 4f, 40f, r.height - 8f), "›", Gui.PanelLight, 18)) CycleTitle(1);
            Rect mid = new Rect(r.x + 52f, r.y, r.width - 104f, r.height);
            if (cur >= 0)
            {
                var t = Titles.All[cur];
                Titles.VoxelText(new Rect(mid.x, mid.y + 2f, mid.width, mid.height - 4f), Loc.T(t.name), 16, Titles.Col(t.rarity), 1f, 1, TextAnchor.MiddleCenter);
            }
            else Gui.Text(mid, "Sem título", 15, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            if (mid.Contains(m) && Event.current.type == EventType.MouseDown && Event.current.button == 0) { showTitles = true; Event.current.Use(); }
        }

        // pose de descanso do herói: setas entre as liberadas
        void DrawPosePicker(Rect r, Vector2 m)
        {
            Gui.RoundRect(r, new Color(0f, 0f, 0f, 0.25f), 10f);
            int cur = IdlePoses.Unlocked(Save, Save.idlePose) ? IdlePoses.Clamp(Save.idlePose) : 0;
            int dir = 0;
            if (Gui.Button(new Rect(r.x + 4f, r.y + 4f, 40f, r.height - 8f), "‹", Gui.PanelLight, 18)) dir = -1;
            if (Gui.Button(new Rect(r.xMax - 44f, r.y + 4f, 40f, r.height - 8f), "›", Gui.PanelLight, 18)) dir = 1;
            int n = IdlePoses.Names.Length;
            if (dir != 0)
                for (int s = 1; s <= n; s++)
                {
                    int p = ((cur + dir * s) % n + n) % n;
                    if (!IdlePoses.Unlocked(Save, p)) continue;
                    Save.idlePose = p;
                    if (player != null) player.idlePose = p;
                    WorldSave.Save();
                    Sfx.Play(Snd.Click, 0.5f, 1.2f, 0f);
                    cur = p;
                    break;
                }
            Rect mid = new Rect(r.x + 52f, r.y, r.width - 104f, r.height);
            Gui.Text(new Rect(mid.x, mid.y + 2f, mid.width, mid.height * 0.55f), "Pose: " + IdlePoses.Names[cur], 15, Color.white, TextAnchor.MiddleCenter, 1);
            if (mid.Contains(m)) Gui.TextFit(new Rect(mid.x, mid.y + mid.height * 0.5f, mid.width, mid.height * 0.5f), IdlePoses.Descs[cur], 11, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
        }
    }
}
