using UnityEngine;
using static SelvaNex.WorldGen;

namespace SelvaNex
{
    /// <summary>
    /// CORRIDA DE KART — traçados das rotas (gelo, catacumba, porto, encruzilhada e
    /// arena) e as dinâmicas de cada uma: pisos que caem, rachaduras, plataformas que
    /// sobem e descem, trechos torcidos, estalactites, esmagadores e fantasmas. Cada
    /// dinâmica é registrada em dynMakers e construída sobre o traçado atual.
    /// </summary>
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        void TrackIce()
        {
            W(9.5f);
            Sh(3f);
            Rails(true, true);
            Str(30f, 0f);
            Items(Here - 12f);

            Tn(60f, 50f, 0f);

            // Entrada do gelo: zona marcada e estalactites.
            float shatterStart = Here;
            Str(40f, 0f);

            Tn(-60f, 40f, 0f);

            ZoneFl(shatterStart - 6f, Here, 65);
            Icicles(shatterStart, Here, 6);

            Str(30f, 0f);
            Repair(Here - 20f, 4f);

            // Vão: sem trilhos nem acostamento, em descida; os trilhos voltam depois.
            float bridgeStart = Here;
            Rails(false, false);
            Sh(0f);
            Str(40f, -6f);
            Gap(bridgeStart + 4f, bridgeStart + 30f, 1.1f);
            Rails(true, true);
            Sh(3f);

            float trickVisitsStart = Here;
            Tn(150f, 40f, -10f);

            ZoneFl(trickVisitsStart, Here, 64);

            Items(Here - ResultsWait);
            float battleStart = Here;
            Str(50f, 0f);

            // Esmagadores no trecho reto.
            Crushers(battleStart + 8f, battleStart + 44f, 3);

            Tn(-60f, 45f, 0f);
            Bank(62f);

            float reenterStart = Here;
            Tn(120f, 45f, 0f);
            Bank(float.NaN);
            ZoneFl(reenterStart, Here, 1);
            BoostPad(reenterStart + 50f, 0f, 6f);

            // Trecho largo sem trilhos: três plataformas sobem e descem ao longo
            // do traçado.
            float plat0 = Here;
            W(13f);
            Sh(0f);
            Rails(false, false);
            Str(202.9f, 0f);
            Platforms(plat0 + 60f, plat0 + 100f, 3, 8.5f, 5f, 3.8f, 1);
            ZoneFl(plat0, plat0 + 58f, 1);
            Items(plat0 + 30f);

            W(9.5f);
            Sh(3f);
            Rails(true, true);
            ZoneFl(plat0 + 104f, plat0 + 202f, 1);

            Repair(plat0 + 150f, 0f);
            Arch(plat0 + 125f, 0f, SpeedRingR);
            Arch(plat0 + BattleTime, 3f, SpeedRingR);
            Tn(90f, 50f, 16f);
            Str(72.1f, 0f);
            Items(Here - 30f);
            Arch(Here - 55f, 0f, SpeedRingR);
            Tn(60f, 50f, 0f);
            Str(30f, 0f);
        }

        void TrackCatacomb()
        {
            W(8.5f);
            Sh(1.5f);
            Rails(true, true);

            float start = Here;

            Str(30f, 0f);
            Tn(90f, 35f, 0f);
            float mushroomStart = Here;
            Str(40f, 0f);

            // Esmagadores no primeiro trecho reto.
            Crushers(mushroomStart + 6f, mushroomStart + 36f, 3);

            float shortcutStart = Here;
            Tn(-90f, 30f, 0f);
            Tn(90f, 30f, 0f);
            float reconnect = Here;

            // Atalho pela curva em S.
            Shortcut(shortcutStart + 3f, reconnect - 3f, 1f, 1, 4.5f, false);
            // Fantasmas ao longo da curva e um pouco depois dela.
            Ghosts(shortcutStart, reconnect + 40f, 5);

            Str(40f, 0f);
            Items(Here - 20f);

            float descentStart = Here;
            Tn(BattleTime, 35f, -14f);

            // Pisos que caem no trecho reto depois da descida.
            Repair(descentStart + 60f, 0f);
            float collapseStart = Here;
            Str(35f, 0f);
            Collapse(collapseStart + 4f, collapseStart + Grav, 3);

            float finalTurn = Here;
            Tn(-90f, 30f, 0f);
            Str(70f, 0f);

            Items(Here - 35f);

            Tn(90f, 30f, GarageTime);
            float finalReconnect = Here;
            Shortcut(finalTurn + 3f, finalReconnect - 3f, -1f, 2, 4.5f, false);
            Str(40f, 0f);
            Ghosts(Here - 40f, Here, 3);

            // Anéis de velocidade no retorno e boost final.
            Arch(finalTurn + 50f, 0f, SpeedRingR);
            Tn(90f, 40f, 0f);
            BoostPad(Here - 20f, 0f, 5f);
            Str(35f, 0f);

            ZoneFl(start, Here, 64);
        }

