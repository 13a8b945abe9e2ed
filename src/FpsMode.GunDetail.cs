using Unity.Netcode;
using Unity.Collections;
using UnityEngine;

namespace SelvaNex
{
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        private void EnsureVmFx()
        {
            if (handCam == null) return;
            if (vmFxRoot != null) return;
            vmFxRoot = new GameObject("FxDaMao").transform;
            vmFxRoot.SetParent(handCam.transform, false);
            vmFxPool.Clear();
            for (int i = 0; i < 40; i++)
            {
                var go = VoxelFactory.Cube(vmFxRoot, Vector3.zero, Vector3.one * 0.01f, Color.white, true, emissive: false, noShadows: false, name: "fx");
                go.SetActive(false);
                vmFxPool.Add(new VmFxP { t = go.transform, r = go.GetComponent<Renderer>() });
            }
            SetLayerDeep(vmFxRoot, HandLayer);
        }
        private void ClearVmFx()
        {
            if (vmFxRoot != null) Destroy(vmFxRoot.gameObject);
            vmFxRoot = null; vmFxPool.Clear(); vmDebris.Clear(); vmDebrisV.Clear(); vmDebrisT.Clear();
        }
        private void VmSpawn(Vector3 p, Vector3 v, Color c, float size, float life, float grav, float drag, bool shrink = true)
        {
            EnsureVmFx();
            VmFxP pv = null;
            for (int i = 0; i < vmFxPool.Count; i++) { if (!vmFxPool[i].on) { pv = vmFxPool[i]; break; } }
            if (pv == null) { float worst = -1; foreach (var q in vmFxPool) { float r = q.life / Mathf.Max(0.01f, q.max); if (r > worst) { worst = r; pv = q; } } }
            if (pv == null || pv.t == null) return;
            pv.on = true; pv.p = p; pv.v = v; pv.life = 0; pv.max = life; pv.size = size; pv.grav = grav; pv.drag = drag; pv.shrink = shrink;
            pv.spin = Random.Range(200f, 800f); pv.spinAx = Random.onUnitSphere;
            if (pv.r != null) pv.r.sharedMaterial = VoxelFactory.Unlit(c);
            pv.t.localPosition = p; pv.t.localRotation = Random.rotation; pv.t.localScale = Vector3.one * size;
            pv.t.gameObject.SetActive(true);
        }

        // ================================================================
        //   ARMAS PROCEDURAIS DE VERDADE (não são blocos empilhados)
        //   Tubos, anéis, porcas, cristais, volante, correia — peças de
        //   revólver reais construídas dentro da área do item. Cada
        //   arquétipo tem forma própria: mag/slide/extra/core/spin.
        // ================================================================

