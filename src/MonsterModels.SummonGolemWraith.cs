using UnityEngine;

namespace SelvaNex
{
    /// <summary>Rigs ilustrados para certos monstros.</summary>
    public static partial class MonsterModels
    {
        // ------------------------------------------------------------ Golem de pedra + Titã espectral
        static CharacterModel SumGolem(Transform root, MonsterDef d)
        {
            smK = 0.74f;                                     // escala reduzida do golem
            var m = Skeleton(root, 1f * smK);
            Color bod = d.color, mos = d.color2, lit = Color.Lerp(d.color, Color.white, 0.18f);
            Color drk = Color.Lerp(d.color, d.color2, 0.4f), crk = Color.Lerp(d.color2, Color.black, 0.4f);
            Color acc = C("7a7a82"), green = C("78a44e");
            Color cr = d.fx;
            Color cyan = Color.Lerp(d.fx, Color.white, 0.5f), dark = C("0c0c16"), moss = C("2c442e");
            m.legL.localPosition = SV(-.36f, 0, 0); m.legR.localPosition = SV(.36f, 0, 0);
            foreach (var leg in new[] { m.legL, m.legR })
            {
                Sm(leg, 0, -0.28f, 0, 0.50f, .50f, .52f, bod);          // coxa escurecida para sombreado
                Sm(leg, 0, -0.66f, .02f, .44f, .36f, .48f, mos);        // canela inclinada para dentro
                Sm(leg, 0, -0.92f, .08f, .58f, .18f, .70f, crk);        // pé: sola escura larga pra frente
                Sm(leg, 0, -0.50f, .02f, .54f, .06f, .56f, cr, true);   // grafia cortando a canela
                Sm(leg, 0, -0.28f, .265f, .06f, .30f, .02f, cr, true);  // grafia brilhando na coxa
                Sm(leg, .12f, -0.16f, .27f, .14f, .10f, .03f, lit);     // facetas claras na quina da coxa
                Sm(leg, -.15f, -0.82f, .33f, .20f, .06f, .14f, acc);    // aresta de pedra na quina do pé
                for (int i = -1; i <= 1; i++)
                    Sm(leg, i * 0.18f, -0.94f, 0.44f, .14f, .14f, .12f, mos);
            }
            var t = m.torso;
            Sm(t, 0, 0.32f, 0, 0.94f, 0.50f, 0.70f, mos);   // bloco inferior largo e pesado
            Sm(t, 0, 0.86f, 0, 1.44f, 0.74f, 0.98f, bod);   // torso quadrado enorme
            Sm(t, 0, 1.27f, -.12f, 1.12f, .30f, .80f, mos); // ombreira pra trás (que "carrega" o crânio)
            Sm(t, -.45f, 1.04f, .50f, .42f, .30f, .06f, lit);   // face no peito
            Sm(t, .44f, 1.05f, .50f, .44f, .26f, .06f, drk);
            Sm(t, -.42f, .66f, .50f, .46f, .26f, .06f, drk);
            Sm(t, .44f, .64f, .50f, .42f, .28f, .06f, lit);
            Sm(t, -.21f, .86f, .505f, .03f, .66f, .04f, crk);   // beirada partida da rachadura do peito (dois lados
            Sm(t, .21f, .86f, .505f, .03f, .66f, .04f, crk);    // desencontrados) e a fenda em si, partindo o centro:
            Sm(t, 0, .86f, .50f, .36f, .56f, .06f, crk);
            SmR(t, 0, .86f, .54f, .20f, .20f, .04f, cr, 0, 0, 45f, true);   // + o brilho laranja SÓ no meio, sobre a fenda
            SmR(t, 0, .86f, .565f, .10f, .10f, .03f, cyan, 0, 0, 45f, true);
            Sm(t, 0, 1.06f, .535f, .04f, .16f, .02f, cr, true);  // veios correndo pelo peito
            Sm(t, 0, .66f, .535f, .04f, .16f, .02f, cr, true);
            foreach (float s in new float[] { -1f, 1f })
                Sm(t, s * 0.36f, .86f, .535f, .30f, .035f, .02f, cr, true); // veio ladeando a fenda
            Sm(t, -.45f, 1.06f, .535f, .14f, .03f, .01f, cr, true);  // e nas placas de cima
            Sm(t, .44f, .60f, .535f, .03f, .14f, .01f, cr, true);
            Sm(t, 0, .42f, .355f, .70f, .04f, .02f, cr, true);  // cinta brilhante no bloco inferior
            Sm(t, 0, 1.43f, -.14f, 1.00f, .06f, .70f, acc); // xale/capuz de pedra caído pra trás
            Sm(t, -.3f, 1.45f, 0, .4f, .05f, .3f, green);   // musgo no capuz
            for (int i = 0; i < 3; i++) Sm(t, -.5f + i * .45f, 1.12f - (i % 2) * .08f, .51f, .08f, .26f, .03f, i % 2 == 0 ? acc : green);
            Sm(t, .24f, 1.48f, -.32f, .3f, .3f, .3f, crk); // pedra escura no ombro traseiro
            Sm(t, -.28f, 1.42f, -.30f, .24f, .34f, .24f, mos);
            foreach (float f in new[] { -1f, 1f })
            {
                // bíceps e antebraço
                Sm(t, f * .66f, 1.24f, .02f, .54f, .44f, .64f, bod);
                Sm(t, f * .66f, 1.03f, .02f, .58f, .05f, .68f, cr, true);
                SmR(t, f * .70f, 1.62f, .02f, .20f, .56f, .20f, moss, 0, 45, f * -14f);
                SmR(t, f * .70f, 1.66f, .02f, .10f, .50f, .10f, dark, 0, 45, f * -14f, true);
                // dedos de pedra longos abertos em feixe
                SmR(t, f * .88f, 1.50f, .12f, .14f, .38f, .14f, moss, 20, 45, f * -40f);
                SmR(t, f * .52f, 1.52f, -.16f, .12f, .34f, .12f, dark, -25, 45, f * -10f, true);
                SmR(t, f * .84f, 1.46f, -.18f, .10f, .26f, .10f, moss, -20, 30, f * -50f);
            }
            var h = m.head; h.localPosition = SV(0, 1.20f, .44f);
            Sm(h, 0, 0.12f, 0.02f, 0.50f, 0.40f, 0.46f, mos); // testa = BLOCO DE PEDRA: massa principal
            Sm(h, 0, 0.30f, 0.08f, 0.58f, 0.12f, 0.42f, bod); // topo sulcado
            Sm(h, 0, 0.16f, .255f, .42f, .07f, .02f, crk);    // aresta crua da massa da testa (uma lateral só,
            Sm(h, 0, 0.16f, .265f, .34f, .035f, .02f, cr, true);       // boca rasgada na pedra)
            foreach (float s in new float[] { -1f, 1f }) Sm(h, s * .12f, .165f, .278f, .08f, .05f, .01f, cyan, true); // brasa da boca
            Sm(h, 0, .33f, .30f, .10f, .06f, .02f, cr, true);            // fenda CORTANDO a testa
            Sm(h, 0, -0.04f, 0.12f, 0.44f, 0.14f, 0.36f, bod); // queixo reto
            Sm(h, 0, 0.38f, 0, 0.40f, 0.04f, 0.30f, acc);     // laje de pedra no topo
            SmR(h, .16f, .42f, -.02f, .10f, .22f, .10f, dark, 0, 45, -15f, true);
            m.armL.localPosition = SV(-.94f, 1.16f, 0); m.armR.localPosition = SV(.94f, 1.16f, 0);
            foreach (var arm in new[] { m.armL, m.armR })
            {
                float s  = arm == m.armL ? -1f : 1f;
                Sm(arm, s * .06f, -.26f, 0, .50f, .48f, .54f, bod); // ombreira
                Sm(arm, s * .06f, -.02f, 0, .42f, .05f, .46f, acc);                                        // topo de pedra
                Sm(arm, s * .08f, -.56f, 0, .40f, .18f, .44f, crk);                                       // cotovelo
                Sm(arm, s * .10f, -.86f, .04f, .56f, .50f, .60f, mos);                                    // antebraço
                Sm(arm, s * .10f, -.74f, .04f, .60f, .05f, .64f, cr, true);
                Sm(arm, s * .10f, -.92f, .345f, .05f, .30f, .02f, cr, true);
                Sm(arm, s * .10f, -1.24f, .08f, .74f, .42f, .76f, bod);                                    // pulso + mão
                for (int i = -1; i <= 1; i++) Sm(arm, s * .10f + i * .22f, -1.30f, .48f, .18f, .20f, .10f, lit); // dedos
                SmR(arm, s * .18f, -0.58f, -0.26f, .12f, .34f, .12f, dark, -50, 45, 0, true); // faixa rúnica no antebraço
            }
            m.handL.localPosition = SV(-.1f, -1.3f, .08f); m.handR.localPosition = SV(.1f, -1.3f, .08f);
            var au = SmP(t, 0, .90f, 0, "PedrasRunicas");                            // 4 pedras rúnicas
            const int nPed = 4;                                                       // em torno do corpo
            for (int i = 0; i < nPed; i++)
            {
                float ang = i / (float)nPed * Mathf.PI * 2f;
                float x = Mathf.Cos(ang) * 1.25f, z = Mathf.Sin(ang) * 1.0f;
                float y = (i % 2) * 0.3f - 0.15f;
                SmR(au, x, y, z, .22f, .30f, .10f, mos, 0, -ang * Mathf.Rad2Deg, 0);
                SmR(au, x, y, z, .08f, .16f, .12f, cr, 0, -ang * Mathf.Rad2Deg, 0, true);
            }
            SmSpin(au, 35f, .12f, 1.1f);                                             // giram devagar ao redor
            m.root.gameObject.AddComponent<EmberFx>().color = cr;
            return m;
        }