        void TrackPort()
        {
            W(ResultsWait);
            Sh(3f);
            Rails(true, true);

            Str(60f, 0f);
            Items(Here - 20f);
            Tn(90f, 60f, 0f);
            float atelierStart = Here;
            Str(40f, 0f);
            Tn(-45f, 50f, 0f);
            ZoneFl(atelierStart, Here, 2);
            Cannons(atelierStart, Here, 3, -1f);

            // Vão sem trilhos e o galeão.
            float galleonStart = Here;
            Str(30f, 0f);
            Rails(false, false);
            Sh(0f);
            Str(40f, 0f);
            Gap(galleonStart + 30.5f, galleonStart + 44f, 1.05f);
            Galleon(galleonStart + 44f, galleonStart + 70f);
            Rails(true, true);
            Sh(3f);

            // Trecho longo com canhões.
            Tn(135f, 60f, 0f);
            Items(Here - 40f);
            float heliStart = Here;
            Str(156.7f, 0f);
            ZoneFl(heliStart, heliStart + 156.7f, 2);
            Cannons(heliStart, heliStart + 150f, 4, 1f);
            Repair(heliStart + 70f, -5f);
            Arch(heliStart + 40f, 3f, SpeedRingR);
            Arch(heliStart + 115f, -3f, SpeedRingR);

            // Trecho largo sem trilhos com plataformas de casco de navio.
            float galleon2Start = Here;
            W(13f);
            Rails(false, false);
            Sh(0f);
            Str(30f, 0f);
            Platforms(galleon2Start + 2f, galleon2Start + AfterFirst, 2, 9f, 5f, 3.6f, 2);

            W(ResultsWait);
            Rails(true, true);
            Sh(3f);
            Tn(90f, 50f, 0f);
            Items(Here - ResultsWait);
            float throughGap = Here;
            Str(182.3f, 0f);
            Collapse(throughGap + 70f, throughGap + 118f, 3);
            BoostPad(throughGap + 30f, -4f, 4f);
            BoostPad(throughGap + 30f, 4f, 4f);

            Arch(throughGap + 140f, 0f, SpeedRingR);
            Tn(90f, 55f, 0f);
            Str(40f, 0f);
        }

        void TrackCrossing()
        {
            W(9.5f);
            Sh(3f);
            Rails(true, true);

            Str(70f, 0f);
            Items(Here - 25f);
            BoostPad(30f, 0f, 5f);

            Tn(90f, 50f, 0f);
            Sh(1f);
            Str(30f, 0f);
            float firstCircleStart = Here;
            Lp(22f, 1f, 30f);
            RuneRing(firstCircleStart, 22f, 15f);
            Str(20f, 0f);
            Sh(3f);
            // Curva longa inclinada.
            float thirdCircleStart = Here;
            Bank(46f);
            Tn(BattleTime, 50f, 16f);
            Bank(float.NaN);
            Items(thirdCircleStart + 70f);
            float fractureStart = Here;
            Str(155f, 0f);
            Fractures(fractureStart + 70f, fractureStart + 120f);
            Arch(fractureStart + 35f, 0f, SpeedRingR);
            Arch(fractureStart + 140f, 0f, SpeedRingR);
            ZoneTheme(thirdCircleStart - ResultsWait, Here, 1);

            float airStart = Here;
            Tn(-90f, 45f, -4f);
            Str(40f, 0f);
            ZoneFl(airStart, Here, 1);
            Icicles(airStart + ResultsWait, Here, 4);
            ZoneTheme(airStart, Here + 4f, 2);
            Repair(Here - ResultsWait, 0f);

            // Meia-volta em descida com canhões.
            float otherCircleStart = Here;
            Tn(-180f, 50f, -12f);
            ZoneFl(otherCircleStart + ResultsWait, Here - ResultsWait, 2);
            ZoneTheme(otherCircleStart, Here, 4);
            Cannons(otherCircleStart, Here, 3, 1f);
            Items(Here - 20f);
            Str(89f, 0f);
            BoostPad(Here - 40f, -4f, 4f);
            BoostPad(Here - 40f, 4f, 4f);
            Arch(Here - 70f, 0f, SpeedRingR);
        }