        // Peças de detalhe da arma por arquétipo — textura procedural leve (steam punk
        // vitoriano + fantasia retrô). main = gatilho/boca/variante-ponta; corePos/spinPos/
        // spinAxis são preenchidos e lidos depois pelo FpsMode pra animar (cilindro, tambor).
        static void GunDetail(int wid, WorldGen.MB main, WorldGen.MB mag, WorldGen.MB slide, WorldGen.MB extra, WorldGen.MB core, WorldGen.MB spin,
                              ref Vector3 corePos, ref Vector3 spinPos, ref Vector3 spinAxis)
        {
            var d = W(wid);
            Color metal = d.metal, metalDk = Color.Lerp(d.metal, Color.black, 0.45f);
            Color wood = d.wood, glow = d.glow;
            Color brass = H("d9b45a"), brassDk = H("b8894a");
            Color lensMid = Color.Lerp(glow, Color.white, 0.45f);   // lente de vidro não-emissiva
            Color boltHigh = Color.Lerp(d.metal, Color.white, 0.30f); // highlight do parafuso de magnésio

            switch (wid)
            {
                case 1: // Revólver Cronomante — bico de relógio, cadeia de bronze, lente cronométrica
                    // cano: bico octogonal de bronze no cilindro + presilha de bronze (3 camadas)
                    Octo(main, new Vector3(0f, 0.070f, 0.47f), 0.042f, 0.14f, metalDk, false);
                    for (int rg = 0; rg < 5; rg++) FBox(main, new Vector3(0f, 0.070f, 0.43f + rg * 0.026f), new Vector3(0.054f, 0.054f, 0.007f), boltHigh, false);
                    FBox(main, new Vector3(0f, 0.070f, 0.61f), new Vector3(0.032f, 0.032f, 0.05f), metalDk, false);
                    for (int nn = 0; nn < 4; nn++)
                    {
                        Quaternion qn = Quaternion.Euler(0, 0, 45f + nn * 90f);
                        FBoxR(main, new Vector3(0f, 0.070f, 0.625f) + qn * new Vector3(0f, 0.026f, 0f), new Vector3(0.012f, 0.013f, 0.05f), qn, brass, false);
                    }

                    // alça de bala superior: arco de bronze (peça 3D dedicada, não barrote)
                    FBox(main, new Vector3(0f, 0.123f, 0.1f), new Vector3(0.042f, 0.012f, 0.06f), metalDk, false);
                    for (int ss = -1; ss <= 1; ss += 2)
                    {
                        FBox(main, new Vector3(ss * 0.025f, 0.152f, 0.1f), new Vector3(0.007f, 0.05f, 0.016f), brass, false);
                        FBox(main, new Vector3(ss * 0.021f, 0.177f, 0.1f), new Vector3(0.006f, 0.006f, 0.012f), glow, true);
                    }
                    FBox(main, new Vector3(0f, 0.180f, 0.1f), new Vector3(0.056f, 0.008f, 0.016f), brass, false);
                    FBox(main, new Vector3(0f, 0.150f, 0.1f), new Vector3(0.005f, 0.005f, 0.004f), lensMid, true); // chave essência no topo

                    // flancos: dois tambores de cobre rebitados (~14 rebites)
                    for (int ss = -1; ss <= 1; ss += 2)
                    {
                        Rivets(main, new Vector3(ss * 0.036f, 0.104f, -0.03f), new Vector3(ss * 0.036f, 0.104f, 0.26f), 7, 0.008f, brassDk);
                        FBox(main, new Vector3(ss * 0.041f, 0.030f, 0.33f), new Vector3(0.004f, 0.016f, 0.17f), metalDk, false);
                    }

                    // anéis de cilindro: 2 anéis de bronze no cano
                    FBox(main, new Vector3(0f, 0.045f, 0.245f), new Vector3(0.084f, 0.076f, 0.012f), brassDk, false);
                    FBox(main, new Vector3(0f, 0.045f, 0.415f), new Vector3(0.084f, 0.076f, 0.012f), brassDk, false);

                    // lente de conjugação cyan atrás do cilindro
                    corePos = new Vector3(-0.054f, 0.070f, 0.120f);
                    Vial(main, core, corePos, 0.024f, 0.050f, 0.075f, brassDk, glow);

                    // cobre no flanco da arma (tubo de cobre): cartola + fole pendurados
                    Pipe(main, corePos + new Vector3(0, 0.012f, 0.040f), new Vector3(-0.047f, 0.088f, 0.24f), 0.011f, Copper, false);
                    Pipe(main, new Vector3(-0.047f, 0.088f, 0.24f), new Vector3(-0.027f, 0.088f, 0.36f), 0.011f, Copper, false);
                    FBox(main, new Vector3(-0.047f, 0.088f, 0.24f), new Vector3(0.016f, 0.016f, 0.016f), brassDk, false);

                    // "cilindro" (ferrugem) — ROTAÇÃO LENTA EM IDLE, dupla frequência dentro da válvula quando mira
                    spinPos = new Vector3(-0.041f, 0.030f, 0.000f);
                    spinAxis = Vector3.right;
                    Gear(spin, spinPos, 0.0220f, 0.008f, 8, brassDk, metalDk, 0);

                    // lâminas de serra no guarda-mão (cirúrgico do rooftop)
                    for (int ww = 0; ww < 3; ww++)
                    {
                        FBox(main, new Vector3(-0.033f, 0.050f, -0.11f - ww * 0.045f), new Vector3(0.004f, 0.032f, 0.006f), glow, true);
                        FBox(main, new Vector3(-0.033f, ww % 2 == 0 ? 0.062f : 0.038f, -0.125f - ww * 0.045f), new Vector3(0.004f, 0.006f, 0.024f), glow, true);
                    }
                    // guarda-mão em patchwork de couro costurado + rebites
                    FBox(main, new Vector3(0f, 0.095f, -0.19f), new Vector3(0.058f, 0.012f, 0.120f), Leather, false);
                    Rivets(main, new Vector3(-0.033f, 0.020f, -0.25f), new Vector3(-0.033f, 0.070f, -0.25f), 3, 0.007f, brassDk);

                    // CARREGADOR: cone bronze, ÂNGULO PRÓPRIO (não acompanha a arma) + cristais cyan
                    Quaternion mq = Quaternion.Euler(10f, 0, 0);
                    Vector3 mp = new Vector3(0f, -0.04f, 0.17f);
                    FBoxR(mag, mp + mq * new Vector3(0f, -0.068f, 0f), new Vector3(0.058f, 0.014f, 0.084f), mq, brassDk, false);
                    for (int kk = 0; kk < 3; kk++) FBoxR(mag, mp + mq * new Vector3(-0.027f, 0.030f - kk * 0.030f, 0f), new Vector3(0.004f, 0.008f, 0.070f), mq, boltHigh, false);
                    for (int ll = 0; ll < 4; ll++) FBoxR(mag, mp + mq * new Vector3(0.028f, 0.035f - ll * 0.025f, 0f), new Vector3(0.004f, 0.012f, 0.030f), mq, lensMid, true);
                    break;
                case 0: // Pistola Snap-Cog — correia, fole de carvalho, engrenagem de magenta
                    // câmara: correia de couro costurado (8 loops num plano XY) + minério vesicular cyan
                    for (int ii = 0; ii < 9; ii++)
                    {
                        RingZ(main, new Vector3(0f, 0.065f, 0.215f + ii * 0.022f), 0.031f - ii * 0.0016f, 0.005f, ii * 18f, ii % 2 == 0 ? brass : glow, ii % 2 != 0);
                    }

                    // TROCA A CARTOLA DO REVÓLVER POR UMA ENGRENAGEM DE CARROSSEL (ferro de carvalho)
                    // A RUNA DE ACRONTE vira uma coroa de engrenagens de latão sobreposta ao brilho da câmara.
                    spinPos = new Vector3(0, 0.065f, 0.30f);
                    spinAxis = Vector3.forward;
                    RuneRing(spin, spinPos, 0.05f, 8, brass, glow);

                    // receptor pequeno e eficiente: 2 coletores cyan/bronze de 3 fios (NÃO cano pesado)
                    for (int ii = 0; ii < 3; ii++)
                    {
                        Quaternion qc = Quaternion.Euler(0, 0, ii * 120f);
                        Pipe(main, new Vector3(0f, 0.065f, 0.41f) + qc * new Vector3(0f, 0.034f, 0), new Vector3(0f, 0.065f, 0.47f) + qc * new Vector3(0f, 0.020f, 0), 0.006f, brass, false);
                        FBox(main, new Vector3(0f, 0.065f, 0.472f) + qc * new Vector3(0f, 0.020f, 0), Vector3.one * 0.008f, glow, true);
                    }

                    // receptor plates: 2 placas de latão rebitadas (placa traseira FECHADA, sem rebite pajado)
                    FBox(main, new Vector3(0f, 0.060f, 0.19f), new Vector3(0.066f, 0.081f, 0.012f), brassDk, false);
                    FBox(main, new Vector3(0f, 0.060f, -0.025f), new Vector3(0.066f, 0.081f, 0.012f), brassDk, false);
                    for (int ii = -1; ii <= 1; ii += 2) Rivets(main, new Vector3(ii * 0.031f, 0.092f, 0f), new Vector3(ii * 0.031f, 0.092f, 0.17f), 5, 0.007f, brassDk);

                    // engrenagem do gatilho DE CARROL (latão) — FIXA
                    Gear(main, new Vector3(0.033f, 0.045f, 0.030f), 0.016f, 0.006f, 7, brassDk, metalDk, 0);

                    // frasco da lente de conjugação cyan (cocho acima da recâmara)
                    corePos = new Vector3(-0.043f, 0.058f, 0.05f);
                    Vial(main, core, corePos, 0.020f, 0.044f, 0.080f, brass, glow);
                    Pipe(main, corePos + new Vector3(0, 0.010f, 0.045f), new Vector3(-0.022f, 0.072f, 0.21f), 0.009f, Copper, false);

                    // FECHO DE ABAS (nap silver) com couro costurado — disfarçado, NÃO é "aro torto" sem sentido
                    Quaternion ca = Quaternion.Euler(12f, 0, 0);
                    for (int ii = 0; ii < 3; ii++) FBoxR(main, new Vector3(0f, -0.015f - ii * 0.028f, 0.004f - ii * 0.006f), new Vector3(0.05f, 0.009f, 0.060f), ca, Leather, false);

                    // carregador SELETOR CYAN (cilindro-tambor, diferente do Cronomante bronze)
                    for (int ii = 0; ii < 4; ii++) FBox(mag, new Vector3(-0.019f, 0f - ii * 0.030f, 0.13f), new Vector3(0.004f, 0.014f, 0.016f), lensMid, true);
                    FBox(mag, new Vector3(0f, -0.14f, 0.13f), new Vector3(0.046f, 0.014f, 0.046f), brass, false);
                    break;
                case 2: // Metralhadora de Bomba-chave — CAIXA heavyweight (bronze_crate) + cano de diâmetro
                    for (int side = -1; side <= 1; side += 2)
                    {
                        FBox(main, new Vector3(side * 0.033f, 0.080f, 0.370f), new Vector3(0.006f, 0.050f, 0.300f), metal, false);
                        for (int seam = 0; seam < 5; seam++) FBox(main, new Vector3(side * 0.0365f, 0.080f, 0.250f + seam * 0.058f), new Vector3(0.003f, 0.012f, 0.030f), glow, true);
                    }
                    // cano de diâmetro: 6 anéis + slats.
                    for (int ring = 0; ring < 6; ring++)
                        FBox(main, new Vector3(0f, 0.107f, 0.240f + ring * 0.055f), new Vector3(0.070f, 0.008f, 0.010f), metalDk, false);
                    // slat bolts (correia de latão rebitada)
                    for (int slat = 0; slat < 6; slat++)
                    {
                        Quaternion qs = Quaternion.Euler(0, 0, slat * 60f);
                        FBoxR(main, new Vector3(0f, 0.075f, 0.600f) + qs * new Vector3(0f, 0.042f, 0f), new Vector3(0.014f, 0.012f, 0.030f), qs, brassDk, false);
                    }
                    // Volante de CONJUGAÇÃO
                    spinPos = new Vector3(-0.042f, 0.062f, 0.075f);
                    spinAxis = Vector3.right;
                    Gear(spin, spinPos, 0.030f, 0.008f, W_Estilhaco, brass, metalDk, 0);
                    // carregador a broca coração bronze (a caixa heavyweight) + ranhuras vermelhas
                    corePos = new Vector3(-0.050f, 0.112f, 0.0f);
                    FBox(main, corePos + new Vector3(0f, 0f, 0.004f), new Vector3(0.042f, 0.042f, 0.014f), brassDk, false);
                    FBoxR(main, corePos + new Vector3(0f, 0f, 0.004f), new Vector3(0.042f, 0.042f, 0.0135f), Quaternion.Euler(0, 0, 45f), brassDk, false);
                    FBox(core, corePos + new Vector3(0f, 0f, -0.0045f), new Vector3(0.030f, 0.030f, 0.004f), lensMid, true);
                    // ranhura vermelha na cinta frontal do core
                    FBoxR(core, corePos + new Vector3(0.004f, 0.005f, -0.0075f), new Vector3(0.003f, 0.016f, 0.002f), Quaternion.Euler(0, 0, -35f), ShellRed, true);
                    // cabo trasero: correia que calça a munição pro feeder traseiro
                    Pipe(main, corePos + new Vector3(0.010f, -0.020f, 0.004f), new Vector3(-0.030f, 0.090f, 0.030f), 0.010f, Copper, false);
                    // flancos: cunhas bronze-punk + rebites (o "crate")
                    for (int side = -1; side <= 1; side += 2)
                        Rivets(main, new Vector3(side * 0.039f, 0.103f, -0.020f), new Vector3(side * 0.039f, 0.103f, 0.180f), 6, 0.008f, metalDk);
                    FBox(main, new Vector3(0f, 0.060f, 0.185f), new Vector3(0.080f, 0.104f, 0.010f), metalDk, false);
                    // Correia de munição com feeder lateral
                    FBox(main, new Vector3(-0.035f, 0.045f, -0.160f), new Vector3(0.004f, 0.022f, 0.150f), Leather, false);
                    for (int r = 0; r < 4; r++)
                    {
                        FBox(main, new Vector3(-0.041f, 0.047f, -0.105f - r * 0.034f), new Vector3(0.012f, 0.034f, 0.022f), ShellRed, false);
                        FBox(main, new Vector3(-0.041f, 0.027f, -0.105f - r * 0.034f), new Vector3(0.013f, 0.008f, 0.023f), brassDk, false);
                    }
                    // slide — pisca laranja
                    for (int side = -1; side <= 1; side += 2)
                        FBox(slide, new Vector3(side * 0.035f, 0.025f, 0.28f), new Vector3(0.003f, 0.010f, 0.09f), glow, true);
                    break;
                case 3: // Flintlock do Pesado — trava platina faiscando, membrane nacional no cano
                    spinPos = new Vector3(0.046f, 0.040f, -0.050f);
                    spinAxis = Vector3.right;
                    Gear(spin, spinPos, 0.028f, 0.008f, 9, brassDk, metalDk, 0);
                    Pipe(spin, spinPos + new Vector3(0.008f, 0f, 0), spinPos + new Vector3(0.008f, 0.042f, 0f), 0.008f, metalDk, false);
                    FBox(spin, spinPos + new Vector3(0.016f, 0.045f, 0f), new Vector3(0.016f, 0.014f, 0.014f), wood, false);
                    // trava flare: 2 mamilos soldados no cano (brigadeiro + flare cyan)
                    for (int side = -1; side <= 1; side += 2)
                    {
                        Gear(extra, new Vector3(side * 0.252f, 0.045f, 0.28f), 0.016f, 0.012f, 6, brassDk, metalDk, 1);
                        FBox(extra, new Vector3(side * 0.170f, 0.045f, 0.315f), new Vector3(0.006f, 0.006f, 0.020f), glow, true);
                    }
                    // agulha de fogo central + faísca exótica no tambor giratório (mag)
                    corePos = new Vector3(0f, 0.085f, 0.24f);
                    FBox(core, corePos, new Vector3(0.012f, 0.012f, 0.24f), wood, false);
                    FBoxR(core, corePos + new Vector3(0f, 0f, 0.135f), new Vector3(0.022f, 0.022f, 0.032f), Quaternion.Euler(0, 0, 45), glow, true);
                    for (int k = 0; k < 2; k++) FBoxR(core, corePos + new Vector3(0f, 0f, -0.10f), new Vector3(0.04f, 0.004f, 0.03f), Quaternion.Euler(0, 0, 45 + k * 90), H("e6c270"), false);

                    // martinete diretor — correia de couro costurado
                    FBox(main, new Vector3(-0.031f, 0.040f, 0.12f), new Vector3(0.004f, 0.010f, 0.30f), glow, true);
                    // boca squat heavyweight
                    FBox(main, new Vector3(0f, 0.040f, 0.33f), new Vector3(0.066f, 0.066f, 0.012f), brassDk, false);
                    FBox(main, new Vector3(0f, 0.040f, -0.06f), new Vector3(0.066f, 0.066f, 0.012f), brassDk, false);
                    FBox(main, new Vector3(0f, 0.080f, -0.18f), new Vector3(0.064f, 0.012f, 0.120f), Leather, false);
                    for (int side = -1; side <= 1; side += 2)
                        Rivets(main, new Vector3(side * 0.031f, 0.060f, -0.030f), new Vector3(side * 0.031f, 0.060f, 0.300f), 6, 0.007f, brassDk);
                    // placa traseira
                    FBox(main, new Vector3(0f, 0.035f, -0.265f), new Vector3(0.066f, 0.086f, 0.014f), brassDk, false);
                    break;
                case 4: // Metranca Mestra — alça, cano de diâmetro e recuo de fole (brass bore standard + ferro carved receiver)
                    Octo(main, new Vector3(0f, 0.150f, 0.12f), 0.064f, 0.22f, metalDk, false);
                    // alça do cilindro dry-barrel: well bolt de latão own 2-ring wrap
                    FBox(main, new Vector3(0f, 0.150f, 0.040f), new Vector3(0.074f, 0.074f, 0.014f), brassDk, false);
                    FBox(main, new Vector3(0f, 0.150f, 0.200f), new Vector3(0.074f, 0.074f, 0.014f), brassDk, false);
                    // cap batente logo no punho (o spin fica entra este cap e o cano)
                    FBox(main, new Vector3(0f, 0.190f, 0.120f), new Vector3(0.024f, 0.022f, 0.024f), brass, false);
                    FBox(main, new Vector3(0f, 0.203f, 0.120f), new Vector3(0.028f, 0.006f, 0.028f), metalDk, false);
                    FBox(main, new Vector3(-0.041f, 0.150f, 0.120f), new Vector3(0.022f, 0.024f, 0.024f), brass, false);
                    for (int i = 0; i < 4; i++)
                    {
                        Quaternion q = Quaternion.Euler(0, 0, 45 + i * 90);
                        FBoxR(main, new Vector3(0f, 0.150f, 0.270f) + q * new Vector3(0f, 0.027f, 0), new Vector3(0.006f, 0.006f, 0.006f), q, glow, true);
                    }
                   // volante superior seguro (topo do core) — parado se GIRA LENTO
                    spinPos = new Vector3(0f, 0.05f, 0.52f);
                    spinAxis = Vector3.forward;
                    RuneRing(spin, spinPos, 0.045f, 6, brass, glow);
                    // girder receptor — ferro carved original, mais brut earlier
                    for (int side = -1; side <= 1; side += 2)
                        FBox(main, new Vector3(-0.026f, 0.050f + side * 0.022f, 0.18f), new Vector3(0.004f, 0.004f, 0.60f), brass, false);
                    for (int prong = 0; prong < 6; prong++)
                        FBox(main, new Vector3(-0.026f, 0.050f, -0.050f + prong * 0.090f), new Vector3(0.004f, 0.030f, 0.006f), prong % 2 == 0 ? brass : glow, prong % 2 != 0);
                    // tie pipes (pro CORE do cilindro, não pro feeder)
                    for (int side = -1; side <= 1; side += 2)
                        Pipe(main, new Vector3(side * 0.016f, 0.010f, 0.42f), new Vector3(side * 0.016f, 0f, 0.16f), 0.008f, brass, false);

                    // recuador de fole (bellows) — axle own de latão por laço
                    corePos = new Vector3(-0.031f, 0.045f, -0.25f);
                    FBox(main, corePos + new Vector3(0f, 0.030f, 0f), new Vector3(0.008f, 0.008f, 0.07f), brass, false);
                    FBox(main, corePos - new Vector3(0f, 0.030f, 0f), new Vector3(0.008f, 0.008f, 0.07f), brass, false);
                    FBoxR(core, corePos, new Vector3(0.010f, 0.036f, 0.036f), Quaternion.Euler(45, 0, 0), glow, true);
                    FBox(core, corePos, new Vector3(0.012f, 0.014f, 0.05f), lensMid, true);
                    break;
                case 5: // Skipper Sussurrante — inspetor dobrado, lente de conjugação, trava do tambor
                    // martinete fold de latão ao do alça local
                    FBox(main, new Vector3(0f, 0.085f, 0.200f), new Vector3(0.046f, 0.046f, 0.026f), brassDk, false);
                    for (int ww = 0; ww < 2; ww++)
                        FBox(main, new Vector3(0f, 0.109f, 0.193f + ww * 0.014f), new Vector3(0.030f, 0.004f, 0.005f), metalDk, false);
                    FBoxR(main, new Vector3(0f, 0.108f, -0.032f), new Vector3(0.012f, 0.026f, 0.012f), Quaternion.Euler(-30, 0, 0), metalDk, false);
                    // espelho de lente dobrada no guarda-mão (cyan, não verde)
                    FBox(main, new Vector3(0f, 0.030f, 0.135f), new Vector3(0.026f, 0.020f, 0.060f), metal, false);
                    FBox(main, new Vector3(0f, 0.030f, 0.167f), new Vector3(0.016f, 0.012f, 0.004f), glow, true);
                    // ajuste dobrado (sutil, 12°)
                    Quaternion qFold = Quaternion.Euler(12, 0, 0);
                    FBoxR(main, new Vector3(-0.0195f, -0.020f, -0.006f), new Vector3(0.004f, 0.075f, 0.04f), qFold, wood, false);
                    FBoxR(main, new Vector3(-0.022f, -0.010f, -0.008f), new Vector3(0.003f, 0.016f, 0.016f), qFold * Quaternion.Euler(45, 0, 0), brass, false);
                    // trava do core (o que segura agulha retorting)
                    spinPos = new Vector3(-0.022f, 0.050f, -0.020f);
                    spinAxis = Vector3.right;
                    Gear(spin, spinPos, 0.012f, 0.005f, 6, brass, metalDk, 0);
                    // spring-blade agulha forward-raked (core)
                    corePos = new Vector3(0f, -0.072f, -0.026f);
                    FBoxR(core, corePos, new Vector3(0.022f, 0.016f, 0.022f), Quaternion.Euler(0, 45, 0), glow, true);
                    // balancin girder (mag)
                    FBox(slide, new Vector3(0f, 0.106f, 0.03f), new Vector3(0.012f, 0.004f, 0.08f), brassDk, false);
                    break;
                case 7: // Prisma de ZIP — 6 cristais por cano por OFFSET (trava cravada, giro estanque dissolvido)
                    corePos = new Vector3(0f, 0.00f, 0.550f);
                    for (int k = 0; k < 6; k++) for (int side = -1; side <= 1; side += 2)
                        FBox(core, new Vector3(side * 0.0115f, 0f, 0.270f + k * 0.1f), new Vector3(0.003f, 0.050f, 0.050f), glow, true);
                    spinPos = new Vector3(0f, 0f, 0.120f);   // mira + 3 cuts circulares localizados (sem anel, sem prisma)
                    spinAxis = Vector3.forward;
                    RuneRing(spin, spinPos, 0.075f, 6, brass, glow);
                    for (int k = 0; k < 3; k++) FBox(main, new Vector3(0f, 0f, -0.10f + k * 0.070f), new Vector3(0.04f, 0.04f, 0.012f), brassDk, false);
                    break;
                case 8: // Sintoniza (SN11) — cama cosmic de latão painted, tubo chamador, saggy poucket
                    spinPos = new Vector3(-0.070f, 0.080f, 0f);
                    spinAxis = Vector3.right;
                    Gear(spin, spinPos, 0.030f, 0.010f, 9, brassDk, metalDk, 0);
                    // tubo chamador coração: cobre bronze-chámper (mod 1/2/8) OGOSO longo atrás do gatilho
                    Pipe(main, new Vector3(0.060f, 0.060f, -0.15f), new Vector3(0.060f, 0.060f, 0.30f), 0.022f, Copper, false);
                    for (int k = 0; k < 3; k++) FBox(main, new Vector3(0.060f, 0.060f, -0.10f + k * 0.17f), new Vector3(0.030f, 0.030f, 0.012f), brassDk, false);
                    for (int k = 0; k < 5; k++) FBox(main, new Vector3(-0.057f, 0.080f, -0.18f + k * 0.13f), new Vector3(0.004f, 0.030f, 0.040f), glow, true);
                    Rivets(main, new Vector3(0f, 0.138f, -0.2f), new Vector3(0f, 0.138f, 0.4f), 8, 0.010f, brassDk);
                    corePos = new Vector3(0f, 0.080f, 0.52f);   // saggy core pommel de compliance
                    FBox(core, corePos, new Vector3(0.07f, 0.07f, 0.01f), lensMid, true);
                    break;
                case 9: // Veneno de Cogumelo — camaleão vivente no tambor
                    spinPos = new Vector3(0f, 0.065f, 0.30f);
                    spinAxis = Vector3.forward;
                    RuneRing(spin, spinPos, 0.060f, 8, brass, glow);   // velocity reservado
                    corePos = new Vector3(-0.055f, 0.060f, 0.060f);
                    Vial(main, core, corePos, 0.024f, 0.060f, 0.10f, brassDk, glow);
                    Pipe(main, corePos + new Vector3(0, 0.020f, 0.05f), new Vector3(-0.030f, 0.080f, 0.24f), 0.010f, Copper, false);
                    Pipe(main, new Vector3(0.04f, 0.10f, -0.05f), new Vector3(0.03f, 0.090f, 0.26f), 0.010f, Copper, false);
                    for (int side = -1; side <= 1; side += 2) Rivets(main, new Vector3(side * 0.039f, 0.10f, -0.07f), new Vector3(side * 0.039f, 0.10f, 0.18f), 5, 0.008f, brassDk);
                    break;
                case W_Estilhaco: // Estilhaço — volante lateral, núcleo em placa e coroa de lâminas na boca
                    spinPos = new Vector3(0.056f, 0.060f, 0.05f);
                    spinAxis = Vector3.right;
                    Gear(spin, spinPos, 0.032f, 0.008f, W_Estilhaco, brass, metalDk, 0);
                    corePos = new Vector3(-0.060f, 0.10f, 0.020f);
                    FBox(main, corePos + new Vector3(0f, 0f, 0.004f), new Vector3(0.040f, 0.040f, 0.012f), brassDk, false);
                    FBox(core, corePos + new Vector3(-0.004f, 0f, -0.004f), new Vector3(0.028f, 0.028f, 0.004f), lensMid, true);
                    for (int side = -1; side <= 1; side += 2)
                        Rivets(main, new Vector3(side * 0.051f, 0.110f, -0.050f), new Vector3(side * 0.051f, 0.110f, 0.170f), 6, 0.009f, metalDk);
                    for (int blade = 0; blade < 6; blade++)
                    {
                        Quaternion qb = Quaternion.Euler(0, 0, blade * 60f);
                        FBoxR(main, new Vector3(0f, 0.090f, 0.50f) + qb * new Vector3(0f, 0.075f, 0f), new Vector3(0.012f, 0.030f, 0.030f), qb * Quaternion.Euler(-20f, 0, 0), lensMid, true);
                    }
                    break;
                default: // wid 6 — Retroschema: cano bronze fino + núcleo duplo teal/amb
                    for (int ii = 0; ii < 4; ii++)
                        for (int side = -1; side <= 1; side += 2)
                            FBox(main, new Vector3(side * 0.0065f, 0f, 0.1f + ii * 0.045f), new Vector3(0.002f, 0.012f, 0.016f), glow, true);
                    for (int ii = 0; ii < 5; ii++)
                        FBoxR(main, new Vector3(0f, 0.022f, 0.090f + ii * 0.026f), new Vector3(0.008f, 0.010f, 0.010f), Quaternion.Euler(45, 0, 0), metal, false);
                    for (int ii = 0; ii < 3; ii++)
                        FBox(main, new Vector3(0f, 0f, -0.027f + ii * 0.026f), new Vector3(0.038f, 0.038f, 0.006f), Leather, false);
                    corePos = new Vector3(0f, 0f, -0.10f);
                    FBoxR(core, corePos, new Vector3(0.022f, 0.022f, 0.03f), Quaternion.Euler(0, 0, 45), glow, true);
                    FBox(core, corePos + new Vector3(0, 0, -0.018f), new Vector3(0.01f, 0.01f, 0.012f), lensMid, true);
                    spinAxis = Vector3.zero;
                    break;
            }
        }
    }
}