        // ------------------------------------------------- Espectro (manto fenda silhueta/vela longa)
        static CharacterModel SumWraith(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1.15f);
            m.floatBob = .30f;
            Color shr = d.color, dar = Color.Lerp(d.color, Color.black, .5f), blu = Color.Lerp(d.color, d.color2, .3f);
            Color vio = d.color2, cr = d.fx, cyan = Color.Lerp(d.fx, Color.white, .6f), bon = C("2a2238"), mid = C("0c0b16");
            var t = m.torso;
            Sm(t, 0, .3f, 0, .5f, .62f, .38f, shr);                       // busto = TRIÂNGULO que afunila pra baixo
            Sm(t, 0, .36f, .195f, .14f, .50f, .02f, dar);                 // profundidade do V do peito
            for (int i = 0; i < 4; i++) Sm(t, 0, .2f + i * .1f, .20f, .28f - i * .03f, .025f, .02f, vio, true); // vincos da barriga
            Sm(t, 0, .42f, .206f, .08f, .08f, .02f, cyan, true);           // gema do peito
            Sm(t, 0, .60f, -.02f, .70f, .14f, .46f, dar);                 // ombros EXPLODEN, caindo ao peito
            for (int i = 0; i < 6; i++)                                    // costelas de osso pelo torso, NEGRAS (sem brilho)
            {
                float a = (i / 5f - .5f) * 2.6f;
                SmR(t, Mathf.Sin(a) * .36f, .48f, Mathf.Cos(a) * .2f - .02f, .14f, .24f, .05f, i % 2 == 0 ? shr : dar, 0, a * Mathf.Rad2Deg, Mathf.Sin(a) * -12f);
            }
            Sm(t, 0, .06f, 0, .54f, .07f, .40f, blu);                     // cinto fino, gema
            for (int i = 0; i < 4; i++) SmR(t, -.2f + i * .13f, .1f + i * .03f, .21f, .07f, .04f, .03f, mid, 0, 0, 30f); // sobras de manto no cinto
            var cap = SmP(t, 0, .60f, -.22f, "Capa");
            for (int i = 0; i < 5; i++)                                    // tiras da capa
            {
                float len = .9f + (i % 3) * .25f, x = -.24f + i * .12f;
                Sm(cap, x, -len * .5f, -(i % 2) * .02f, .13f, len, .03f, i % 2 == 0 ? shr : dar);
                Sm(cap, x, -len - .04f, 0, .07f, .1f, .025f, Color.Lerp(blu, cr, .5f), true);
            }
            cap.gameObject.AddComponent<CapeSway>();
            Sm(m.hips, 0, -.32f, 0, .38f, .62f, .30f, dar);               // quadril escuro
            for (int i = 0; i < 9; i++)                                    // BARBATANAS: tiras longas recuadas pra trás, vazias no meio
            {
                float an = i / 9f * Mathf.PI * 2f, len = .6f + (i % 3) * .24f;
                float x = Mathf.Cos(an) * .21f, z = Mathf.Sin(an) * .16f;
                SmR(m.hips, x, -len * .5f, z, .14f, len, .05f, i % 2 == 0 ? shr : blu, 0, -an * Mathf.Rad2Deg + 90f);
                Sm(m.hips, x * 1.05f, -len - .05f, z * 1.05f, .07f, .1f, .04f, Color.Lerp(vio, dar, .3f), true);
            }
            var mi = SmP(m.hips, 0, -1.0f, 0, "Nevoa");                    // nevoão na virilha, tufando baixo
            for (int i = 0; i < 6; i++) { float a = i / 6f * Mathf.PI * 2f; Sm(mi, Mathf.Cos(a) * .35f, (i % 2) * .1f, Mathf.Sin(a) * .35f, .12f, .06f, .12f, i % 2 == 0 ? cr : blu, true); }
            SmSpin(mi, 90f, .06f, 2f);
            var h = m.head; h.localPosition = SV(0, .74f, .04f);
            Sm(h, 0, .04f, -.04f, .48f, .48f, .48f, shr);                 // crânio/casulo
            Sm(h, 0, .3f, -.15f, .26f, .18f, .26f, shr);                  // abóbada
            SmR(h, 0, .40f, -.30f, .12f, .14f, .14f, dar, -30);            // nuca enfiada num capuz
            Sm(h, 0, .27f, .19f, .44f, .08f, .06f, dar);                  // VIZEIRA: 2 tiras negras
            foreach (float s in new[] { -1f, 1f })
                Sm(h, s * .2f, .02f, .19f, .06f, .46f, .06f, dar);        // montantes da vizeira — TODA negra,
                                                                           // só um corte fino onde um olho se abre
            Sm(h, 0, 0, .20f, .34f, .36f, .02f, Hole);                    // vão do olho = ÚNICO ponto de luz do rosto
            foreach (float s in new[] { -1f, 1f })
            {
                SmR(h, s * .08f, .06f, .215f, .08f, .04f, .01f, cr, 0, 0, s * -15, true); // o olho em si, emendado
                Sm(h, s * .08f, .06f, .222f, .03f, .025f, .01f, cyan, true);    // ponto quente do olho
                SmR(h, s * .13f, .10f, .215f, .06f, .015f, .01f, vio, 0, 0, s * -30, true); // sobrancelha/fio
            }
            Sm(h, 0, -.10f, .215f, .08f, .12f, .01f, Color.Lerp(cr, Color.white, .3f), true); // faixa de calor debaixo da vizeira
            m.armL.localPosition = SV(-.32f, .52f, 0); m.armR.localPosition = SV(.32f, .52f, 0);
            foreach (var arm in new[] { m.armL, m.armR })
            {
                float s = arm == m.armL ? -1 : 1f;
                Sm(arm, 0, -.16f, 0, .16f, .34f, .16f, shr);              // ombro DISSOLVIDO, só faixa curta
                Sm(arm, 0, -.38f, 0, .22f, .12f, .22f, dar);              // cotovelo
                SmR(arm, s * .06f, -.50f, -.04f, .08f, .22f, .04f, shr, 0, 0, s * 12);
                Sm(arm, 0, -.52f, 0, .06f, .26f, .06f, Color.Lerp(vio, Color.white, .2f), true);
            }
            m.handL.localPosition = SV(0, -.66f, 0); m.handR.localPosition = SV(0, -.66f, 0);
            foreach (var hd in new[] { m.handL, m.handR })                 // BRAÇOS-GARRAS: 4 traços escuros + ponta em brasa
                for (int i = 0; i < 4; i++)
                {
                    float a = i - 1.5f, lat = a * .045f;
                    SmR(hd, lat, -.10f, .03f, .03f, .22f, .03f, bon, -15, 0, a * 10);
                    SmR(hd, lat * 1.3f, -.28f, .10f, .022f, .18f, .022f, cr, -40, 0, a * 14, true);
                }
            var al = SmP(t, 0, .35f, 0, "Almas");                          // 3 almas translúcidas em giro lateral
            for (int i = 0; i < 3; i++) { float a = i / 3f * Mathf.PI * 2f, y = (i - 1) * .15f; Sm(al, Mathf.Cos(a) * .7f, y, Mathf.Sin(a) * .7f, .1f, .1f, .1f, cr, true); Sm(al, Mathf.Cos(a + .3f) * .7f, y, Mathf.Sin(a + .3f) * .7f, .06f, .06f, .06f, vio, true); }
            SmSpin(al, -120f, .08f, 1.6f);
            m.root.gameObject.AddComponent<EmberFx>().color = cr;
            return m;
        }