        void TrackArena()
        {
            W(17f);
            Sh(0f);
            Rails(true, true);

            // Um anel único e rápido.
            Tn(360f, 58f, 0f);
            for (int i = 0; i < 6; i++)
                Items(i * 60f + 20f);
            for (int i = 0; i < 3; i++)
                Repair(i * 120f + 50f, (i & 1) == 0 ? -9f : 9f);
            for (int i = 0; i < 3; i++)
                BoostPad(i * 120f + 90f, 0f, 6f);
            for (int i = 0; i < 3; i++)
                Arch(i * 120f + 30f, (i & 1) == 0 ? 7f : -7f, SpeedRingR);
        }

        /// <summary>Pisos que caem: o trecho é dividido em linhas e colunas de pisos;
        /// em cada linha uma coluna fica aberta (openStage 99) e as outras recebem um
        /// estágio de queda.</summary>
        void Collapse(float a, float b, int cols)
        {
            dynMakers.Add(() => MakeTiles(a, b, cols, 0));
        }

        /// <summary>Rachaduras: mesmo mecanismo dos pisos que caem, em três colunas, com
        /// listras de cor e um brilho de runa no fundo.</summary>
        void Fractures(float a, float b)
        {
            dynMakers.Add(() => MakeTiles(a, b, 3, 1));
        }

