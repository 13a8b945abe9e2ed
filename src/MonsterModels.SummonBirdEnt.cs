/*
 * Builds two procedural monster models, a winged bird and a burning tree creature, each as a
 * static method that takes a root transform and a MonsterDef and returns a CharacterModel. Each
 * method first gets a rig from Skeleton and derives its palette from d.color, d.color2 and d.fx
 * plus fixed hex colors passed to C. It then hangs parts under the rig's transforms, or under new
 * child transforms made with SmP, which must exist before parts are added to them. It ends by
 * creating spinning effect groups, adding an EmberFx component to the root and returning the
 * model.
 */
using UnityEngine;

namespace SelvaNex
{
    public static partial class MonsterModels
    {
        // ---------------------------------------------------------------
        // SUMIDOURO ALADO — pássaro preto bizarro.
        // ---------------------------------------------------------------
        static CharacterModel SumBird(Transform root, MonsterDef d)
        {
            // Later code reads M.torso, M.head, the legs and the arms without creating them, so
            // they must come from Skeleton; the wings and tail are made in this method.
            CharacterModel M = Skeleton(root, 1.3f);
            M.floatBob = 0.24f;
            Color body = d.color;
            // Lerping halfway toward transparent black halves all four channels, so body2 is
            // d.color with RGBA scaled by 0.5.
            Color body2 = Color.Lerp(d.color, new Color(0.0f, 0.0f, 0.0f, 0.0f), 0.50f);
            Color body3 = C("2a2660");                      // plumagem arroxeada
            Color body4 = C("141a36");                      // plumagem azul-preta
            Color beak = d.color2;
            Color eye = d.fx;
            Color toothC = C("eef1f8"), talonC = C("eef1f8");
            Color stickC = C("6a7894"), darkC = C("000005");
            Transform t = M.torso;
            // Every torso piece hangs under this node, so the -12 degree pitch set next tilts the
            // whole trunk together, while head, wings and tail stay on the untilted torso.
            Transform body_ = SmP(t, 0f, 0.1f, 0f, "Corpo");
            body_.localRotation = Quaternion.Euler(-12f, 0f, 0f);
            // tronco gordo e inclinado, como pássaro agourento
            Sm(body_, 0f, 0.05f, 0.12f, 0.56f, 0.56f, 0.6f, body, false);
            // The second layer differs from the first only in its numbers and the darker body2
            // color.
            Sm(body_, 0f, -0.16f, 0.02f, 0.44f, 0.24f, 0.62f, body2, false);
            // cauda quadrada de plumas eriçadas
            Sm(body_, 0f, 0.16f, -0.28f, 0.5f, 0.36f, 0.5f, body3, false);
            Sm(body_, 0f, 0.02f, -0.58f, 0.36f, 0.30f, 0.34f, body, false);
            // Six pieces come out of the two loops, one pair per row. For r = 0, 1, 2 the first
            // value is ±0.08, ±0.12, ±0.16 and the second is 0.18, 0.03, -0.12, so the pairs step
            // outward and down.
            for (int r = 0; r < 3; r++)
            {
                foreach (float side in new float[] { -1f, 1f })
                {
                    // Rows 0 and 2 take d.color lerped 35% toward transparent black, row 1 takes
                    // body2, and the last angle is side * 25 so the two sides mirror.
                    SmR(body_, side * (0.08f + r * 0.04f), 0.18f - r * 0.15f, 0.425f, 0.16f, 0.07f, 0.03f,
                        r % 2 == 0 ? Color.Lerp(d.color, new Color(0.0f, 0.0f, 0.0f, 0.0f), 0.35f) : body2, 0f, 0f, side * 25f, false);
                }
            }
            // These three pieces share the third value 0.445 and alternate last angles of -25, 20
            // and -25, with talon, beak and talon colors.
            SmR(body_, 0.03f, 0.12f, 0.445f, 0.04f, 0.16f, 0.02f, talonC, 0f, 0f, -25f, true);
            SmR(body_, -0.02f, 0f, 0.445f, 0.12f, 0.035f, 0.02f, beak, 0f, 0f, 20f, true);
            SmR(body_, 0.02f, -0.11f, 0.445f, 0.035f, 0.14f, 0.02f, talonC, 0f, 0f, -25f, true);
            // penacho de pontas eriçado no topo
            for (int q = 0; q < 4; q++)
            {
                // For q = 0 to 3 the second value drops from 0.36 to 0.30, the third steps back
                // from -0.10 to -0.58 and the fourth narrows from 0.20 to 0.14, while the color
                // alternates body4 and body.
                SmR(body_, 0f, 0.36f - q * 0.02f, -0.10f - q * 0.16f,
                    0.20f - q * 0.02f, 0.06f, 0.18f, q % 2 == 0 ? body4 : body, 10f, 0f, 0f, false);
            }
            // cabeça PEQUENA e achatada, lá na frente (pescoço quase nulo = pássaro)
            M.head.localPosition = SV(0f, 0.50f, 0.42f);
            var head = M.head;
            Sm(head, 0f, 0.04f, 0.02f, 0.34f, 0.32f, 0.38f, body, false);
            Sm(head, 0f, -0.20f, -0.04f, 0.26f, 0.22f, 0.26f, body3, false);   // papada escura
            Sm(head, 0f, 0.19f, -0.02f, 0.28f, 0.04f, 0.32f, body4, false);    // crista arroxeada no topo
            // BICO largo e potente
            Sm(head, 0f, 0.0f, 0.29f, 0.13f, 0.11f, 0.2f, toothC, false);
            Sm(head, 0f, -0.05f, 0.41f, 0.08f, 0.12f, 0.06f, toothC, false);
            Sm(head, 0f, -0.10f, 0.42f, 0.05f, 0.04f, 0.04f, stickC, false);   // ponta cinza
            Sm(head, 0f, -0.08f, 0.27f, 0.10f, 0.05f, 0.16f, stickC, false);   // queixo cinza
            // This last beak piece and the eye pieces below pass true as the final argument, as do
            // the glowing tips elsewhere, while the plain body parts pass false.
            Sm(head, 0f, 0.065f, 0.30f, 0.02f, 0.015f, 0.16f, beak, true); // intersecção do bico
            // olhinhos BEM na frente, separados
            foreach (float s in new float[] { -1f, 1f })
            {
                // s is -1 then 1, so each eye piece is mirrored by the sign of its first value
                // and, where given, its rotation angles.
                Sm(head, s * 0.172f, 0.06f, 0.10f, 0.02f, 0.06f, 0.09f, beak, true);
                Sm(head, s * 0.183f, 0.065f, 0.12f, 0.01f, 0.03f, 0.03f, talonC, true);
                SmR(head, s * 0.175f, 0.075f, -0.04f, 0.015f, 0.025f, 0.20f, d.fx, 10f, 0f, 0f, true);
                // ceja escura feroz + penacho lateral escuro
                SmR(head, s * 0.13f, 0.14f, 0.13f, 0.12f, 0.04f, 0.14f, body4, 0f, s * 10f, s * -20f, false);
                SmR(head, s * 0.17f, -0.06f, -0.08f, 0.06f, 0.16f, 0.20f, body2, 20f, 0f, s * 15f, false);
            }
            // crista dourada espetada no topo
            for (int i = 0; i < 3; i++)
            {
                // o runs -1, 0, 1 and hh is 1.0 only for the middle spike, so the side spikes
                // scale their lengths to 0.75.
                float o = i - 1; float hh = i == 1 ? 1.0f : 0.75f;
                var crest = SmP(head, o * 0.07f, 0.20f, 0.02f - Mathf.Abs(o) * 0.06f, "Crista");
                // The side spikes get a pitch of -45 instead of -35 and rolls of 18 and -18,
                // fanning them away from the straight middle spike.
                crest.localRotation = Quaternion.Euler(-35f - Mathf.Abs(o) * 10f, 0f, o * -18f);
                Sm(crest, 0f, 0.05f, 0f, 0.08f, 0.10f, 0.08f, body4, false);
                SmR(crest, 0.02f, 0.16f * hh + 0.05f, 0f, 0.04f, 0.16f * hh, 0.04f, beak, 0f, 0f, -28f, true);
                SmR(crest, -0.015f, 0.30f * hh + 0.05f, 0f, 0.035f, 0.14f * hh, 0.035f, talonC, 0f, 0f, 28f, true);
                SmR(crest, 0.015f, 0.43f * hh + 0.05f, 0f, 0.025f, 0.12f * hh, 0.025f, beak, 0f, 0f, -28f, true);
            }
            // asas enormes de morcego dobradas
            M.wingL = SmP(t, -0.24f, 0.32f, -0.05f, "WingL");
            M.wingR = SmP(t, 0.24f, 0.32f, -0.05f, "WingR");
            foreach (Transform wing in new[] { M.wingL, M.wingR })
            {
                // s is -1 for the left wing and 1 for the right, and it signs every offset and
                // angle below so one loop body builds both mirrored wings.
                float s = wing == M.wingL ? -1f : 1f;
                // The wing's parts sit under this extra node so its yaw of s*12 and roll of s*35
                // fold the whole wing as one piece.
                var wm = SmP(wing, 0f, 0f, 0f, "Ala"); wm.localRotation = Quaternion.Euler(0f, s * 12f, s * 35f);
                // casco do bastão + articulação + braço
                Sm(wm, s * 0.34f, 0f, 0.06f, 0.70f, 0.10f, 0.30f, body, false);
                Sm(wm, s * 0.98f, 0.01f, 0.02f, 0.60f, 0.08f, 0.24f, body3, false);
                Sm(wm, s * 0.66f, 0.03f, 0.19f, 1.30f, 0.03f, 0.04f, beak, true);
                // 4 áreas de plumas escuras
                for (int q = 0; q < 4; q++)
                {
                    // For q = 0 to 3 the first value is s times 0.20, 0.42, 0.64 and 0.86, and the
                    // color alternates a 35% darkened d.color and body2.
                    Sm(wm, s * (0.20f + q * 0.22f), 0.035f, -0.12f, 0.20f, 0.05f, 0.18f,
                        q % 2 == 0 ? Color.Lerp(d.color, new Color(0, 0, 0, 0), 0.35f) : body2, false);
                }
                // dedos das garras: 4 palitos longos com ponta brilhante
                for (int f = 0; f < 4; f++)
                {
                    // For f = 0 to 3 the first value is s times 0.12, 0.28, 0.44 and 0.60, and len
                    // grows from 0.42 to 0.54.
                    float yOff = s * (0.12f + f * 0.16f);
                    float len = 0.42f + f * 0.04f;
                    Sm(wm, yOff, -0.01f, -0.10f - len * 0.5f, 0.15f, 0.035f, len, f % 2 == 0 ? body : body3, false);
                    // The tip's third value is -0.14 - len, 0.04 beyond -0.10 - len; with len 0.42
                    // the stick gets -0.31 and the tip -0.56.
                    Sm(wm, yOff, -0.005f, -0.14f - len, 0.12f, 0.04f, 0.08f, d.fx, true);
                }
                // ponta da asa: 6 plumas em leque
                for (int f = 0; f < 6; f++)
                {
                    // For f = 0 to 5 the plume nodes step out from s*0.78 to s*1.28, lengths grow
                    // from 0.5 to 0.85 and the yaw grows from -s*8 to -s*53, opening a fan.
                    float yOff = s * (0.78f + f * 0.10f);
                    float len = 0.5f + f * 0.07f;
                    var plume = SmP(wm, yOff, 0f, -0.04f, "Pena");
                    plume.localRotation = Quaternion.Euler(0f, -s * (8f + f * 9f), 0f);
                    Sm(plume, 0f, 0f, -len * 0.5f, 0.12f, 0.03f, len, f % 2 == 0 ? body3 : body, false);
                    Sm(plume, 0f, 0.005f, -len - 0.04f, 0.10f, 0.035f, 0.10f, f % 2 == 0 ? beak : talonC, true);
                }
                // rebite das garras: gancho em ângulo
                SmR(wm, s * 1.36f, 0.02f, 0.08f, 0.20f, 0.03f, 0.05f, talonC, 0f, s * 30f, 0f, true);
                SmR(wm, s * 1.48f, 0.02f, 0f, 0.16f, 0.03f, 0.04f, beak, 0f, s * -30f, 0f, true);
            }
            // cauda de plumas em leque
            M.tail = SmP(t, 0f, 0.08f, -0.72f, "Tail");
            SmR(M.tail, 0f, 0.03f, -0.20f, 0.16f, 0.06f, 0.30f, body4, -8f, 0f, 0.0f, false);
            for (int pen = 0; pen < 5; pen++)
            {
                // len peaks at the middle feather: pens 0 and 4 get 0.75, pens 1 and 3 get 0.87
                // and pen 2 gets 0.99, and the yaws are -28, -14, 0, 14 and 28.
                float len = 0.75f + (2 - Mathf.Abs(pen - 2)) * 0.12f;
                var tcp = SmP(M.tail, 0f, 0f, 0f, "PenaCauda"); tcp.localRotation = Quaternion.Euler(-8f, (pen - 2) * 14f, 0f);
                Sm(tcp, 0f, 0f, -len * 0.5f, 0.13f, 0.035f, len, pen % 2 == 0 ? body : body3, false);
                SmR(tcp, 0.03f, 0.005f, -len - 0.06f, 0.05f, 0.036f, 0.14f, talonC, 0f, 30f, 0f, true);
                SmR(tcp, -0.02f, 0.005f, -len - 0.17f, 0.05f, 0.036f, 0.12f, beak, 0f, -30f, 0f, true);
            }
            // pernas finas com dedos
            M.legL.localPosition = SV(-0.14f, -0.1f, 0.02f);
            M.legR.localPosition = SV(0.14f, -0.1f, 0.02f);
            foreach (var leg in new[] { M.legL, M.legR })
            {
                Sm(leg, 0f, -0.10f, 0f, 0.17f, 0.24f, 0.20f, body3, false);
                Sm(leg, 0f, -0.36f, 0.02f, 0.06f, 0.30f, 0.06f, stickC, false);
                Sm(leg, 0f, -0.50f, 0.04f, 0.10f, 0.05f, 0.10f, stickC, false);
                // toe runs -1, 0, 1, giving first values of -0.05, 0, 0.05 and yaws of -20, 0, 20
                // for three front toes; the piece after the loop is a single rear toe pitched -25
                // instead of 25.
                for (int toe = -1; toe <= 1; toe++)
                {
                    SmR(leg, toe * 0.05f, -0.53f, 0.10f, 0.03f, 0.03f, 0.12f, darkC, 25f, toe * 20f, 0f, false);
                    Sm(leg, toe * 0.065f, -0.565f, 0.16f, 0.02f, 0.03f, 0.03f, beak, true);
                }
                SmR(leg, 0f, -0.53f, -0.04f, 0.03f, 0.03f, 0.10f, darkC, -25f, 0f, 0f, false);
            }
            // braços curtos quase colados
            M.armL.localPosition = SV(-0.2f, 0.25f, 0.3f);
            M.armR.localPosition = SV(0.2f, 0.25f, 0.3f);
            // FAÍSCAS ao redor
            var t1 = SmP(t, 0f, 0.2f, 0f, "Faiscas");
            for (int i = 0; i < 6; i++)
            {
                // a steps by 60 degrees around a radius of 0.85, and (i % 3 - 1) * 0.25 cycles
                // -0.25, 0, 0.25 so the six sparks sit at three heights.
                float a = i / 6f * Mathf.PI * 2f;
                Sm(t1, Mathf.Cos(a) * 0.85f, (i % 3 - 1) * 0.25f, Mathf.Sin(a) * 0.85f, 0.05f, 0.05f, 0.05f, i % 2 == 0 ? talonC : beak, true);
            }
            // The spin values are set on the group node, so they apply to all six sparks together.
            SmSpin(t1, 150f, 0.1f, 3f);
            // raios
            var t2 = SmP(t, 0f, -0.2f, 0f, "Raios");
            for (int i = 0; i < 3; i++)
            {
                // Three bolt pairs sit 120 degrees apart on a radius of 1.1, offset by 0.5
                // radians, each made of two pieces with opposite 25 degree rolls.
                float a = i / 3f * Mathf.PI * 2f + 0.5f;
                float cx = Mathf.Cos(a) * 1.1f, cz = Mathf.Sin(a) * 1.1f;
                SmR(t2, cx, 0.05f, cz, 0.03f, 0.16f, 0.03f, d.fx, 0f, 0f, 25f, true);
                SmR(t2, cx + 0.03f, -0.1f, cz, 0.03f, 0.14f, 0.03f, talonC, 0f, 0f, -25f, true);
            }
            // This group gets a first spin value of -90, opposite in sign to the sparks' 150.
            SmSpin(t2, -90f, 0.12f, 2.2f);
            // The effect component goes on the root GameObject, and its color field takes the beak
            // color.
            M.root.gameObject.AddComponent<EmberFx>().color = beak;
            return M;
        }