        // -------------------------------------------------- Lobo Alfa (pose grounded no quadril/coxa final)
        static CharacterModel SumWolf(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 1.1f);
            Color gry = d.color, dar = d.color2, lit = Color.Lerp(d.color, d.color2, .35f);
            Color cr = d.fx, cyan = Color.Lerp(d.fx, Color.white, .6f), tan = C("8a8478"), ivo = C("ddd6c6"), eye = C("101828");

            var t = m.torso;   // pelve/torso baixos, posição de caça adiantada
            Sm(t, 0, .08f, .4f, .6f, .68f, .66f, gry);              // tórax largo e curto
            Sm(t, 0, .32f, .3f, .5f, .3f, .5f, lit);                // peitoral alto projetado
            Sm(t, 0, .02f, -.22f, .44f, .48f, .62f, lit);           // quadril pra trás
            Sm(t, 0, .05f, -.62f, .5f, .54f, .4f, gry);             // anca larga robusta
            Sm(t, 0, -.20f, -.12f, .34f, .10f, .74f, tan);          // barriga pálida
            foreach (float s in new[] { -1f, 1f })
            {
                for (int i = 0; i < 3; i++) SmR(t, s * .225f, .06f, -.06f - i * .15f, .02f, .34f, .05f, dar, -20);  // listras
                SmR(t, s * .305f, .12f, .42f, .02f, .4f, .03f, cr, 25, 0, 0, true);   // faixa de brasa no ombro
                Sm(t, s * .255f, .12f, -.62f, .02f, .06f, .2f, cr, true);            // costela de brasa
            }
            Sm(t, 0, .265f, -.25f, .06f, .02f, .5f, cr, true);               // fenda de brasa no dorso
            Sm(t, 0, .2f, .72f, .72f, .56f, .28f, gry);                      // cabeça e focinho como massa baixa
            Sm(t, 0, -.14f, .8f, .46f, .3f, .22f, tan);                      // queixo pálido
            for (int i = 0; i < 3; i++) SmR(t, (i - 1) * .12f, -.34f, .8f, .1f, .2f, .08f, tan, -20, 0, (i - 1) * 15);  // dentes sob a boca
            for (int i = 0; i < 9; i++)                                       // cauda densa arqueada pra DIANTE
            {
                float z = .8f - i * .16f; float y = z > .1f ? .5f : .33f;
                float len = (z > .1f ? .30f : .18f) - i * .008f;
                float x = i % 2 == 0 ? .05f : -.05f;
                SmR(t, x, y + len * .3f, z - .05f, .08f, len, .08f, i % 3 == 0 ? dar : lit, -55, 0, i % 2 == 0 ? -10 : 10);
                Sm(t, x, y + len * .55f, z - .05f - len * .4f, .04f, .04f, .06f, cr, true);   // ponta de brasa
            }