        void MakeTiles(float a, float b, int cols, int mode)
        {
            float s0 = TD2S(a), s1 = TD2S(b);
            float len = s1 - s0;
            if (len < 0f) len += main.len;
            int ai = IndexAt(main, s0);
            float half = main.half[ai];
            KTiles d = new KTiles { km = this, path = main,
                s0 = s0, s1 = s1, coversRoad = true, mode = mode, cols = cols, half = half };
            d.rowLen = 4f;
            d.rows = Mathf.Max(1, Mathf.FloorToInt(len / d.rowLen));
            d.rowLen = len / d.rows;
            d.tiles = new Transform[d.rows * cols];
            d.home = new Vector3[d.rows * cols];
            d.homeUp = new Vector3[d.rows * cols];
            d.openStage = new int[d.rows * cols];
            KTheme th = zoneThemes[Mathf.Clamp((int)main.th[ai], 0, zoneThemes.Length - 1)];
            float tw = 2f * half / cols;
            /// Cada linha tem uma coluna aberta; ela começa numa coluna sorteada e
            /// anda uma coluna para um lado a cada 3 linhas: um zigue-zague fácil de ler.
            int open = (int)(tr.NextDouble() * cols);
            for (int r = 0; r < d.rows; r++)
            {
                if (r % 3 == 0)
                    open = Mathf.Clamp(open + (tr.NextDouble() < 0.5 ? -1 : 1),
                        0, cols - 1);
                for (int c = 0; c < cols; c++)
                {
                    float s = s0 + (r + 0.5f) * d.rowLen;
                    float lat = -half + (c + 0.5f) * tw;
                    Vector3 fwd, up, right;
                    Vector3 pos = PathPoint(main, s, out fwd, out up, out right)
                                  + right * lat;
                    Quaternion rot = Quaternion.LookRotation(fwd, up);
                    MB o = new MB();
                    bool strip = ((r + c) & 1) == 0;
                    /// Em rachadura as cores alternam em listras de pista; nos pisos
                    /// que caem a listra clara puxa para a cor da runa.
                    Color w = mode == 1 ? (strip ? th.road : th.road2)
                        : strip ? Color.Lerp(th.road, th.rune, 0.25f) : th.road2;
                    /// Bloco do piso, tampo e runa brilhando por baixo.
                    OBox(o, new Vector3(0, -0.4f, 0), new Vector3(tw - 0.12f, 0.8f, d.rowLen - 0.12f),
                        Quaternion.identity, Jit(w, 0.04f), false, true);
                    OBox(o, new Vector3(0, 0.01f, 0), new Vector3(tw - 0.7f, 0.04f, d.rowLen - 0.7f),
                        Quaternion.identity, A1(w * 1.08f), false, true);
                    OBox(o, new Vector3(0, -0.82f, 0), new Vector3(tw * 0.5f, NetRate, d.rowLen * 0.5f),
                        Quaternion.identity, th.rune, true, true);
                    // Em rachadura: um risco de runa no chão, em pisos alternados.
                    if (mode == 1 && (r + c) % 2 == 0)
                        OBox(o, new Vector3((float)tr.NextDouble() - 0.5f, 0.03f, 0),
                            new Vector3(0.12f, 0.03f, d.rowLen * 0.7f),
                            Quaternion.Euler(0, Rnd(-30f, 30f), 0), th.rune, true, true);
                    int ti = r * cols + c;
                    d.tiles[ti] = DynObj(mode == 1 ? "Rachadura" : "PisoPonte",
                        pos, rot, o, false);
                    d.home[ti] = pos;
                    d.homeUp[ti] = up;
                    d.openStage[ti] = c == open ? 99
                        : tr.NextDouble() < 0.45 ? 1
                        : tr.NextDouble() < 0.6 ? 2 : 99;
                }
            }

            if (mode == 1)
            {
                // Brilho no fundo da cratera: uma placa de runa 9 m abaixo do chão,
                // a cada duas linhas.
                for (int r = 0; r < d.rows; r += 2)
                {
                    Vector3 fwd, up, right;
                    Vector3 p = PathPoint(main, s0 + (r + 0.5f) * d.rowLen,
                        out fwd, out up, out right);
                    VBox(p - up * 9f, new Vector3(half * 2f + 2f, 0.5f, d.rowLen * 2f),
                        Quaternion.LookRotation(fwd, up), th.rune, true);
                }
            }
            dyns.Add(d);
        }

        /// <summary>
        /// Plataformas que sobem e descem, cada uma com a sua fase. O trecho coberto
        /// recebe a marca de chão dinâmico; look escolhe a aparência (ilha nevada,
        /// bloco de gelo ou casco de navio).
        /// </summary>
        void Platforms(float a, float b, int count, float w, float amp, float period, int look)
        {
            dynMakers.Add(() => MakePlats(a, b, count, w, amp, period, look));
        }

