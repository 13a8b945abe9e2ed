using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace SelvaNex
{
    /// <summary>
    /// Aurivantus — bairros da capital de pedra dourada: lotes reservados aos marcos da cidade,
    /// casas de um andar, sobrados em degraus, casas em espiral e círculos mágicos na rua, mais
    /// os efeitos de tempo de execução (luzes, cachoeiras de luz, partículas, anel de runas) e os
    /// dois círculos mágicos que levam o jogador entre a cidade e o deserto.
    /// </summary>
    public partial class WorldMode : MonoBehaviour
    {
        void AuriDistricts()
        {
            List<Rect> occ = new List<Rect>();
            // Os marcos da cidade ficam reservados, livres de casas.
            occ.Add(new Rect(-68f, -182f, CoreHalfGap, 226f));
            occ.Add(new Rect(-48f, CorruptDonutOuter, RnSpacing, 200f));
            occ.Add(new Rect(-60f, 72f, 120f, FarCell));
            occ.Add(new Rect(72f, -90f, 46f, 56f));
            occ.Add(new Rect(-140f, -104f, 76f, RnSpacing));
            foreach (float dxs in new float[] { -1f, 1f })
                occ.Add(new Rect(dxs > 0 ? 56f : -200f, 74f, 144f, 12f));
            occ.Add(new Rect(106f, -57f, 100f, 10f));
            occ.Add(new Rect(-130f, -10f, 60f, 60f));
            occ.Add(new Rect(ExploreRadius, -10f, 60f, 60f));
            // Lotes de serviço reservados, de modo que as casas nunca os atravessam.
            occ.AddRange(AuriServiceLots);
            occ.Add(AuriAltarLot);

            List<Rect> groups = new List<Rect>();
            for (float sx = -190f; sx <= TravHubR; sx += MemR)
                for (float sz = -190f; sz <= TravHubR; sz += MemR)
            {
                float j = 4f;                                  // deslocamento leve de cada lote
                float px = sx + (AH01(sx, sz, 61) - .5f) * j;
                float pz = sz + (AH01(sx, sz, 62) - .5f) * j;
                // Metade das casas é de um andar; 30% são sobrados em degraus e 20% casas em espiral.
                int kind = AH(sx, sz, 66) % 10;
                float hw2 = 9f + AH(sx, sz, 63) % 5, hd2 = 9f + AH(sx, sz, 64) % 5;
                if (kind >= 5 && kind <= 7)                    // sobrados (30% dos lotes): mais compactos
                { hw2 = 8f + AH(sx, sz, 63) % 4; hd2 = hw2; }
                if (!AuriInside(px, pz, GalHoldZ1)) continue; // só pousa dentro da cidade
                Rect lot = new Rect(px - hw2 / 2f - 3f, pz - hd2 / 2f - 3f, hw2 + 6f, hd2 + 6f);
                if (AuriHits(occ, lot) || AuriHits(groups, lot)) continue;
                groups.Add(new Rect(px - hw2 / 2f - .5f, pz - hd2 / 2f - .5f, hw2 + 1f, hd2 + 1f));
                int hseed = AH(sx, sz, ItemBunting);
                if (kind < 5) AuriHouse(px, pz, hw2, hd2, hseed);          // casa de um andar (o comum)
                else if (kind < 8) AuriTowerHouse(px, pz, hw2, hseed);     // sobrado em degraus, com portão e letras
                else AuriSpireHouse(px, pz, hw2, hd2, hseed);              // casa em espiral de três ou quatro níveis, com agulha no alto
                if (AH(sx, sz, 67) % 3 == 0)                   // uma em cada três casas ganha um círculo mágico na rua
                {
                    Vector2 fdm = AuriFrontDir(px, pz);
                    float vmagm = (fdm.x != 0f ? hw2 : hd2) * .5f + 1.6f + 3.2f + 1.2f;
                    float cmx = px + fdm.x * vmagm, cmz = pz + fdm.y * vmagm;
                    Rect mr = new Rect(cmx - 3.2f - 2f, cmz - 3.2f - 2f, 10.4f, 10.4f);
                    if (AuriInside(cmx, cmz, 12f) && !AuriHits(occ, mr) && !AuriHits(groups, mr))
                    { groups.Add(new Rect(cmx - 3.2f - 1.5f, cmz - 3.2f - 1.5f, 9.4f, 9.4f));
                      AuriMagicCircle(cmx, cmz, 3.2f, hseed); }
                }
            }
            auriLots.AddRange(occ);
            auriLots.AddRange(groups);
        }

        static bool AuriHits(List<Rect> l, Rect r)
        { foreach (var b in l) if (b.Overlaps(r)) return true; return false; }

        // Casa de um andar: varanda, corpo de pedra, cumeeira dourada com parapeito, porta e
        // janelas na fachada e, às vezes, um relevo em degraus ou um volume sobre o telhado.
        void AuriHouse(float x, float z, float w, float d, int h)
        {
            Color[] pal = { AMarble, ASand, C("efe2c4"), ASand2, C("52575") };
            Color wallCol = pal[h % pal.Length];
            float wallH = 7f + (h >> 3) % 8;               // um pé-direito (7-14 m), sem mezaninos
            float x0 = x - w / 2f, x1 = x + w / 2f, z0 = z - d / 2f, z1 = z + d / 2f;
            float porch = .8f;
            // varanda
            AB(x0 - .4f, 0f, z0 - .4f, x1 + .4f, porch, z1 + .4f, ASandD, solid: true);
            // corpo: um andar único de parede de pedra
            AB(x0, porch, z0, x1, wallH, z1, wallCol, solid: true, frame: true);
            Color cool = wallCol * .92f; cool.a = 1f;
            AWallLines(x0, z0, x1, z1, porch, wallH - NormDmg, RuneTrigger, cool);
            // ---------- cumeeira: friso de ouro + laje de mármore + parapeito ----------
            AB(x0 - .06f, wallH - 1.05f, z0 - .06f, x1 + .06f, wallH - .8f, z1 + .06f, AGold);
            // laje do telhado e parapeito
            AB(x0 - NarrOut, wallH - .6f, z0 - NarrOut, x1 + NarrOut, wallH, z1 + NarrOut, AMarble2, solid: true, frame: false);
            AB(x0 - NarrOut, wallH, z0 - NarrOut, x1 + NarrOut, wallH + 1f, z0 + .4f, wallCol, true, frame: false);
            AB(x0 - NarrOut, wallH, z1 - .4f, x1 + NarrOut, wallH + 1f, z1 + NarrOut, wallCol, true, frame: false);
            AB(x0 - NarrOut, wallH, z0, x0 + .4f, wallH + 1f, z1, wallCol, true, frame: false);
            AB(x1 - .4f, wallH, z0, x1 + NarrOut, wallH + 1f, z1, wallCol, true, frame: false);
            // remates dourados nos cantos do parapeito
            foreach (var cn in new[] { new Vector2(x0, z0), new Vector2(x1, z0), new Vector2(x0, z1), new Vector2(x1, z1) })
                AC(cn.x, wallH + 1.5f, cn.y, .35f, .5f, .35f, AGold, false);
            // ---------- porta e janelas na fachada voltada para o centro ----------
            bool faceX = Mathf.Abs(z) > Mathf.Abs(x);
            float fs = faceX ? -Mathf.Sign(z) : -Mathf.Sign(x);                 // a fachada olha para o centro
            if (faceX)
            {
                float fz = fs > 0 ? z1 : z0;
                AB(x - 1.3f, .8f, fz - .1f, x + 1.3f, 4.2f, fz + .12f * fs, ADark);
                AB(x - 1.6f, 4.2f, fz - .1f, x + 1.6f, GalHAx1, fz + .2f * fs, AGoldD);  // verga da porta
                for (float wx = x0 + 2f; wx < x1 - 1.5f; wx += 3f)
                    if (Mathf.Abs(wx - x) > 2f) AB(wx - .5f, 3f, fz - .05f, wx + .5f, GalHAx1, fz + .1f * fs, AWin, false, .6f);
                if (wallH > 10f) // casas altas ganham uma segunda fileira de janelas
                    for (float wx = x0 + 2f; wx < x1 - 1.5f; wx += 3f)
                        AB(wx - .5f, wallH - 4f, fz - .05f, wx + .5f, wallH - 2.4f, fz + .1f * fs, AWin, false, .6f);
            }
            else
            {
                float fx = fs > 0 ? x1 : x0;
                AB(fx - .1f, .8f, z - 1.3f, fx + .12f * fs, 4.2f, z + 1.3f, ADark);
                AB(fx - .1f, 4.2f, z - 1.6f, fx + .2f * fs, GalHAx1, z + 1.6f, AGoldD);
                for (float wz = z0 + 2f; wz < z1 - 1.5f; wz += 3f)
                    if (Mathf.Abs(wz - z) > 2f) AB(fx - .05f, 3f, wz - .5f, fx + .1f * fs, GalHAx1, wz + .5f, AWin, false, .6f);
                if (wallH > 10f)
                    for (float wz = z0 + 2f; wz < z1 - 1.5f; wz += 3f)
                        AB(fx - .05f, wallH - 4f, wz - .5f, fx + .1f * fs, wallH - 2.4f, wz + .5f, AWin, false, .6f);
            }
            // ---------- relevo em degraus sobre o telhado ----------
            if (h % 3 == 0)
            {
                Color gol = h % 2 == 0 ? AGold : ATeal;
                float @base = Mathf.Min(w, d) * .32f;
                for (int k = 0; k < 4; k++)
                {
                    float r = @base * (1f - k * .24f);
                    AB(x - r, wallH + k * 1.2f, z - r, x + r, wallH + (k + 1) * 1.2f, z + r, gol, solid: true);
                }
                AC(x, wallH + KDrumZ, z, AltarStepRise, .6f, AltarStepRise, AGlow, false, 0.6f);
            }
            else if (h % 3 == 1)
            {
                // volume sobre o telhado, em vez do relevo dourado
                AB(x0 + 1f, wallH + GainLife, z0 + 1f, x0 + w * .5f, wallH + 2.8f, z0 + d * .5f,
                    h % 2 == 0 ? C("b8452a") : C("e8c47f"));
                AC(x0 + 1.2f, wallH + StageH, z0 + 1.2f, .15f, .8f, .15f, AGoldD);      // mastro da bandeira
            }
        }

        // ---------- porta em arco com ombreiras douradas e imposta de vidro-ouro no tímpano ----------
        void AuriDoor(float x, float z, float hx, float hz, Vector2 fd, float y0)
        {
            if (fd.y != 0f)
            {
                float fo = z + fd.y * hz, fm = fd.y;
                AB(x - 1.2f, y0, fo, x + 1.2f, y0 + GalHoldY, fo + .12f * fm, ADark);                  // arco escavado
                AB(x - 1.55f, y0 + GalHoldY, fo, x + 1.55f, y0 + 3.8f, fo + .22f * fm, AGoldD);
                AB(x - 1.55f, y0, fo, x - 1.2f, y0 + GalHoldY, fo + .18f * fm, AGold);                      // ombreiras (colunas)
                AB(x + 1.2f, y0, fo, x + 1.55f, y0 + GalHoldY, fo + .18f * fm, AGold);
                AB(x - NarrOut, y0 + 3.95f, fo, x + NarrOut, y0 + 4.55f, fo + .14f * fm, AGlow, false, .6f);  // imposta de vidro-ouro
            }
            else
            {
                float fo = x + fd.x * hx, fm = fd.x;
                AB(fo, y0, z - 1.2f, fo + .12f * fm, y0 + GalHoldY, z + 1.2f, ADark);
                AB(fo, y0 + GalHoldY, z - 1.55f, fo + .22f * fm, y0 + 3.8f, z + 1.55f, AGoldD);
                AB(fo, y0, z - 1.55f, fo + .18f * fm, y0 + GalHoldY, z - 1.2f, AGold);
                AB(fo, y0, z + 1.2f, fo + .18f * fm, y0 + GalHoldY, z + 1.55f, AGold);
                AB(fo, y0 + 3.95f, z - NarrOut, fo + .14f * fm, y0 + 4.55f, z + NarrOut, AGlow, false, .6f);
            }
        }

        // ---------- janelas-fenda ao redor do andar ----------
        void AuriSlitWindows(float x, float z, float hx, float hz, float y0, float y1)
        {
            foreach (var off in new[] { -.5f, .5f })
            {
                AB(x + off * hx - NarrOut, y0, z + hz, x + off * hx + NarrOut, y1, z + hz + .1f, AWin, false, .6f);
                AB(x + off * hx - NarrOut, y0, z - hz - .1f, x + off * hx + NarrOut, y1, z - hz, AWin, false, .6f);
                AB(x + hx, y0, z + off * hz - NarrOut, x + hx + .1f, y1, z + off * hz + NarrOut, AWin, false, .6f);
                AB(x - hx - .1f, y0, z + off * hz - NarrOut, x - hx, y1, z + off * hz + NarrOut, AWin, false, .6f);
            }
        }
        void AuriFaceGlyphs(int id, float x, float z, float hw, float v, float cell, Color c, float glow = 1f)
        {
            float o = 1.5f * cell;                                              // três células de largura
            AGlyph(id, 0, z + hw, x - o, v, cell, c, glow);                   // norte (+z), da esquerda p/ a direita
            AGlyph(id + 1, 1, z - hw, -x - o, v, cell, c, glow);               // sul (-z)
            AGlyph(id + 2, 2, x + hw, -z - o, v, cell, c, glow);               // leste (+x)
            AGlyph(id + 3, 3, x - hw, z - o, v, cell, c, glow);               // oeste (-x)
        }
        void AuriTowerHouse(float x, float z, float w, int h)
        {
            Color[] pal = { AMarble, C("efe2c4"), C("52575"), ASand };
            Color wallCol = pal[h % pal.Length];
            Color cool = wallCol * .92f; cool.a = 1f;
            int tiers = 4 + (h >> 4) % 2;                              // 4–5 níveis, por casa
            float hw = w * .5f;
            float nf = 0.8f, nx = hw;
            Vector2 fd = AuriFrontDir(x, z);
            AB(x - hw - .5f, 0, z - hw - .5f, x + hw + .5f, nf, z + hw + .5f, ASandD, solid: true, frame: false);
            AB(x - hw - .2f, nf, z - hw - .2f, x + hw + .2f, NormDmg, z + hw + .2f, AGoldD, frame: false);
            int gid = h % 10;
            for (int i = 0; i < tiers; i++)
            {
                float xh = hw * (1f - i * .16f);
                float tz = i == 0 ? 7f + (h >> 6) % 3 : 5f - i * .4f;          // primeiro andar alto; os de cima mais baixos
                AB(x - xh, nf, z - xh, x + xh, nf + tz, z + xh, i % 2 == 0 ? wallCol : AMarble2, solid: true, frame: true);
                AB(x - xh - AltarStepRise, nf + tz - NarrOut, z - xh - AltarStepRise, x + xh + AltarStepRise, nf + tz, z + xh + AltarStepRise, AGold, frame: false);
                if (i == 0) { AWallLines(x - xh, z - xh, x + xh, z + xh, nf, nf + tz - NarrOut, 1.6f, cool);
                              AuriDoor(x, z, xh, xh, fd, nf);
                              AuriSlitWindows(x, z, xh, xh, nf + tz - GainLife, nf + tz - 1f); }
                else { float cell = Mathf.Min(.42f, xh * .16f);
                       float gz = nf + (tz - NarrOut - 5f * cell) * .5f;
                       AuriFaceGlyphs(gid, x, z, xh, gz, cell, AGlow, 1f);
                       gid++;
                       if (i == 1) AuriSlitWindows(x, z, xh, xh, nf + .5f, nf + .5f + Mathf.Max(.6f, gz - nf - .9f)); }
                nx = xh;
                nf += tz;
            }
            
            float tN = nx * .9f;                                                  // planta de passo do terraço
            float[] tLv = { 1f, .72f, .46f, .22f };
            for (int k = 0; k < tLv.Length; k++)
                AB(x - tN * tLv[k], nf + k * NormDmg, z - tN * tLv[k],
                   x + tN * tLv[k], nf + (k + 1) * NormDmg, z + tN * tLv[k],
                   k % 2 == 0 ? AGold : AGoldD, solid: false, frame: true);
            AC(x, nf + 5f, z, NarrOut, .6f, NarrOut, AGlow2, false, 1f, true); //ponta do obelisco
            AC(x, nf + 6.7f, z, .18f, .35f, .18f, AGlow, false, 1f); //topo do obelisco
        }

        // Casa em espiral de três ou quatro níveis: cada lóbulo recua sobre o de baixo. No topo:
        // colunelos nos cantos, halo, monólito em degraus, anel mágico e pilar de luz.
        void AuriSpireHouse(float x, float z, float w, float d, int h)
        {
            Color[] pal = { ASand, C("52575"), AMarble, C("efe2c4") };
            Color wallCol = pal[h % pal.Length];
            Color cool = wallCol * .92f; cool.a = 1f;
            Vector2 fd = AuriFrontDir(x, z);
            float hw = w * .5f, hd = d * .5f, porch = 0.8f;
            // varanda do primeiro andar (a base da espiral)
            AB(x - hw - .4f, 0f, z - hd - .4f, x + hw + .4f, porch, z + hd + .4f, ASandD, solid: true);
            float tapert = Mathf.Min(hw, hd) * .22f;                              // cada andar acima recua um degrau
            int tiers = 3 + (h >> 5) % 2;                                         // três ou quatro níveis de lóbulo
            float ph = hw, pd = hd;
            for (int i = 0; i < tiers; i++)
            {
                if (hw < 1.2f || hd < 1.2f) break;
                float th = i == 0 ? 5f : 3.2f;                                    // primeiro lóbulo mais alto, os de cima esbeltos
                AB(x - hw, porch, z - hd, x + hw, porch + th, z + hd, i % 2 == 0 ? wallCol : AMarble2, solid: true, frame: true);
                AB(x - hw - .15f, porch + th - AltarStepRise, z - hd - .15f, x + hw + .15f, porch + th, z + hd + .15f,
                    i % 2 == 0 ? AGoldD : AGold, frame: false);
                if (i == 0)
                {
                    AWallLines(x - hw, z - hd, x + hw, z + hd, porch, porch + th - AltarStepRise, 1.5f, cool);
                    AuriDoor(x, z, hw, hd, fd, porch);            // portão na frente do primeiro andar
                }
                else if (i == 1) AuriSlitWindows(x, z, hw, hd, porch + .8f, porch + 2.3f);
                else             // terceiro (e quarto): letra do povo na fachada desse nível
                {
                    float cell = Mathf.Min(.40f, Mathf.Min(hw, hd) * .16f);
                    float gz = porch + (th - AltarStepRise - 5f * cell) * .5f;
                    AGlyph(h + i, 0, z + hd, x - 1.5f * cell, gz, cell, AGlow, 0.6f);
                    AGlyph(h + i + 1, 1, z - hd, -x - 1.5f * cell, gz, cell, AGlow, 0.6f);
                    AGlyph(h + i + 2, 2, x + hw, -z - 1.5f * cell, gz, cell, AGlow, 0.6f);
                    AGlyph(h + i + 3, 3, x - hw, z - 1.5f * cell, gz, cell, AGlow, 0.6f);
                }
                ph = hw; pd = hd; porch += th;
                hw -= tapert; hd -= tapert;
            }
            // quatro colunelos nos cantos do último lóbulo
            float ch = Mathf.Max(.8f, ph - .5f), cd = Mathf.Max(.8f, pd - .5f);
            foreach (var o in new Vector2[] { new Vector2(-ch, -cd), new Vector2(ch, -cd), new Vector2(-ch, cd), new Vector2(ch, cd) })
                AC(x + o.x, porch + 1.2f, z + o.y, .2f, 1.2f, .2f, AMarble, false);
            Color halo = h % 2 == 0 ? AGoldD : ATeal;
            AB(x - ch - .4f, porch + 2.4f, z - cd - .4f, x + ch + .4f, porch + 2.8f, z + cd + .4f, halo, solid: false, frame: true);
            // monólito em degraus sobre o halo: plinto dourado e agulha fina
            AB(x - .5f, porch + 2.8f, z - .5f, x + .5f, porch + 5f, z + .5f, AGold, solid: false, frame: true);
            AB(x - AltarStepRise, porch + 5f, z - AltarStepRise, x + AltarStepRise, porch + 7f, z + AltarStepRise, AGoldD, solid: false, frame: false);
            // pedra-luz entre os colunelos + anel mágico no alto + pilar de luz (a casa mais alta tem que ser vista)
            AC(x, porch + 1.2f, z, NarrIn, NarrIn, NarrIn, AGlow2, false, 1f);
            ARing(x, z, 2.4f, 14, .32f, porch + 8.4f, .22f, AGlow, false, 1f, null, false);
            AC(x, porch + GalHalfW, z, .35f, RollTime, .35f, AGlow2, false, 1f, true);
        }
        // ---------- círculo mágico na rua (pequeno sigilo circular) ----------
        // um anel menor é gravado dentro do principal, decorado com glifos e plintos de pedra.
        void AuriMagicCircle(float cx, float cz, float R, int h)
        {
            Color stone = C("4f4858"), drk = C("5c5466"), walK = C("b7a98e");
            float padc = R + .9f;
            AB(cx - padc, 0f, cz - padc * .42f, cx + padc, .05f, cz + padc * .42f, stone, frame: false);
            AB(cx - padc * .42f, 0f, cz - padc, cx + padc * .42f, .055f, cz + padc, stone, frame: false);
            AB(cx - padc * .72f, 0f, cz - padc * .72f, cx + padc * .72f, .06f, cz + padc * .72f, drk, frame: false);
            // 1) duas circunferências e quatro arcos de pontos no anel interno
            ARing(cx, cz, R, 64, HouseFloorY, .06f, .04f, AGlow, false, 1f, null, false);
            ARing(cx, cz, R * .62f, IceRaidLevel, NarrOut, .06f, .04f, AGlow, false, 1f, null, false);
            float ir = R * .62f;
            for (int q = 0; q < 4; q++)
            {
                float a0 = q * Mathf.PI * .5f, a1 = a0 + Mathf.PI * .5f;
                Vector2 pa = new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * ir;
                Vector2 pb = new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * ir;
                for (int s9 = 1; s9 < 9; s9++)
                { Vector2 sg = Vector2.Lerp(pa, pb, s9 / 9f); AC(cx + sg.x, .08f, cz + sg.y, .12f, .02f, .12f, AGlow, false, 1f, false); }
            }
            // 2) oito glifos entre as duas circunferências
            for (int i = 0; i < 8; i++)
            {
                float ang = i * Mathf.PI * AltarStepRise, rr2 = R * .81f;
                AGlyphFlat(h + i, cx + Mathf.Cos(ang) * rr2 - .5f * .45f, cz + Mathf.Sin(ang) * rr2 - .75f * .5f,
                           .15f, .06f, AGlow, 1f);
            }
            // 3) pedra-luz no meio e outra flutuando acima
            AC(cx, .09f, cz, .35f, .03f, .35f, AGlow2, false, 1f, false);
            AC(cx, 1.6f, cz, .22f, .4f, .22f, AGlow2, false, 1f, false);

            // 4) seis tambores de pedra em volta do círculo, cada um com uma pedra-luz e um glifo
            for (int i = 0; i < 6; i++)
            {
                float ang = (30f + i * 60f) * Mathf.Deg2Rad;
                float px4 = Mathf.Cos(ang), pz4 = Mathf.Sin(ang);
                float vx = cx + px4 * (R + 1f), vz = cz + pz4 * (R + 1f);
                float hsl = RuneTrigger + AH(vx * 3f, vz * 3f, 71) % 10 * .1f;
                AB(vx - .42f, 0f, vz - .42f, vx + .42f, hsl, vz + .42f, walK, true, 0f, false);   // tambor
                AB(vx - .55f, 0f, vz - .55f, vx + .55f, NarrOut, vz + .55f, drk, false, 0f, false);  // plinto
                AC(vx, hsl + .12f, vz, .24f, .12f, .24f, AGlow, false, 1f, false);                // pedra-luz acima
                if (Mathf.Abs(px4) > Mathf.Abs(pz4))                            // glifo do tambor na cara voltada para o centro
                { if (px4 > 0) AGlyph(h + i, 3, vx - .42f, vz - .24f, RollTime, .16f, AGlow, 1f, false);   // oeste
                  else          AGlyph(h + i, 2, vx + .42f, -vz - .24f, RollTime, .16f, AGlow, 1f, false); } // leste
                else
                { if (pz4 > 0) AGlyph(h + i, 1, vz - .42f, -vx - .24f, RollTime, .16f, AGlow, 1f, false); // sul
                  else          AGlyph(h + i, 0, vz + .42f, vx - .24f, RollTime, .16f, AGlow, 1f, false); } // norte
            }

            // lembrado para as partículas do sigilo em AuriRuntimeFx
            auriMagicCircles.Add(new Vector3(cx, R, cz));
        }
        // ---------- as luzes de runa de verdade + extras ----------
        // Luzes, cachoeiras de luz, partículas, anel de runas e os círculos de teleporte.
        void AuriLight(Vector3 p, Color c)
        {

            auriLights.Add(p);
            auriLightCols.Add(c);
        }
        void AuriRuntimeFx()
        {
            // luzes pontuais reais registradas por AuriLight
            for (int i = 0; i < auriLights.Count; i++)
            {
                GameObject o = new GameObject("LuzAuri");
                o.transform.SetParent(auriNear, false);
                o.transform.position = auriLights[i];
                Light lt = o.AddComponent<Light>();
                lt.type = LightType.Point; lt.color = auriLightCols[i]; lt.range = 32f; lt.intensity = 3f;
                lt.shadows = LightShadows.None;
            }
            // cachoeiras de luz nas bordas, nas camadas de perto e de longe
            foreach (var fl in AuriFalls)
            {
                Vector3 top = AW(fl.x, .4f, fl.y);
                Vector3 nrm = new Vector3(fl.x, 0f, fl.y).normalized;
                AuriLightFall(top + nrm * .4f, nrm, 4.5f, 32f, auriNear);
                AuriLightFall(top + nrm * .4f, nrm, 4.5f, 32f, auriFar);
                AuriRunePs(top + Vector3.down * 10f + nrm * 2f, new Vector3(5f, 32f, 5f), 10f, auriNear);
            }
            AuriGoldWaterFinish();
            AuriWaterMotes(AW(52f, 8.7f, -55f), new Vector3(3.5f, .8f, TravHubR), 3f);          // braço leste do lago
            AuriWaterMotes(AW(-52f, 8.7f, -55f), new Vector3(3.5f, .8f, TravHubR), 3f);        // braço oeste
            AuriWaterMotes(AW(0f, 8.7f, -150f), new Vector3(46f, .8f, 46f), 4f);               // poça de ouro da arena
            AuriWaterMotes(AW(95f, -2f - 30f * .5f, -52f), new Vector3(26f, .8f, 26f), 3f);             // poça de ouro do balneário
            AuriWaterMotes(AW(0f, -2f - 30f * .5f, EgAnimR), new Vector3(200f, .8f, 3.5f), 4f);        // estirão de ouro do sul
            // fogos-fátuos sobre as poças de ouro
            AuriRunePs(AW(52f, -18f * .5f, -55f), new Vector3(4f, .5f, TravHubR), 7f, auriNear);
            AuriRunePs(AW(-52f, -18f * .5f, -55f), new Vector3(4f, .5f, TravHubR), 7f, auriNear);
            AuriRunePs(AW(0f, -18f * .5f, -150f), new Vector3(46f, .5f, 46f), 10f, auriNear);
            AuriRunePs(AW(95f, -2f - 30f * .5f, -52f), new Vector3(26f, .5f, 26f), 7f, auriNear);
            AuriRunePs(auriPlaza + Vector3.up * 1f, new Vector3(12f, .5f, 12f), 9f, auriNear);    // o lago de ouro do centro
            AuriRunePs(AW(95f, 12f, -79f), new Vector3(2f, 22f, 2f), 5f, auriNear);                // respingo do obelisco
            AuriRunePs(AW(0f, -2f - 30f * .5f, EgAnimR), new Vector3(200f, .5f, 4f), 6f, auriNear);    // estirão de ouro do sul
            FountainFx.BuildGold(auriNear, AW(0f, 0f, auriFountZ), AuriGoldFountMat());
            // brilho sobre a fonte de ouro
            AuriRunePs(AW(0f, 7.9f, auriFountZ), new Vector3(2.4f, 0.8f, 2.4f), 4f, auriNear);
            // efeitos da escada de luz
            AuriLightStairFx();
            AuriPortalSwirl(AW(0f, auriStFootY + .3f + 5.5f + .8f, auriStFootZ), 1.4f, auriNear);   // umbral da escada

            AuriPortalSwirl(AW(0f, 43.5f, auriZN - 8f + 4.45f), .68f, auriNear);                    // boca da Galeria do glifo Y
            // partículas sobre os círculos mágicos da rua
            foreach (var mc in auriMagicCircles)
                AuriRunePs(AW(mc.x, 0.8f, mc.z), new Vector3(mc.y * 1.6f, 0.2f, mc.y * 1.6f), 2.5f, auriNear);

            auriRing = new GameObject("AnelDeRunas").transform;
            auriRing.SetParent(auriRoot, false);
            auriRing.position = auriObeliskTop + Vector3.down * 13f;
            {
                // anel de 16 glifos de runas em volta do obelisco
                List<WorldGen.Box> rb = new List<WorldGen.Box>();
                for (int i = 0; i < 16; i++)
                {
                    float ang = i / 16f * Mathf.PI * 2f;
                    float R = 118f;
                    Vector3 pc = new Vector3(Mathf.Cos(ang) * R, Mathf.Sin(i * .8f) * .6f, Mathf.Sin(ang) * R);
                    string[] g = AGlyphs[i % AGlyphs.Length];
                    for (int j = 0; j < 5; j++)
                        for (int k = 0; k < 3; k++)
                            if (g[j][k] == 'X')
                            {
                                Vector3 p = pc + new Vector3(0, (2 - j) * .55f, 0)
                                    + new Vector3(-Mathf.Sin(ang), 0, Mathf.Cos(ang)) * ((k - 1) * .55f);
                                Color gc = AGlow; gc.a = 1f;
                                rb.Add(new WorldGen.Box { min = p - Vector3.one * .2f, max = p + Vector3.one * .2f,
                                                          col = (Color32)gc, glow = true });
                            }
                }
                WorldGen.BuildBoxMesh(auriRing, "Runas", rb, gen.LitMat, gen.GlowMat, false, false);
                // inscrição e aurora da cidade
                AuriInscriptionBuild();
                AuriAuroraBuild();
                // círculo de descida no chão, abaixo da cidade, e o de subida na cidade
                Vector2 cDown = new Vector2(0f, 120f);
                float hDown = gen.SurfaceHeight(AuriCenter.x + cDown.x, AuriCenter.y + cDown.y);
                auriCircleDown = new Vector3(AuriCenter.x + cDown.x, hDown + .15f, AuriCenter.y + cDown.y);
                AuriCircle(auriCircleDown, auriRoot);
                AuriCircle(auriCircleUp, auriNear);
                interactables.Add(new Interactable
                {
                    pos = auriCircleDown, radius = 4.5f,
                    prompt = "Subir para Aurivantus (círculo mágico)",
                    use = () => AuriTeleport(true)
                });
                interactables.Add(new Interactable
                {
                    pos = auriCircleUp, radius = 4.5f,
                    prompt = "Descer para o Deserto de Âmbar (círculo mágico)",
                    use = () => AuriTeleport(false)
                });
            }
        }

        // ---------- os dois círculos mágicos ----------
        // O mesmo marcador dos portões de raid (RaidPortalFx), deitado no chão.
        void AuriCircle(Vector3 p, Transform parent)
        {
            GameObject o = new GameObject("CirculoMagico");
            o.transform.SetParent(parent, false);
            o.transform.position = p + Vector3.up * .08f;
            o.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            RaidPortalFx fx = o.AddComponent<RaidPortalFx>();
            fx.Build(C("C8C3DD"), 1.15f, C("EFE2C4"), true);
            fx.activeDist = FallFxR;
        }

        // Teleporte entre os dois círculos mágicos (subir para a cidade ou descer ao deserto).
        void AuriTeleport(bool up)
        {
            if (player == null) return;
            dialog = null;
            if (player.mounted) Dismount();
            if (wingsOn) DismissWings(false);
            if (mySword != null) DismissSword(false);
            Vector3 dest = up ? (auriCircleUp + new Vector3(4f, .4f, -5f))
                              : (auriCircleDown + new Vector3(0f, .4f, 6f));
            WarpOut(player.transform.position, C("C8C3DD"));
            player.Teleport(dest);
            CameraRig.I?.SnapTo(dest + Vector3.up, CameraRig.I.followDist);
            WarpIn(dest, C("C8C3DD"));
            Sfx.Play(Snd.Portal, 1f, 1f, .03f);
            if (up) Fx.Banner("AURIVANTUS", "a capital dos Primordiais, o que restou dos primeiros povos", C("EFE2C4"), 3f);
        }
    }
}