            foreach (float s in new[] { -1f, 1f })                            // orelhas altas inclinadas pra frente
            {
                for (int i = 0; i < 3; i++)
                    SmR(t, s * (.34f + i * .02f), .28f - i * .14f, .7f - i * .04f, .06f, .26f, .08f, i == 1 ? dar : lit, -40, 0, s * -(50f + i * 15));
            }

            var h = m.head; h.localPosition = SV(0f, .40f, .95f);
            Sm(h, 0, .08f, .04f, .42f, .36f, .42f, gry);              // crânio alto
            Sm(h, 0, .22f, 0, .34f, .08f, .34f, lit);                 // testa sulcada
            Sm(h, 0, .04f, .38f, .24f, .13f, .36f, lit);              // focinho longo baixo
            Sm(h, 0, .11f, .32f, .14f, .05f, .22f, dar);              // ponte do focinho
            Sm(h, 0, .07f, .565f, .10f, .07f, .03f, eye);             // nariz negro largo
            Sm(h, 0, .18f, .22f, .04f, .03f, .10f, cr, true);         // cicatriz de brasa no focinho

            foreach (float s in new[] { -1f, 1f })
            {
                SmR(h, s * .13f, .32f, -.06f, .10f, .24f, .06f, lit, -20, 0, s * -14);        // orelha alta inclinada
                SmR(h, s * .15f, .44f, -.10f, .05f, .08f, .04f, cr, -20, 0, s * -14, true);   // orelha quente
                SmR(h, s * .22f,  0f, -.02f, .08f, .20f, .12f, gry,  0, s * 20, s * 35);     // osso zigomático (sobrancelha alta)
                SmR(h, s * .24f, .12f, -.06f, .06f, .16f, .10f, tan,  0, s * 25, s * 50);     // pálpebra superior
                SmR(h, s * .10f, .14f, .255f, .08f, .03f, .02f, cr, 0,0, s * -15, true);      // olho em si
                Sm(h, s * .10f, .14f, .268f, .03f, .02f, .01f, cyan, true);                     // centelha
                SmR(h, s * .18f, .18f, .2f, .12f, .015f, .015f, cr, 0, s * 40, s * -20, true); // brasa do olho
                Sm(h, s * .07f, -.06f, .5f, .025f, .07f, .025f, ivo, false);  // presa canina no lábio
            }