        void MakePlats(float a, float b, int count, float w, float amp, float period, int look)
        {
            float s0 = TD2S(a), s1 = TD2S(b);
            float len = s1 - s0;
            if (len < 0f) len += main.len;
            KPlats d = new KPlats { km = this, path = main,
                s0 = s0, s1 = s1, coversRoad = true, w = w, amp = amp, period = period };
            for (int i = 0; i < main.n; i++)
                if (d.In(main.d[i])) main.fl[i] |= 1 << 3;
            d.a = new float[count]; d.b = new float[count];
            d.phase = new float[count]; d.vis = new Transform[count];
            float lane = len / count;
            for (int j = 0; j < count; j++)
            {
                d.a[j] = j * lane + 0.6f; d.b[j] = (j + 1) * lane - 0.6f;
                d.phase[j] = j * 0.37f;
                float length = d.b[j] - d.a[j];
                MB o = new MB();
                if (look == 0)
                {
                    /// Ilha nevada: bloco com pedras soltas por baixo.
                    OBox(o, new Vector3(0, -0.5f, 0), new Vector3(w, 1f, length),
                        Quaternion.identity, H("cfe8f8"), false, true);
                    for (int s = 0; s < 6; s++)
                        OBox(o, new Vector3(Rnd(-w * 0.5f, w * 0.5f), -0.9f - Rnd(0, 0.6f),
                            Rnd(-length * 0.45f, length * 0.45f)),
                            new Vector3(Rnd(1.5f, 3f), Rnd(0.8f, 1.4f), Rnd(1.5f, 3f)),
                            Quaternion.identity, H("e6eefa"), false, true);
                    // Pista por cima, meio-fio dos dois lados com filete de runa e
                    // marcas em V no meio.
                    OBox(o, new Vector3(0, 0.03f, 0), new Vector3(w - 1.2f, 0.06f, length - 0.6f),
                        Quaternion.identity, theme.road, false, true);
                    foreach (float sx in new float[] { -1f, 1f })
                    {
                        OBox(o, new Vector3(sx * (w * 0.5f - 0.3f), 0.08f, 0),
                            new Vector3(0.6f, 0.14f, length - 0.6f),
                            Quaternion.identity, theme.curb, false, true);
                        OBox(o, new Vector3(sx * (w * 0.5f - 0.3f), 0.18f, 0),
                            new Vector3(0.18f, 0.06f, length - 0.8f),
                            Quaternion.identity, theme.rune, true, true);
                    }
                    for (int s = 0; s < 3; s++)
                        foreach (float sx in new float[] { -1f, 1f })
                            OBox(o, new Vector3(sx * 0.45f, 0.08f,
                                -length * 0.25f + s * length * 0.25f),
                                new Vector3(1.2f, NetRate, 0.3f),
                                Quaternion.Euler(0, sx * 40f, 0),
                                Color.Lerp(theme.rune, Color.white, 0.3f), true, true);
                }
                else if (look == 1)
                {
                    OBox(o, new Vector3(0, -0.7f, 0), new Vector3(w, 1.4f, length),
                        Quaternion.identity, H("bfe6ff"), false, true);
                    OBox(o, new Vector3(0, -1.8f, 0), new Vector3(w * 0.8f, 1.2f, length * 0.8f),
                        Quaternion.identity, H("8ccaf0"), false, true);
                    OBox(o, new Vector3(0, 0.02f, 0), new Vector3(w - 1f, 0.04f, length - 1f),
                        Quaternion.identity, H(""), false, true);
                }
                else
                {
                    /// Casco de navio: tábuas, vigas transversais e mourões laterais.
                    for (float s = -w * 0.5f + 0.5f; s < w * 0.5f; s++)
                        OBox(o, new Vector3(s, -0.4f, 0), new Vector3(0.9f, 0.8f, length),
                            Quaternion.identity, Jit(H(""), 0.08f), false, true);
                    OBox(o, new Vector3(0, -0.05f, -length * 0.3f),
                        new Vector3(w, 0.15f, 0.5f), Quaternion.identity, H("6a4426"), false, true);
                    OBox(o, new Vector3(0, -0.05f, length * 0.3f),
                        new Vector3(w, 0.15f, 0.5f), Quaternion.identity, H("6a4426"), false, true);
                    foreach (float sx in new float[] { -1f, 1f })
                    {
                        OBox(o, new Vector3(sx * (w * 0.5f + 0.2f), 0.4f, length * 0.35f),
                            new Vector3(0.9f, 1.1f, 0.9f), Quaternion.identity, H(""), false, true);
                        OBox(o, new Vector3(sx * (w * 0.5f + 0.2f), 0.4f, length * 0.35f),
                            new Vector3(0.95f, 0.12f, 0.95f), Quaternion.identity, H(""), false, true);
                    }
                }
                d.vis[j] = DynObj("Plataforma", Origin, Quaternion.identity, o, false);
            }
            dyns.Add(d);
        }

        /// <summary>
        /// Torção: o trecho é refeito em fatias de cerca de 3 m, cada uma com pista,
        /// muretas e runas, que giram em torno do traçado (amp, freq).
        /// </summary>
        void Twist(float a, float b, float amp, float freq)
        {
            dynMakers.Add(() => MakeTwist(a, b, amp, freq));
        }

