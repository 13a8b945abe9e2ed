using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- mapa aberto da Corrupção: grades por célula (CGrid × CGrid, índice CI) ----
        byte[] cBio;                        // índice do bioma em corruptBiomes
        byte[] cDark;                       // escurecimento 0..255
        byte[] cKind;                       // 0 nada · 1 chão · 2 borda
        byte[] cHq;                         // altura acima da base da região, em quartos de unidade
        byte[] cMark;                       // bits: 1 sem chão · 2 cicatriz · 4 fresta de cristal

        // ---- materiais ----
        static readonly Dictionary<int, Material> corruptRockMats = new Dictionary<int, Material>();
        static Material voidParticleMat, corruptCrackMat, corruptSkyMat;
        static bool corruptCrackTried, corruptSkyTried;

        // ---- placar da temporada (ranking da Corrupção) ----
        static readonly Color RankGold = new Color(1f, 0.82f, 0.3f);
        static readonly Color RankSilver = new Color(0.8f, 0.85f, 0.92f);
        static readonly Color RankBronze = new Color(0.86f, 0.56f, 0.32f);
        bool corruptTopGot;
        int corruptTopPos, corruptTopTotal;
        CRankRow corruptTopMine;
        Vector2 corruptRankScroll;

        // ---- dano e loot da run (resultado online) ----
        float corruptMyDmg, corruptDealt, corruptDmgSendT;
        Fighter corruptDealer;
        bool corruptLootReady;
        int corruptLootGold, corruptLootOrbs, corruptLootShards, corruptLootEss, corruptLootXp;

        // ---- pontos de corrupção no mundo ----
        const long CpCooldownSec = 6 * 3600;   // um ponto purificado fica limpo por 6 h
        float cpCheckT, cpMoteT;

        // ---- portal (fenda) ----
        int riftStyle;                      // 0 vórtice · 1 hieróglifo · 2 ruptura · 3 estilhaço
        float riftT;
        System.Action riftMid;              // roda no meio do portal (a troca de lugar)
        static readonly RiftLook[] RiftLooks =
        {
            new RiftLook { jag = 0.18f, zigzag = false, glow = new Color(0.72f, 0.4f, 1f) },
            new RiftLook { jag = 0.08f, zigzag = false, glow = new Color(1f, 0.8f, 0.45f) },
            new RiftLook { jag = 0.3f, zigzag = true, glow = new Color(1f, 0.25f, 0.3f) },
            new RiftLook { jag = 0.24f, zigzag = true, glow = new Color(0.6f, 0.9f, 1f) },
        };

        // centro da célula (cx, cz) do mapa aberto, na altura da camada
        Vector3 CWorld(int cx, int cz)
            => new Vector3(corruptOrigin.x - CpFieldR + cx + 0.5f, CorruptY, corruptOrigin.z - GalHoldZ1 + cz + 0.5f);

        // há chão do mapa aberto sob o ponto? (sem grade — caverna fechada — tudo é chão)
        bool CorruptFloorAt(Vector3 p)
        {
            if (cFloor == null) return true;
            Vector2Int c = CCellOf(p);
            return CIn(c.x, c.y) && cFloor[CI(c.x, c.y)];
        }

        // altura do chão copiado sob o ponto (na montagem, antes de corruptOpenMap valer)
        float OpenTop(Vector3 p)
        {
            if (cGround == null) return CorruptY;
            Vector2Int c = CCellOf(p);
            return CIn(c.x, c.y) ? cGround[CI(c.x, c.y)] : CorruptY;
        }

        // bioma do trecho sob o ponto
        Zone OpenZoneAt(Vector3 p)
        {
            if (corruptBiomes.Count == 0) return Zone.Ruins;
            int b = CorruptBioAt(p);
            return corruptBiomes[b >= 0 && b < corruptBiomes.Count ? b : 0];
        }

        // acha um lugar plano para um pack perto de p, longe dos outros packs e da entrada;
        // o sorteio vem da semente da run e do ponto, igual em todos os clientes
        bool OpenTryPlace(ref Vector3 p)
        {
            var at = new List<Vector3>();
            foreach (CPack pk in corruptPacks) at.Add(pk.c);
            var s = new CorruptBuildScope
            {
                world = this,
                r = new System.Random(corruptSeed ^ (Mathf.FloorToInt(p.x) * 73856093) ^ (Mathf.FloorToInt(p.z) * 19349663)),
                packAt = at,
                start = new Vector3(corruptOrigin.x, 0f, corruptOrigin.z + 22f),
            };
            return s.FindPackSpot(ref p);
        }

        // tinge o terreno copiado: mais corrompido quanto mais perto do altar (fundo do trecho)
        CorruptBuildScope openTintScope;
        Color32 OpenTint(Vector3 v, Color32 c)
        {
            float zw0 = corruptOrigin.z - GalHoldZ1;
            if (openTintScope == null || openTintScope.zw0 != zw0) openTintScope = new CorruptBuildScope { world = this, zw0 = zw0 };
            return openTintScope.Tint(v, c);
        }

        // parede invisível de a até b na borda do trecho (as caixas do chão ficam entre CorruptY - 60 e + 100)
        void corruptWall(Vector3 a, Vector3 b)
        {
            var go = new GameObject("BordaDaCorrupcao");
            go.transform.SetParent(dungeonRoot, false);
            go.transform.position = new Vector3((a.x + b.x) * 0.5f, CorruptY + 20f, (a.z + b.z) * 0.5f);
            var bc = go.AddComponent<BoxCollider>();
            bc.size = new Vector3(Mathf.Max(1f, Mathf.Abs(b.x - a.x)), 160f, Mathf.Max(1f, Mathf.Abs(b.z - a.z)));
        }

        // caixa irregular: miolo estreito em x mais uma cruz estreita em z com topo um pouco diferente
        static void Jagged(List<WorldGen.Box> list, Vector3 min, Vector3 max, Color col, bool glow, bool collide)
        {
            Vector3 sz = max - min;
            uint h = WorldGen.Hash(Mathf.FloorToInt(min.x * 8f), Mathf.FloorToInt(min.z * 8f), Mathf.FloorToInt(min.y * 8f));
            float k = 0.12f + (h & 15) / 15f * 0.1f, up = ((h >> 4) & 15) / 15f * 0.16f - 0.08f;
            list.Add(new WorldGen.Box(new Vector3(min.x + sz.x * k, min.y, min.z), new Vector3(max.x - sz.x * k, max.y, max.z), col, glow, collide));
            list.Add(new WorldGen.Box(new Vector3(min.x, min.y, min.z + sz.z * k), new Vector3(max.x, max.y - sz.y * up, max.z - sz.z * k), col, glow, collide));
        }

        // caixa da arena do chefe na lista (geo colide, deco/rachaduras não)
        static void AddArenaBox(List<WorldGen.Box> list, Vector3 min, Vector3 max, Color col, bool collide, bool glow)
        {
            list.Add(new WorldGen.Box(min, max, col, glow, collide));
        }

        // portal de saída do mapa aberto: só antes do chefe, sem recompensa
        void ExitCorruption() => LeaveCorruption(true);
        bool CanExitCorruption() => corruptPhase == 1;

        // material das rachaduras roxas (shader próprio; sem ele, o brilho do terreno)
        static Material CorruptCrackMat(Material fallback)
        {
            if (!corruptCrackTried)
            {
                corruptCrackTried = true;
                if (Resources.Load<Shader>("RennemexVoidCrack") is Shader sh && sh.isSupported)
                    corruptCrackMat = new Material(sh) { name = "CorruptVoidCrack", hideFlags = HideFlags.HideAndDontSave };
            }
            return corruptCrackMat != null ? corruptCrackMat : fallback;
        }

        // céu do vazio (esfera em volta da arena); null sem o shader
        static Material CorruptSkyMat()
        {
            if (!corruptSkyTried)
            {
                corruptSkyTried = true;
                if (Resources.Load<Shader>("RennemexVoidSky") is Shader sh && sh.isSupported)
                    corruptSkyMat = new Material(sh) { name = "CorruptVoidSky", hideFlags = HideFlags.HideAndDontSave };
            }
            return corruptSkyMat;
        }
    }
}