            var jw = SmP(h, 0, -.05f, .22f, "Jaw");                // queixo articulado
            Sm(jw, 0, -.03f, .14f, .22f, .07f, .32f, lit);
            Sm(jw, 0, 0f, .14f, .16f, .015f, .26f, cr, true);     // brasa de boca aberta
            foreach (float s in new[] { -1f, 1f })
                Sm(jw, s * .075f, .02f, .26f, .02f, .05f, .02f, ivo, false);
            Sm(jw, 0, -.08f, 0, .28f, .06f, .16f, tan);           // lábio inferior pálido

            // Dianteiras baixas (pose de investida, pés quase no chão)
            m.armL.localPosition = SV(-.22f, -.21f, .5f);
            m.armR.localPosition = SV(.22f, -.21f, .5f);
            foreach (var arm in new[] { m.armL, m.armR })
            {
                Sm(arm, 0, -.18f, 0f, .18f, .44f, .22f, gry);          // úmero
                Sm(arm, 0, -.3f, 0, .20f, .03f, .24f, cr, true);       // braçadeira em brasa
                var kn = SmP(arm, 0, -.42f, .03f, "Knee");
                Sm(kn, 0, -.18f, 0f, .12f, .38f, .14f, lit);             // antebraço reto
                Sm(kn, 0, -.4f, .05f, .16f, .08f, .22f, gry);            // pata
                for (int i = -1; i <= 1; i++)
                    Sm(kn, i * .05f, -.42f, .17f, .03f, .04f, .06f, tan); // garras
                Sm(kn, 0, -.3f, -.08f, .06f, .1f, .03f, cr, true);     // faixa de brasa na canela
            }