        void MakeTwist(float a, float b, float amp, float freq)
        {
            float s0 = TD2S(a), s1 = TD2S(b);
            float len = s1 - s0;
            if (len < 0f) len += main.len;
            KTwist d = new KTwist { km = this, path = main,
                s0 = s0, s1 = s1, coversRoad = true, amp = amp, freq = freq * 0.25f };
            int count = Mathf.Max(2, Mathf.CeilToInt(len / 3f));
            float step = len / count;
            d.slices = new Transform[count]; d.sliceS = new float[count];
            d.sliceP = new Vector3[count]; d.sliceF = new Vector3[count];
            d.sliceU = new Vector3[count];
            KTheme th = zoneThemes[1];
            float hR = main.half[IndexAt(main, s0)];
            for (int i = 0; i < count; i++)
            {
                float s = s0 + (i + 0.5f) * step;
                Vector3 p, f, u, r;
                p = PathPoint(main, s, out f, out u, out r);
                MB o = new MB();
                OBox(o, new Vector3(0, -0.5f, 0), new Vector3(hR * 2, 1f, step + 0.25f),
                    Quaternion.identity, (i & 1) == 0 ? th.road : th.road2, false, true);
                OBox(o, new Vector3(0, 0.02f, 0), new Vector3(0.5f, 0.04f, step + 0.2f),
                    Quaternion.identity, th.rune, true, true);
                /// Mureta fina nas bordas.
                foreach (float sd in new float[] { -1f, 1f })
                {
                    OBox(o, new Vector3(sd * (hR + 0.45f), -0.44f, 0),
                        new Vector3(0.9f, 1.12f, step + 0.25f), Quaternion.identity,
                        (i & 1) == 0 ? th.curb : th.curb2, false, true);
                    /// Uma linha de runa por borda.
                    OBox(o, new Vector3(sd * (hR + 1f), 0.12f, 0),
                        new Vector3(0.2f, 0.24f, step + 0.2f), Quaternion.identity,
                        th.rune, true, true);
                }
                /// A cada quatro fatias, um anel de doze blocos em volta da pista.
                if (i % 4 == 0)
                    for (int q = 0; q < 12; q++)
                    {
                        float ang = q * 30f;
                        Vector3 dir = Quaternion.Euler(0, 0, ang) * Vector3.up;
                        OBox(o, dir * (hR + 3.5f), new Vector3(2.2f, 0.5f, 0.5f),
                            Quaternion.Euler(0, 0, ang + 90f), q % 2 == 0 ? th.rune : th.accent, true, true);
                    }
                d.slices[i] = DynObj("Torcao", p, Quaternion.LookRotation(f, u), o, false);
                d.sliceS[i] = s; d.sliceP[i] = p; d.sliceF[i] = f; d.sliceU[i] = u;
            }
            dyns.Add(d);
        }

