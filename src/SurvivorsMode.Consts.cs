using UnityEngine;

namespace SelvaNex
{
    // Constantes de ajuste e chaves salvas do modo.
    public partial class SurvivorsMode : MonoBehaviour
    {
        // ---------- ajuste ----------
        const float UltPerHit = 0.6f;          // carga de ult por acerto (tirada do budget de acertos)
        const float UltHitRefill = 2f;         // budget de acertos que volta por segundo
        const float UltKillBoss = 25f;         // carga de ult por chefe derrotado
        const float AuraDmgPerTier = 0.03f;    // +dano por nível da auréola (até 10)
        const float AuraMovePerTier = 0.02f;   // +velocidade por nível da auréola (até 10); também o roubo de vida por ponto
        const float PulseDelay = 1.1f;
        const float PulseSpeed = 9f;
        const float PulseMax = 28f;
        const float BossIntroDur = 3f;
        const float IntroDur = 3.5f;
        const float ReviveRange = 2.5f;
        const float CopaSea = 60f;
        const float PadReach = 2.2f;
        const float ChestReach = 2.5f;
        const float MiniSize = 200f;
        const float MiniRange = 110f;
        const float MiniScale = 1.7f;
        const float CamDistMin = 4.5f;
        const float CamDistMax = 18f;
        const float CamPitchMax = 68f;
        const float FluidMove = 0.92f;
        const float BagCorruptScale = 1.3f;
        const float SnowLine = 7f;
        const int TChunk = 50;                 // lado do bloco de terreno (células); também o último marco do cristal de projéteis
        const int TalentLevelCap = 10;         // níveis do personagem que dão ponto de talento
        const int CharMaxLevel = 30;
        const int MaxSlash = 64;
        const int MaxNetMsg = 32000;           // o lote de efeitos do cliente chega a 24000 bytes
        const int OfflineSeed = 20240;         // mapa de fundo da tela de seleção
        const string RoomTag = "SHB1";
        static string RankBoard => GameRanking.Survivors;

        // Escudo: recarga cai 2 s por nível de poder, até 3 s.
        float ShieldCd => Mathf.Max(3f, 15f - 2f * Pw(SStat.Escudo));

        string PhaseName => MapNames[Mathf.Clamp(runMap, 0, MapCount - 1)];
        Color PhaseColor => MapColors[Mathf.Clamp(runMap, 0, MapCount - 1)];

        // ---------- chaves salvas ----------
        const string PrefBest0 = "Jaltevel.Surv.Best";
        const string PrefLast0 = "Jaltevel.Surv.Last";
        const string PrefMapSel0 = "Jaltevel.Surv.MapSel";
        const string PrefMapBest0 = "Jaltevel.Surv.MapBest.";
        const string PrefDiffSel = "Jaltevel.Surv.DiffSel";
        const string PrefShortSel = "Jaltevel.Surv.ShortSel";
        const string PrefBagMode = "Jaltevel.Surv.BagMode";
        const string PrefChar = "Jaltevel.Surv.Char.";
        const string PrefGender = "Jaltevel.Surv.Gender.";
        const string PrefAcc = "Jaltevel.Surv.Acc.";
        const string PrefAccOwned = "Jaltevel.Surv.AccOwned.";
        const string PrefCharXp = "Jaltevel.Surv.CharXp.";
        const string PrefTal = "Jaltevel.Surv.Tal.";
        const string PrefKills = "Jaltevel.Surv.Kills";
        const string PrefEssence = "Jaltevel.Surv.Essence";
        const string PrefForge = "Jaltevel.Surv.Forge.";
        const string PrefCntChests = "Jaltevel.Surv.Cnt.Chests";
        const string PrefCntShrines = "Jaltevel.Surv.Cnt.Shrines";
        const string PrefCntLeg = "Jaltevel.Surv.Cnt.Legend";
        const string PrefCntTier = "Jaltevel.Surv.Cnt.Tier";
    }
}