            // Traseiras: coxa larga, joelho alto projetado pra frente, tornozelo, pata plantada
            m.legL.localPosition = SV(-.20f, 0f, -.5f);
            m.legR.localPosition = SV(.20f, 0f, -.5f);
            foreach (var leg in new[] { m.legL, m.legR })
            {
                Sm(leg, 0, -.16f, .02f, .22f, .42f, .32f, gry);            // coxa
                SmR(leg, 0, -.48f, -.08f, .13f, .32f, .15f, lit, -25);      // tendão
                var kn = SmP(leg, 0, -.66f, -.14f, "Knee");                // joelho alto DEBRUÇADO pra frente
                Sm(kn, 0, -.19f, .02f, .10f, .40f, .12f, lit);             // canela magra
                Sm(kn, 0, -.41f, .07f, .15f, .07f, .22f, gry);             // pata larga
                for (int i = -1; i <= 1; i++)
                    Sm(kn, i * .045f, -.42f, .19f, .03f, .04f, .06f, tan);  // garras
                Sm(kn, 0, -.02f, -.06f, .08f, .06f, .06f, cr, true);       // brasa do tornozelo
            }

            m.tail = SmP(t, 0, .22f, -.82f, "Tail");                       // cauda densa arqueada em gancho
            SmR(m.tail, 0, -.04f, -.16f, .16f, .16f, .36f, gry, 20);
            var tt = SmP(m.tail, 0, -.12f, -.35f, "TailTip");           // ponta da cauda em gancho pra cima
            SmR(tt, 0, -.04f, -.20f, .20f, .20f, .42f, gry, 10);
            SmR(tt, 0, -.06f, -.42f, .12f, .12f, .16f, cr, 10, 0, 0, true);  // ponta de brasa
            SmR(tt, .06f, .06f, -.16f, .05f, .14f, .05f, dar, -50, 0, -20);   // cerdas da mecha
            SmR(tt, -.06f, .06f, -.28f, .05f, .14f, .05f, dar, -50, 0, 20);

            var au = SmP(t, 0, .1f, 0, "Rastro");                  // rastro rolando (alfa antigo)
            for (int i = 0; i < 5; i++) { float a = i / 5f * Mathf.PI * 2f; Sm(au, Mathf.Cos(a) * .55f, (i % 2) * .2f, Mathf.Sin(a) * .9f, .06f, .06f, .06f, i % 2 == 0 ? cr : tan, true); }
            SmSpin(au, 70f, .08f, 1.5f);
            m.root.gameObject.AddComponent<EmberFx>().color = cr;
            return m;
        }
    }
}