        /// <summary>
        /// Estalactites: n pontos espalhados no trecho, cada um com a pedra pendurada
        /// a 9,5 m do chão e uma marca de aviso no chão (escondida até o aviso). As
        /// fases são desencontradas em FallDelay s, pra cair uma de cada vez.
        /// </summary>
        void Icicles(float a, float b, int n)
        {
            dynMakers.Add(() =>
            {
                float s0 = TD2S(a), s1 = TD2S(b);
                float len = s1 - s0;
                if (len < 0f) len += main.len;
                KIcicles d = new KIcicles { km = this, path = main,
                    s0 = s0, s1 = s1 };
                d.spot = new Vector3[n]; d.up = new Vector3[n];
                d.phase = new float[n]; d.vis = new Transform[n];
                d.mark = new Transform[n]; d.lastCycle = new int[n];
                for (int i = 0; i < n; i++)
                {
                    float s = s0 + len * (i + 0.5f) / n;
                    Vector3 fw, up, ri; 
                    Vector3 p = PathPoint(main, s, out fw, out up, out ri);
                    float half2 = main.half[IndexAt(main, s)];
                    Vector3 spot = p + ri * Rnd(-half2 * 0.7f, half2 * 0.7f);
                    d.spot[i] = spot; d.up[i] = up;
                    /// Largada de cada uma desfasada, pra um cair de cada vez.
                    d.phase[i] = i * FallDelay + Rnd(0f, 1f);
                    d.lastCycle[i] = -99;
                    /// A pedra: cônica, com a ponta brilhando.
                    MB o = new MB();
                    for (int s2 = 0; s2 < 5; s2++)
                    {
                        float rr = 1.2f - s2 * 0.2f;
                        OBox(o, new Vector3(0, s2 * 0.7f, 0), new Vector3(rr, 0.75f, rr),
                            Quaternion.Euler(0, s2 * 17f, 0),
                            Color.Lerp(H(""), H("8ad8ff"), s2 / 5f), s2 > 2, true);
                    }
                    d.vis[i] = DynObj("Estalactite", spot + up * 9.5f,
                        Quaternion.LookRotation(fw, up) * Quaternion.Euler(180, 0, 0), o, false);
                    /// O aviso: uma estrela de oito riscos no chão.
                    MB mk = new MB();
                    for (int t = 0; t < 8; t++)
                    {
                        Vector3 dd = Quaternion.Euler(0, t * 45f, 0) * Vector3.forward;
                        OBox(mk, dd * 2.2f, new Vector3(1.6f, 0.04f, 0.3f),
                            Quaternion.Euler(0, t * 45f + 90f, 0), new Color(0.4f, 0.8f, 1f), true, true);
                    }
                    d.mark[i] = DynObj("Aviso", spot + up * 0.08f,
                        Quaternion.LookRotation(fw, up), mk, true);
                    d.mark[i].gameObject.SetActive(false);
                }
                dyns.Add(d);
            });
        }

        /// <summary>
        /// Esmagadores: blocos de pedra suspensos sobre a pista, alternando de lado,
        /// presos num pórtico de duas colunas e uma viga, com a marca no chão por baixo.
        /// </summary>
        void Crushers(float a, float b, int n)
        {
            dynMakers.Add(() =>
            {
                float s0 = TD2S(a), s1 = TD2S(b);
                float len = s1 - s0;
                if (len < 0f) len += main.len;
                KCrushers d = new KCrushers { km = this, path = main,
                    s0 = s0, s1 = s1 };
                d.at = new Vector3[n]; d.up = new Vector3[n]; d.lat = new float[n];
                d.phase = new float[n]; d.wide = new float[n]; d.vis = new Transform[n];
                d.sAt = new float[n]; d.lastCycle = new int[n];
                KTheme th = theme;
                for (int i = 0; i < n; i++)
                {
                    float s = s0 + len * (i + 0.5f) / n;
                    Vector3 fw, up, ri, a0;
                    a0 = PathPoint(main, s, out fw, out up, out ri);
                    float hR = main.half[IndexAt(main, s)];
                    float side = (i & 1) == 0 ? -1f : 1f;
                    d.wide[i] = hR * 1.1f;
                    d.lat[i] = side * hR * 0.45f;
                    d.at[i] = a0 + ri * d.lat[i];
                    d.up[i] = up; d.sAt[i] = s;
                    d.phase[i] = i * 1.1f;
                    d.lastCycle[i] = -99;
                    Quaternion rot = Quaternion.LookRotation(fw, up);
                    MB o = new MB();
                    /// Bloco de pedra com dentes por baixo e uma faixa de brilho na frente.
                    bool lava = th.kind == 2;
                    Color stone = lava ? H("") : H("6a645c");
                    OBox(o, new Vector3(0, 1.2f, 0), new Vector3(d.wide[i], 2.4f, 3.2f),
                        Quaternion.identity, stone, false, true);
                    OBox(o, new Vector3(0, 0.1f, 0), new Vector3(d.wide[i] + 0.2f, 0.2f, 3.4f),
                        Quaternion.identity, A1(stone * 0.7f), false, true);
                    for (float sx = -d.wide[i] * 0.5f + 0.6f; sx < d.wide[i] * 0.5f; sx += 1.2f)
                        OBox(o, new Vector3(sx, -0.1f, 0), new Vector3(0.4f, 0.4f, 2.8f),
                            Quaternion.identity, lava ? H("") : H("3a3632"), false, true);
                    OBox(o, new Vector3(0, 1.4f, 1.62f), new Vector3(d.wide[i] * 0.5f, 0.6f, 0.06f),
                        Quaternion.identity, th.glow, true, true);
                    /// Esmagador suspenso, colunas, viga e a marca no chão.
                    d.vis[i] = DynObj("Esmagador", d.at[i] + up * 7f, rot, o, false);
                    foreach (float sd in new float[] { -1f, 1f })
                        VBox(d.at[i] + ri * (sd * (d.wide[i] * 0.5f + 0.4f)) + up * 5f,
                            new Vector3(0.5f, 10f, 0.6f), rot, A1(stone * 0.6f), false);
                    VBox(d.at[i] + up * 10.2f, new Vector3(d.wide[i] + 1.6f, 0.8f, 1f),
                        rot, A1(stone * 0.6f), false);
                    VBox(d.at[i] + up * 0.03f, new Vector3(d.wide[i], 0.05f, 3.2f),
                        rot, A1(th.road * 0.65f), false);
                }
                dyns.Add(d);
            });
        }

