using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- abertura: fase, tela preta e HUD ----
        int opPhase;                    // 1 Hask · 2 armas e bonecos · 3 treino · 4 ataque · 5 fuga · 6 chefe · 7 Manto · 8 fim
        float opFade;                   // 0..1 da cortina opFadeCol sobre a tela
        string opTip, opTipK1, opTipK2, opTipT2, opTipK3, opTipT3;
        float opTipAt, opTipDur;
        string opLineWho, opLineText;
        float opLineAt, opLineDur;

        // pontos do acampamento, no referencial da abertura (OP)
        static readonly Vector3 OpForge = new Vector3(7f, 0f, 4f);      // bigorna do Ferreiro Hask
        static readonly Vector3 OpYard = new Vector3(-9f, 0f, 10f);     // bonecos de palha
        static readonly Vector3 OpTrain = new Vector3(0f, 0f, 24f);     // clareira do treino com os Brotos

        const string NpcThalor = "Ancião Thalor";
        static readonly string[] SurvNames = { "Lina", "Eldo", "Brann" };

        // narração da noite sem lua (0, 1) e do voo até a Árvore Mãe (2, 3)
        static readonly string[] IntroLines =
        {
            "Era uma noite sem lua, e a aldeia dormia em paz do lado de fora do Manto.",
            "Então as fendas se abriram, e o Lorde da Corrupção subiu a estrada arrastando a espada.",
            "Poucos escaparam. Uma caravana atravessou o Manto guiada por uma luz antiga…",
            "…até Drazyg, onde a Árvore Mãe ainda guarda o último pedaço de mundo sem corrupção.",
        };

        // ---- cenas (câmera de cinema) ----
        Coroutine cutCo;
        string cutWho;
        float cutStartT, cutLineT, cutBars;
        float cutDamp;                  // > 0 suaviza a câmera (SmoothDamp) em vez de cortar
        Vector3 cutLook, cutCamV, cutLookV;
        IFighterBrain cutPrevBrain;

        // ---- geometria da abertura ----
        System.Random ogR = new System.Random(4711);
        List<WorldGen.Box> ogSolid, ogDeco;
        Transform caravanRoot;
        BoxCollider openMantoWall;      // barra a travessia do Manto até a fase 7

        // caixa local (centro x, y, z e meias medidas) de uma peça animada
        static void OtLB(List<WorldGen.Box> l, float x, float y, float z, float hx, float hy, float hz, Color c, bool glow)
        {
            c.a = 1f;
            l.Add(new WorldGen.Box { min = new Vector3(x - hx, y - hy, z - hz), max = new Vector3(x + hx, y + hy, z + hz), col = c, glow = glow });
        }

        // a estrada de cinzas do acampamento até o Manto, entre paredões
        void BuildBordaGeo()
        {
            AshFloor(-60f, 60f, -66f, OpMantoZ + 8f, 4f);
            CliffWalls(-66f, OpMantoZ + 6f, 20f);
            for (int i = 0; i < 5; i++)
            {
                float z = OpCrackZ(i);
                CrackLine(-13f, z, 1f, 12, i * 7);
                CrackLine(13f, z + 1.5f, -1f, 12, i * 7 + 3);
                Glo(-0.6f, 0f, z - 0.6f, 0.6f, 0.05f, z + 0.6f, CrackHot);
            }
            DeadTrees(14, 8f, 17f, -50f, OpMantoZ - 20f);
            Crystals(18, 9f, 18f, 30f, OpMantoZ - 4f);
        }

        // o acampamento: fogueira, forja do Hask, bonecos e a clareira do treino
        void BuildCampGeo()
        {
            Vector3 f = OpFire;
            for (int i = 0; i < 10; i++)
            {
                float a = i / 10f * Mathf.PI * 2f;
                SolC(f.x + Mathf.Cos(a) * 1.1f, f.z + Mathf.Sin(a) * 1.1f, 0.28f, 0.28f, 0f, 0.3f, Jit(StoneA, 0.05f));
            }
            Dec(f.x - 0.7f, 0f, f.z - 0.7f, f.x + 0.7f, 0.06f, f.z + 0.7f, OC("2a2026"));
            Glo(f.x - 0.35f, 0.06f, f.z - 0.35f, f.x + 0.35f, 0.16f, f.z + 0.35f, OC("ff8a3a"));
            for (int i = 0; i < 4; i++)
            {
                float a = i / 4f * Mathf.PI * 2f + 0.4f;
                float lx = f.x + Mathf.Cos(a) * 3f, lz = f.z + Mathf.Sin(a) * 3f;
                SolC(lx, lz, Mathf.Abs(Mathf.Cos(a)) * 0.9f + 0.25f, Mathf.Abs(Mathf.Sin(a)) * 0.9f + 0.25f, 0f, 0.45f, Jit(OC("5a3e24"), 0.04f));
            }
            Vector3 g = OpForge;
            SolC(g.x, g.z, 0.5f, 0.3f, 0f, 0.75f, OC("3a3440"));
            SolC(g.x, g.z, 0.7f, 0.35f, 0.75f, 0.95f, OC("47382a"));
            SolC(g.x + 1.8f, g.z, 0.8f, 0.8f, 0f, 1f, StoneB);
            Glo(g.x + 1.4f, 1f, g.z - 0.4f, g.x + 2.2f, 1.08f, g.z + 0.4f, OC("ff6a2a"));
            Vector3 y = OpYard;
            for (float x = -6f; x <= 6f; x += 1.5f)
            {
                SolC(y.x + x, y.z - 5f, 0.12f, 0.12f, 0f, 1.1f, OC("6a4a2a"));
                SolC(y.x + x, y.z + 3f, 0.12f, 0.12f, 0f, 1.1f, OC("6a4a2a"));
            }
            Dec(y.x - 6f, 0.8f, y.z - 5.05f, y.x + 6f, 0.9f, y.z - 4.95f, OC("7a5432"));
            Dec(y.x - 6f, 0.8f, y.z + 2.95f, y.x + 6f, 0.9f, y.z + 3.05f, OC("7a5432"));
            Vector3 t = OpTrain;
            for (int i = 0; i < 16; i++)
            {
                float a = i / 16f * Mathf.PI * 2f;
                DecC(t.x + Mathf.Cos(a) * 9f, t.z + Mathf.Sin(a) * 9f, 0.6f, 0.6f, 0f, 0.04f, Jit(StoneB, 0.04f));
            }
            Crystals(4, 6f, 9f, t.z - 6f, t.z + 6f);
        }

        // a praça arruinada onde Toren, corrompido, enfrenta o herói
        void BuildPlazaGeo()
        {
            Vector3 p = OpPlaza;
            for (float x = -12f; x < 12f; x += 2f)
                for (float z = -12f; z < 12f; z += 2f)
                {
                    if (x * x + z * z > 144f) continue;
                    Dec(p.x + x + 0.05f, 0f, p.z + z + 0.05f, p.x + x + 1.95f, Rf(0.02f, 0.08f), p.z + z + 1.95f, Jit(StoneA, 0.04f));
                }
            for (int i = 0; i < 8; i++)
            {
                float a = i / 8f * Mathf.PI * 2f + 0.2f;
                float cx = p.x + Mathf.Cos(a) * 13f, cz = p.z + Mathf.Sin(a) * 13f;
                float h = i % 3 == 0 ? Rf(1.5f, 3f) : Rf(5f, 8f);
                SolC(cx, cz, 0.7f, 0.7f, 0f, 0.5f, StoneB);
                SolC(cx, cz, 0.5f, 0.5f, 0.5f, h, Jit(StoneA, 0.05f));
                if (h > 4f) DecC(cx, cz, 0.75f, 0.75f, h, h + 0.4f, StoneB);
                else DecC(cx + 1.2f, cz + 0.4f, 0.5f, 0.3f, 0f, 0.5f, Jit(StoneA, 0.05f));
            }
            CrackLine(p.x - 5f, p.z, 1f, 12, 11);
            Glo(p.x - 0.8f, 0.02f, p.z - 0.8f, p.x + 0.8f, 0.1f, p.z + 0.8f, CrackHot);
        }

        // além do Manto: as colinas verdes de Drazyg e a silhueta da Árvore Mãe
        void BuildFarDrazyg()
        {
            float z0 = OpMantoZ + 8f;
            for (float z = z0; z < ReviveWait; z += 8f)
                for (float x = -72f; x < 72f; x += 8f)
                {
                    float h = Mathf.Max(0f, Mathf.Sin(x * 0.05f + z * 0.02f) * 3f + (z - z0) * 0.02f);
                    Color c = Jit(ogR.NextDouble() < 0.5 ? OC("4f8a3a") : OC("5e9a44"), 0.04f);
                    Dec(x, -0.5f, z, x + 8f, h, z + 8f, c);
                }
            const float tz = 520f;
            Dec(-4f, 0f, tz - 4f, 4f, 70f, tz + 4f, OC("5a3e2a"));
            for (int i = 0; i < 7; i++)
            {
                float a = i / 7f * Mathf.PI * 2f, r = Rf(10f, 16f);
                float cx = Mathf.Cos(a) * r, cz = tz + Mathf.Sin(a) * r;
                Dec(cx - 12f, Rf(58f, 66f), cz - 12f, cx + 12f, Rf(78f, 90f), cz + 12f, Jit(OC("3e7a34"), 0.05f));
            }
            Glo(-1f, 60f, tz - 1f, 1f, 62f, tz + 1f, OC("fff0a0"));
        }

        // a cortina de luz do Manto, com a parede que barra a passagem até a hora da travessia
        void BuildManto()
        {
            var m = new GameObject("MantoDeLuz").transform;
            m.SetParent(dungeonRoot, false);
            m.position = OP(0f, 0f, OpMantoZ);
            for (int i = -9; i <= 9; i++)
            {
                Color c = i % 2 == 0 ? OC("9affc8") : OC("c8fff0");
                c.a = 0.55f;
                VoxelFactory.Cube(m, new Vector3(i * 2.2f, 7f, Mathf.Sin(i * 0.8f) * 0.4f), new Vector3(2.1f, 14f, 0.12f), c, true, false, false, "v", false, true);
            }
            m.gameObject.AddComponent<MantoCurtain>();
            openManto = m;
            openMantoWall = m.gameObject.AddComponent<BoxCollider>();
            openMantoWall.center = new Vector3(0f, 6f, -0.5f);
            openMantoWall.size = new Vector3(44f, 12f, 1f);
        }

        // luzes quentes do acampamento e o brilho frio do Manto
        void BuildCampLights()
        {
            openLights.Clear();
            void L(Vector3 at, Color c, float range, float inten)
            {
                var l = new GameObject("LuzAbertura").AddComponent<Light>();
                l.transform.SetParent(dungeonRoot, false);
                l.transform.position = at;
                l.type = LightType.Point; l.color = c; l.range = range; l.intensity = inten; l.shadows = LightShadows.None;
                openLights.Add(l);
            }
            L(OP(OpFire) + Vector3.up * 1.2f, OC("ffb060"), 16f, 1.8f);
            L(OP(OpForge) + new Vector3(1.8f, 1.6f, 0f), OC("ff7a3a"), 8f, 1.3f);
            L(OP(OpPlaza) + Vector3.up * 4f, CorruptPurple, 22f, 1.1f);
            L(OP(0f, 8f, OpMantoZ - 2f), OC("9affc8"), 40f, 1.6f);
        }

        // ---- a caravana em movimento (carroça com a heroína sentada em cima) ----
        bool rideOn, rideSmoothInit;
        Transform rideCart;
        Vector3 rideTo;                 // destino (o fim da trilha)
        Vector3 rideDir = Vector3.forward;
        float rideT, ridePathLen;
        Vector3 rideBase;               // ponto da carroça no chão, já amortecido
        float rideY, rideYv, ridePitch, ridePitchV;
        Vector3 rideCam, rideCamV, rideCamDir = Vector3.forward;

        Vector3 RideSide => Vector3.Cross(Vector3.up, rideDir).normalized;
        Vector3 CamCart => rideCam;
        Vector3 CamDir => rideCamDir;
        Vector3 CamSide => Vector3.Cross(Vector3.up, rideCamDir).normalized;
        Vector3 RideHead => rideCart != null ? rideCart.TransformPoint(new Vector3(0f, 3.4f, 2.05f)) : PHead;

        Vector3 RideGround(Vector3 p) => new Vector3(p.x, gen != null ? gen.Ground(p.x, p.z) : p.y, p.z);

        // nada sólido (exceto personagens e gatilhos) num raio r acima do ponto
        bool RideFree(Vector3 p, float r)
        {
            foreach (Collider c in Physics.OverlapSphere(p + Vector3.up * 1.6f, r))
                if (c != null && !(c is CharacterController) && !c.isTrigger) return false;
            return true;
        }

        // altura da carroça (média dos eixos) e inclinação (graus) no sentido dir
        float RideHeightAt(Vector3 p, Vector3 dir, out float pitch)
        {
            Vector3 d = Combat.Flat(dir).sqrMagnitude > 1e-4f ? Combat.Flat(dir).normalized : Vector3.forward;
            float front = RideGround(p + d * 1.6f).y, back = RideGround(p - d * 1.6f).y;
            pitch = -Mathf.Atan2(front - back, 3.2f) * Mathf.Rad2Deg;
            return (front + back) * 0.5f;
        }
    }
}
