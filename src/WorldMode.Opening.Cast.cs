using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- abertura: origem da instância e pontos do percurso (referencial OP) ----
        const float OpenY = WorldGen.OpenY;                              // chão das instâncias de abertura
        Vector3 oO;                                                      // origem da instância de abertura deste jogador
        static readonly Vector3 OpFire = new Vector3(0f, 0f, -2f);       // fogueira do acampamento
        static readonly Vector3 OpPlaza = new Vector3(0f, 0f, 194f);     // praça arruinada, antes do arco do Manto
        const float OpMantoZ = 216f;                                     // a cortina de luz do Manto
        const float IsoStreamR = 206f;                                   // fila da caravana diante do arco
        // rachaduras em volta do acampamento de onde sai a Corrupção (ondas da fase 4)
        static readonly Vector3[] OpCampCracks =
        {
            new Vector3(-15f, 0f, -9f), new Vector3(15f, 0f, -7f), new Vector3(-14f, 0f, 13f),
            new Vector3(13f, 0f, 16f), new Vector3(0f, 0f, -17f),
        };
        static readonly Color OpGold = new Color(1f, 0.84f, 0.36f);
        static readonly Color OpLeaf = new Color(0.56f, 0.95f, 0.6f);   // Thalor e a luz da Árvore

        // ---- atores ----
        Fighter opToren, opHask, opBeast, opBoss, opCleanToren;
        Transform opCart;
        Transform openManto;                                             // a cortina de luz (MantoCurtain)

        // ---- progresso da abertura ----
        float opPhaseT;                                                  // tempo na fase atual
        int opHits;                                                      // golpes nos bonecos de palha
        int opKills;                                                     // Brotos derrotados no treino
        int opTrainSpawned;                                              // Brotos já chamados no treino
        int opWave;                                                      // onda do ataque ao acampamento (99 = acabou)
        float opWaveDelay;
        bool opIntroPending, opBeastDone, opTorenTalked, opTrainDone;
        bool opUltTip, opPotionTip, opJumpTip, opCrossing, opPurified, opMoodSet;

        // ---- Toren, o Guia Corrompido (fase 6) ----
        int opBossAtk;                                                   // 0 livre · 1 investida preparando · 2 investida · 3 golpe de área
        float opBossAtkUntil, opBossAtkT, opBossSummonT, opBossSwingT, opBossPause;
        Vector3 opBossAtkPos, opBossAtkDir;
        bool opBossHalf, opBossHitDone;

        // depois da cena em que Toren ressurge na praça: a luta começa
        void AfterRising()
        {
            OpBossReady();
            SetOpPhase(6);
        }

        // limpa o herói depois de uma cena: sem medo, maldição nem atordoamento e com a vida cheia;
        // skipWeapon deixa a arma como a fase a deixou
        void Cleanse(bool skipWeapon = false)
        {
            if (player == null) return;
            player.fearT = 0f;
            player.curseUntil = 0f;
            player.stunTimer = 0f;
            player.hp = player.maxHp;
            if (!skipWeapon) OpHideWeapon(player, false);
        }
    }
}