        // ===============================================================
        // ENTRELAÇADO — arvoréu-das-labaredas.
        // ===============================================================
        static CharacterModel SumEnt(Transform root, MonsterDef d)
        {
            // Unlike SumBird, no floatBob is set on this model.
            CharacterModel M = Skeleton(root, 0.85f);
            Color wood = d.color;
            // The shade variants lerp the base colors toward black or white by fixed fractions, so
            // they all follow whatever d.color, d.color2 and d.fx the MonsterDef supplies.
            Color woodD = Color.Lerp(d.color, Color.black, 0.38f);  // madeira sombra
            Color woodL = Color.Lerp(d.color, C("a88a64"), 0.40f);
            Color bark = d.color2;
            Color barkD = Color.Lerp(d.color2, Color.black, 0.35f);
            Color barkL = Color.Lerp(d.color2, Color.white, 0.35f);
            Color fire = d.fx;
            Color fireHOT = Color.Lerp(d.fx, Color.white, 0.55f);
            Color darkC = C("04080c"), ashC = C("d89a5a"), flowerC = C("ffd0ec");
            Transform t = M.torso;
            // pernas-raiz
            M.legL.localPosition = SV(-0.28f, 0f, 0f);
            M.legR.localPosition = SV(0.28f, 0f, 0f);
            foreach (var leg in new[] { M.legL, M.legR })
            {
                // s is -1 for the left leg and 1 for the right, and it mirrors the two grain
                // strips, which use opposite signs.
                float s = leg == M.legL ? -1f : 1f;
                Sm(leg, 0f, -0.36f, 0f, 0.42f, 0.72f, 0.44f, wood, false);
                Sm(leg, s * 0.12f, -0.30f, 0.2f, 0.12f, 0.5f, 0.08f, woodD, false);
                Sm(leg, -s * 0.10f, -0.45f, -0.2f, 0.14f, 0.44f, 0.08f, woodL, false);
                // raízes expostas
                for (int q = 0; q < 4; q++)
                {
                    // Four roots sit 90 degrees apart, starting at 0.4 radians, using Sin for the
                    // first value and Cos for the third, and the same angle in degrees is passed
                    // as the middle rotation value.
                    float a = q / 4f * Mathf.PI * 2f + 0.4f;
                    SmR(leg, Mathf.Sin(a) * 0.26f, -0.78f, Mathf.Cos(a) * 0.26f + 0.04f,
                        0.13f, 0.12f, 0.42f, woodD, 22f, a * Mathf.Rad2Deg, 0f, false);
                }
                Sm(leg, 0f, -0.80f, 0.06f, 0.50f, 0.10f, 0.50f, wood, false);
                Sm(leg, s * 0.10f, -0.62f, 0.23f, 0.16f, 0.05f, 0.04f, darkC, false);
            }
            // TORSO oco, alto e magro
            Sm(t, 0f, 0.15f, 0f, 0.80f, 0.40f, 0.60f, woodD, false);
            Sm(t, 0f, 0.68f, 0f, 0.98f, 0.80f, 0.72f, wood, false);
            Sm(t, 0f, 1.14f, -0.02f, 1.20f, 0.36f, 0.78f, woodD, false);
            // rachaduras da casca
            for (int b = 0; b < 5; b++)
            {
                // Skipping b == 2 leaves four cracks at -0.4, -0.2, 0.2 and 0.4, so none is added
                // at 0 where the chest hollow sits. Heights are 0.62, 0.52, 0.62 and 0.52.
                if (b != 2)
                {
                    Sm(t, -0.4f + b * 0.2f, 0.62f + b % 2 * 0.06f, 0.37f, 0.12f, 0.62f - b % 3 * 0.1f, 0.05f,
                        b % 2 == 0 ? woodL : woodD, false);
                }
            }
            // ripas nas costas
            for (int b = 0; b < 3; b++)
            {
                Sm(t, -0.3f + b * 0.3f, 0.66f, -0.37f, 0.16f, 0.7f, 0.05f, b == 1 ? woodL : woodD, false);
            }
            // oco queimando no peito
            Sm(t, 0f, 0.80f, 0.36f, 0.30f, 0.32f, 0.04f, Hole, false);
            SmR(t, 0f, 0.80f, 0.37f, 0.16f, 0.16f, 0.04f, fire, 0f, 0f, 45f, true);
            Sm(t, 0f, 0.80f, 0.392f, 0.07f, 0.07f, 0.02f, fireHOT, true);
            // boca fendida aberta
            foreach (float s in new float[] { -1, 1 })
            {
                Sm(t, s * 0.17f, 0.80f, 0.375f, 0.05f, 0.38f, 0.04f, woodD, false);
            }
            // chamas queimando na boca
            for (int i = 0; i < 4; i++)
            {
                // s is -1 for i 0 and 1 and 1 for i 2 and 3, giving first values of -0.2, -0.32,
                // 0.2 and 0.32 with rolls signed to match.
                float s = i < 2 ? -1f : 1f;
                SmR(t, s * (0.2f + i % 2 * 0.12f), 0.42f, 0.405f, 0.025f, 0.3f, 0.02f, fire, 0f, 0f, s * 20f, true);
            }
            // queixo empalado
            Sm(t, 0.30f, 0.45f, 0.41f, 0.12f, 0.10f, 0.04f, woodD, false);
            // grandes galhos finos por cima
            Sm(t, 0f, 1.33f, -0.05f, 1.10f, 0.06f, 0.6f, darkC, false);
            Sm(t, -0.42f, 1.00f, 0.40f, 0.24f, 0.12f, 0.04f, darkC, false);
            for (int i = 0; i < 3; i++)
            {
                Sm(t, 0.500f, 0.50f + i * 0.18f, -0.100f + i * 0.100f, 0.14f - i * 0.02f, 0.04f, 0.16f, ashC, false);
            }
            // tiras/farrapos de madeira queimada balançando
            for (int i = 0; i < 2; i++)
            {
                // Here s is not a sign but the first value itself, -0.33 or 0.34, and the second
                // strip sits 0.12 lower and is 0.16 longer.
                float s = i == 0 ? -0.33f : 0.34f;
                Sm(t, s, 0.85f - i * 0.12f, 0.41f, 0.03f, 0.50f + i * 0.16f, 0.03f, barkD, false);
                Sm(t, s + 0.03f, 0.72f - i * 0.20f, 0.42f, 0.08f, 0.05f, 0.03f, barkL, false);
            }
            // ombreiras queimadas subindo
            foreach (float s in new[] { -1, 1f })
            {
                SmR(t, s * 0.50f, 1.45f, -0.12f, 0.12f, 0.6f, 0.12f, woodD, -15f, 0f, s * -32f, false);
                SmR(t, s * 0.72f, 1.62f, -0.20f, 0.08f, 0.36f, 0.08f, wood, -10f, 0f, s * -60f, false);
                Sm(t, s * 0.72f, 1.78f, -0.18f, 0.36f, 0.24f, 0.34f, bark, false);
                Sm(t, s * 0.86f, 1.70f, -0.12f, 0.24f, 0.18f, 0.24f, barkL, false);
                Sm(t, s * 0.62f, 1.90f, -0.24f, 0.20f, 0.14f, 0.20f, barkD, false);
                Sm(t, s * 0.80f, 1.86f, -0.10f, 0.06f, 0.06f, 0.06f, fire, true);
            }
            // CABEÇA
            M.head.localPosition = SV(0f, 1.42f, 0.06f);
            var head = M.head;
            Sm(head, 0f, 0.22f, 0f, 0.58f, 0.56f, 0.54f, wood, false);
            Sm(head, 0f, 0.38f, 0.24f, 0.64f, 0.12f, 0.14f, woodD, false);
            // olhos ocos
            foreach (float s in new[] { -1f, 1f })
            {
                // Each eye is three layers stepping forward from 0.265 to 0.278 to 0.285: a Hole
                // socket, a fire ring and a fireHOT pupil.
                Sm(head, s * 0.14f, 0.27f, 0.265f, 0.12f, 0.1f, 0.02f, Hole, false);
                Sm(head, s * 0.14f, 0.27f, 0.278f, 0.07f, 0.05f, 0.01f, fire, true);
                Sm(head, s * 0.14f, 0.27f, 0.285f, 0.03f, 0.025f, 0.01f, fireHOT, true);
                // sulco de superciliar
                SmR(head, s * 0.3f, 0.20f, 0.050f, 0.06f, 0.3f, 0.30f, woodD, 0f, 0f, s * 8f, false);
            }
            // nariz nodosa
            Sm(head, 0f, 0.20f, 0.300f, 0.08f, 0.14f, 0.08f, woodL, false);
            // boca em serra escancarada
            Sm(head, 0f, 0.06f, 0.27f, 0.26f, 0.07f, 0.02f, Hole, false);
            Sm(head, 0f, 0.065f, 0.283f, 0.18f, 0.02f, 0.01f, Color.Lerp(fire, Color.black, 0.35f), true);
            // Teeth sit at -0.18, -0.06, 0.06 and 0.18, and each odd tooth is 0.06 lower, 0.1
            // longer and colored barkD instead of darkC.
            for (int i = 0; i < 4; i++)
            {
                Sm(head, -0.18f + i * 0.12f, -0.06f - i % 2 * 0.060f, 0.22f, 0.08f, 0.20f + i % 2 * 0.1f, 0.06f,
                    i % 2 == 0 ? darkC : barkD, false);
            }
            // COROA: ramagem radial de galhos para fora
            for (int i = 0; i < 6; i++)
            {
                // Six branches sit 60 degrees apart, offset 0.3 radians. ga is 22 for even i and
                // 34 for odd i, and the rotation uses Cos(a)*ga and -Sin(a)*ga so each branch
                // tilts along its own angle.
                float a = i / 6f * Mathf.PI * 2f + 0.3f;
                float ca = Mathf.Sin(a) * 0.2f;
                float ta = Mathf.Cos(a) * 0.18f - 0.04f;
                float ga = 22f + i % 2 * 12f;
                SmR(head, ca, 0.62f, ta, 0.07f, 0.42f, 0.07f, i % 2 == 0 ? woodD : wood,
                    Mathf.Cos(a) * ga, 0f, -Mathf.Sin(a) * ga, false);
                // ponta de fogo acesa
                float ax = ca + Mathf.Sin(a) * 0.12f;
                float az = ta + Mathf.Cos(a) * 0.12f;
                Sm(head, ax, 0.88f + i % 2 * 0.06f, az, 0.30f, 0.20f, 0.30f, i % 3 == 0 ? barkL : bark, false);
                Sm(head, ax * 1.15f, 0.98f + i % 2 * 0.06f, az * 1.15f, 0.16f, 0.12f, 0.16f, barkD, false);
            }
            // pináculo central
            Sm(head, 0f, 1.00f, -0.02f, 0.46f, 0.26f, 0.42f, bark, false);
            Sm(head, 0.05f, 1.16f, 0f, 0.26f, 0.14f, 0.24f, barkL, false);
            for (int i = 0; i < 4; i++)
            {
                // Four sparks sit 90 degrees apart on a 0.3 by 0.28 ellipse, alternating between
                // heights of 0.90 and 1.04 and between fire and flower colors.
                float a = i / 4f * Mathf.PI * 2f;
                Sm(head, Mathf.Sin(a) * 0.3f, 0.90f + i % 2 * 0.14f, Mathf.Cos(a) * 0.28f, 0.06f, 0.06f, 0.06f,
                    i % 2 == 0 ? fire : flowerC, true);
            }

            // ---------------- ARMS ----------------
            M.armL.localPosition = SV(-0.66f, 1.14f, 0.02f);
            M.armR.localPosition = SV(0.66f, 1.14f, 0.02f);
            foreach (var arm in new[] { M.armL, M.armR })
            {
                // s mirrors the forearm pieces, but the claw fan in the inner loop is not signed
                // by s, so both hands spread the same way.
                float s = arm == M.armL ? -1f : 1f;
                Sm(arm, s * 0.04f, -0.32f, 0f, 0.36f, 0.66f, 0.38f, wood, false);
                Sm(arm, s * 0.04f, -0.10f, 0f, 0.42f, 0.20f, 0.44f, woodD, false);
                Sm(arm, s * 0.06f, -0.66f, 0.02f, 0.30f, 0.14f, 0.32f, woodD, false);
                Sm(arm, s * 0.07f, -0.96f, 0.04f, 0.40f, 0.50f, 0.42f, wood, false);
                Sm(arm, s * 0.275f, -0.92f, 0.04f, 0.04f, 0.36f, 0.10f, woodL, false);
                SmR(arm, s * 0.07f, -0.90f, 0.255f, 0.025f, 0.3f, 0.02f, fire, 0f, 0f, 12f, true);
                // mão em garra: vários galhos cruzados
                for (int i = 0; i < 4; i++)
                {
                    // off runs -1.5, -0.5, 0.5, 1.5, spreading four twigs 0.09 apart around s*0.07
                    // with rolls from -15 to 15.
                    float off = i - 1.5f;
                    SmR(arm, s * 0.07f + off * 0.09f, -1.32f, 0.12f, 0.08f, 0.38f, 0.08f, woodD, -20f, 0f, off * 10f, false);
                }
                SmR(arm, s * 0.24f, -0.50f, -0.05f, 0.06f, 0.3f, 0.06f, woodD, 0f, 0f, s * -40f, false);
                Sm(arm, s * 0.36f, -0.36f, -0.05f, 0.18f, 0.12f, 0.18f, bark, false);
            }
            // The hand transforms are placed at s*0.07 and about -1.30, matching the center and
            // height of the claw twigs built above.
            M.handL.localPosition = SV(-0.07f, -1.30f, 0.10f);
            M.handR.localPosition = SV(0.07f, -1.3f, 0.1f);
            // VAGALUMES em volta
            var t1 = SmP(t, 0f, 1f, 0f, "Vagalumes");
            for (int i = 0; i < 6; i++)
            {
                float a = i / 6f * Mathf.PI * 2f;
                // The six fireflies lie on an ellipse of 1.05 by 0.9 at heights cycling -0.35, 0,
                // 0.35, alternating fire and fireHOT.
                Sm(t1, Mathf.Cos(a) * 1.05f, (i % 3 - 1) * 0.35f, Mathf.Sin(a) * 0.9f, 0.05f, 0.05f, 0.05f,
                    i % 2 == 0 ? fire : fireHOT, true);
            }
            SmSpin(t1, 40f, 0.15f, 0.8f);
            // As in SumBird, an EmberFx component is added to the root, this time colored with
            // fire.
            M.root.gameObject.AddComponent<EmberFx>().color = fire;
            return M;
        }
    }
}