        /// <summary>
        /// Fantasmas espalhados pelo trecho, cada um com amplitude lateral de Drift1
        /// da meia largura, velocidade e fase sorteadas.
        /// </summary>
        void Ghosts(float a, float b, int n)
        {
            dynMakers.Add(() =>
            {
                float s0 = TD2S(a), s1 = TD2S(b);
                float len = s1 - s0;
                if (len < 0f) len += main.len;
                KGhosts d = new KGhosts { km = this, path = main,
                    s0 = s0, s1 = s1 };
                d.sAt = new float[n]; d.amp = new float[n]; d.speed = new float[n];
                d.phase = new float[n]; d.vis = new Transform[n];
                for (int i = 0; i < n; i++)
                {
                    float s = s0 + len * (i + 0.5f) / n;
                    d.sAt[i] = s;
                    d.amp[i] = main.half[IndexAt(main, s)] * Drift1;
                    d.speed[i] = Rnd(0.9f, 1.5f);
                    d.phase[i] = Rnd(0f, 6.28f);
                    // Forma de fantasma: vulto brilhando, saia, braços e olhos e boca
                    // escuros.
                    MB f = new MB();
                    Color ghost = new Color(0.55f, 1f, 0.85f);
                    OBox(f, new Vector3(0, 0.3f, 0), new Vector3(1.5f, 1.4f, 1.3f),
                        Quaternion.identity, ghost * 0.55f, true, true);
                    OBox(f, new Vector3(0, 1.1f, 0), new Vector3(1.2f, 0.6f, 1.1f),
                        Quaternion.identity, ghost * 0.6f, true, true);
                    OBox(f, new Vector3(0, -0.6f, -0.1f), new Vector3(1.3f, 0.5f, 1f),
                        Quaternion.identity, ghost * 0.4f, true, true);
                    OBox(f, new Vector3(0.1f, -1f, -0.25f), new Vector3(0.8f, 0.4f, 0.6f),
                        Quaternion.identity, ghost * 0.3f, true, true);
                    OBox(f, new Vector3(-0.3f, 0.6f, 0.66f), new Vector3(0.28f, 0.36f, 0.05f),
                        Quaternion.identity, new Color(0.02f, 0.05f, 0.05f), true, true);
                    OBox(f, new Vector3(0.3f, 0.6f, 0.66f), new Vector3(0.28f, 0.36f, 0.05f),
                        Quaternion.identity, new Color(0.02f, 0.05f, 0.05f), true, true);
                    OBox(f, new Vector3(0, 0.15f, 0.66f), new Vector3(0.36f, 0.22f, 0.05f),
                        Quaternion.identity, new Color(0.02f, 0.05f, 0.05f), true, true);
                    foreach (float sx in new float[] { -1f, 1f })
                    {
                        OBox(f, new Vector3(sx * 0.95f, 0.4f, 0.1f),
                            new Vector3(0.5f, 0.3f, 0.3f), Quaternion.Euler(0, 0, sx * -25f),
                            ghost * 0.5f, true, true);
                    }
                    d.vis[i] = DynObj("Fantasma", Origin, Quaternion.identity, f, true);
                }
                dyns.Add(d);
            });
        }
    }
}
