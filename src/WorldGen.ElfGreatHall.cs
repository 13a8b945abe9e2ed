using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        void ElfGreatHall(float x, float g, float z)
        {
            float ew = 40f, ed = 26f, ewh = 13f;

            // plataforma de pedra com escadaria de honra no sul
            Cube(x, g - 2f, z, ew + 10f, 3.2f, ed + 10f, EStoneD, true);
            for (int k = 0; k < 4; k++)
                Cube(x, g - 2f, z - (ed + 10f) * 0.5f - 0.9f - k * 1f,
                    20f - k * 0.5f, 3.2f - (k + 1) * 0.8f, 1f, EStone2, true);

            float fy = g + 1.2f;
            Cube(x, fy, z, ew + 8f, 0.25f, ed + 8f, EPath); // tapete
            // ---- salão (prédio térreo com pilares) ----
            Cube(x, fy, z, ew - 4f, ewh, ed - 4f, EStone, true);
            // janelas góticas verticais em pares nas fachadas longas
            for (float wx = -ew * 0.5f + 5f; wx <= ew * 0.5f - 5f + 0.01f; wx += 4.5f)
                foreach (float fz in new[] { -1f, 1f })
                {
                    float f = z + fz * ((ed - 4f) * 0.5f + 0.05f);
                    Cube(x + wx, fy + 2f, f, 1.6f, 6.5f, 0.14f, EWin, false, true, true);
                    Cube(x + wx, fy + 8.5f, f, 1f, 1f, 0.14f, EWin, false, true, true);
                    Cube(x + wx, fy + 9.6f, f + fz * 0.06f, 1.2f, 0.25f, 0.12f, EGold);
                }
            // portal dourado ao sul
            float pz = z - (ed - 4f) * 0.5f - 0.06f;
            Cube(x, fy, pz, 4.2f, 7.5f, 0.3f, EWoodD);
            Cube(x, fy + 7.5f, pz, 2.8f, 1.2f, 0.3f, EWoodD);
            Cube(x - 2.4f, fy, pz - 0.1f, 0.5f, 9f, 0.4f, EGold);
            Cube(x + 2.4f, fy, pz - 0.1f, 0.5f, 9f, 0.4f, EGold);
            Cube(x, fy + 9f, pz - 0.1f, 5.3f, 0.5f, 0.4f, EGold);
            // pilares entre as janelas (fachadas longas) + nas curtas
            for (float cx = -ew * 0.5f; cx <= ew * 0.5f + 0.01f; cx += 4f)
                foreach (float fz in new[] { -1f, 1f })
                    ElfColumn(x + cx, fy, z + fz * (ed * 0.5f + 1f), ewh + 1f);
            for (float cz = -ed * 0.5f + 4f; cz <= ed * 0.5f - 4f + 0.01f; cz += 4f)
                foreach (float fx in new[] { -1f, 1f })
                    ElfColumn(x + fx * (ew * 0.5f + 1f), fy, z + cz, ewh + 1f);

            // ---- cobertura em DEGRAUS (prédio->pirâmide escalonada) ----
            float ry = fy + ewh + 1f;
            Color rc = ERoofs[0];
            bool prevBottoms = cubeBottoms;
            cubeBottoms = true;
            Cube(x, ry, z, ew + 6f, 0.6f, ed + 6f, rc, true);
            cubeBottoms = prevBottoms;
            for (int s = 0; s < 7; s++)
            {
                float t = (s + 1) / 8f; // cada degrau mais baixo e acanhado
                Cube(x, ry + 0.6f + s * 1.1f, z,
                    (ew + 4.6f - s * 0.5f), 1.1f, (ed + 5f) * (1f - t),
                    Color.Lerp(rc, Color.black, s * 0.04f), true);
            }
            float day = ry + 0.6f + 7 * 1.1f; // ~7.7 m acima do beiral: topo dos degraus
            Cube(x, day, z, ew + 2f, 0.4f, 0.5f, EGold); // friso
            foreach (float fx in new[] { -1f, 1f }) // arremates de canto
                foreach (float fz in new[] { -1f, 1f })
                {
                    float cvx = x + fx * (ew * 0.5f + 3f), cvz = z + fz * (ed * 0.5f + 3f);
                    Cube(cvx, ry + 0.5f, cvz, 1f, 0.8f, 1f, rc);
                    Cube(cvx + fx * 0.5f, ry + 1.2f, cvz + fz * 0.5f, 0.6f, 0.8f, 0.6f, EGold);
                }

            for (int ei = 0; ei < 6; ei++) // escada na face sul da cobertura
                Cube(x, ry + 0.6f + ei * 1.1f, z - (ed + 5f) * 0.5f * (1f - (ei + 1) / 8f) - 0.2f,
                    14f - ei * 2.2f, 1.1f, 0.4f, EStone2);
            // placa dourada na escada
            Cube(x, ry + 3.2f, z - (ed + 5f) * 0.5f * 0.55f - 0.5f, 2.6f, 2.6f, 0.3f, EGold, false, true);
            // torre no topo da cobertura
            ElfTower(x, day - 2f, z, 3.2f, 7f, ERoofs[0]);
            // reserva a área do castelo
            ElfKeepRect(x - ew * 0.5f - 12f, z - ed * 0.5f - 16f, x + ew * 0.5f + 12f, z + ed * 0.5f + 12f);

            // as mesmas árvores de ouro da praça, em duas alturas, de cada lado da fachada
            foreach (float s in new[] { -1f, 1f })
            {
                ElfGoldTree(x + s * (ew * 0.5f + 12f), g, z - 6f, 1.6f, 1, null);
                ElfGoldTree(x + s * (ew * 0.5f + 14f), g, z + 10f, 1.3f, 2, null);
            }
        }

        void ElfColumn(float x, float y, float z, float h)
        {
            Cube(x, y, z, 1.4f, 0.6f, 1.4f, ETrim, true);           // plinto
            Cube(x, y + 0.6f, z, 0.95f, h - 1.4f, 0.95f, EStone, true); // haste
            Cube(x, y + h - 0.8f, z, 1.5f, 0.4f, 1.5f, EGold);      // capitel dourado
            Cube(x, y + h - 0.4f, z, 1.8f, 0.4f, 1.8f, ETrim);      // coroa
        }

        // arco do portão élfico em cada lado da rua: dois pilares e o vão no topo no meio
        void ElfGateArch(float x, float g, float z)
        {
            foreach (float s in new[] { -1f, 1f })
            {
                float px = x + s * 9f;
                Cube(px, g - 2f, z, 4f, 2.4f, 4f, EStoneD, true);   // plataforma
                Cube(px, g, z, 3f, 16f, 3f, EStone, true);          // pilar
                for (float y = 3f; y < 16f; y += 4f)                // anéis claros
                    Cube(px, g + y, z, 3.4f, 0.3f, 3.4f, ETrim);
                ElfTower(px, g + 16f, z, 1.6f, 2f, ERoofs[0]);      // remate no topo do pilar
                // lanterna élfica pendurada caindo pro lado de fora da rua (poste fino + caixa de luz)
                Cube(px - s * 1.6f, g + 7f, z - 1.6f, 0.15f, 6f, 1.6f, C("#5c3c27"));
                Cube(px - s * 1.6f, g + 7f, z - 1.6f, 0.17f, 0.25f, 1.7f, EGold);
            }
            // arco por cima: muitos degraus pequenos traçando a curva (igual às portas)
            int arcN = 7;
            for (int i = -arcN; i <= arcN; i++)
            {
                float nx = i / (arcN + 0.5f);
                float topY = g + 12f + Mathf.Sqrt(Mathf.Max(0f, 1f - nx * nx)) * 4.5f;
                Cube(x + i * 1.05f, topY, z, 1.15f, 1.2f, 2.2f, EStone2);
            }
            // dourado no fecho do arco / verga
            Cube(x, g + 17.4f, z - 0.4f, 1.6f, 2.4f, 0.4f, EGold, false, true);
        }

        // árvores élficas douradas em camadas, com tronco alto na cor da casca élfica
        void ElfGoldTree(float x, float g, float z, float s, int variant, Color[] pal = null)
        {
            Color[] table = pal != null ? pal : ELeaf;
            float th = 6f * s + 3f; // altura do tronco
            for (float y = 0; y < th; y++)
            {
                float off = Mathf.Sin(y * 0.6f + variant) * 0.25f * s;
                Cube(x + off, g + y, z, 0.8f * s, 1.05f, 0.8f * s, y % 3 == 0 ? EBarkD : EBark, true);
            }
            Color c1 = table[variant % table.Length], c2 = table[(variant + 1) % table.Length],
                  c3 = table[(variant + 2) % table.Length];
            float yy = g + th - 1f;
            Cube(x, yy, z, 6f * s, 2.2f * s, 6f * s, Sw(c1, 0.3f));
            Cube(x, yy + 2.2f * s, z, 4.6f * s, 1.8f * s, 4.6f * s, Sw(c2, 0.35f));
            Cube(x, yy + 4f * s, z, 2.8f * s, 1.4f * s, 2.8f * s, Sw(c3, 0.4f));
            for (int i = 0; i < 6; i++)
            {
                float a = i * Mathf.PI / 3f + variant;
                Cube(x + Mathf.Cos(a) * 3.4f * s, yy - 0.6f, z + Mathf.Sin(a) * 3.4f * s, 1.6f * s, 1.6f * s, 1.6f * s,
                    Sw(i % 2 == 0 ? c2 : c1, 0.35f));
            }
            // lanternas élficas penduradas na ramagem (caixinhas douradas com cabos finos)
            ElfHangLights(x, yy - 0.6f, z, 3.6f * s, s > 1.1f ? 5 : 4, variant * 17 + 3);
            // reserva a área da copa
            ElfKeepRect(x - 3f * s, z - 3f * s, x + 3f * s, z + 3f * s);
            ElfTreeAdd(x, g, z, ElfGoldR(s)); // registra tronco + copa
            ElfGoldFruits(x, g, z, yy, s, variant);
        }

        // ---- despensa da IA: registro de pontos de interação e caminhos prontos ----
        static float YawOf(float dx, float dz) => Mathf.Atan2(dx, dz) * Mathf.Rad2Deg;

        void ElfSpotAdd(float x, float y, float z, float yaw, int kind,
            string label = null, float h = 0.5f)
            => elfSpots.Add(new ElfSpot { pos = new Vector3(x, y, z), yaw = yaw,
                kind = kind, label = label, height = h });

        void ElfWalkRing(float cx, float y, float cz, float r, int n)
        {
            List<Vector3> w = new List<Vector3>();
            for (int i = 0; i < n; i++)
            {
                float a = i * Mathf.PI * 2f / n;
                w.Add(new Vector3(cx + Mathf.Cos(a) * r, y + 0.2f, cz + Mathf.Sin(a) * r));
            }
            elfWalks.Add(w);
        }

        // Rua/calçada com blocos de pedra: uma fileira de pedras (uma camada só),
        // aparência de calçada de paralelepípedo. Fileiras alternadas, quebrando as juntas.
        void ElfTileRow(float x, float y, float z, float len, float h, float w, bool alongX, Color col, int row)
        {
            int n = Mathf.Max(1, Mathf.RoundToInt(len / 1.3f));
            float t = len / n;
            float start = -len * 0.5f;
            float shift = (row & 1) == 0 ? 0f : t * 0.5f;
            Color light = Color.Lerp(col, Color.white, 0.09f), dark = Color.Lerp(col, Color.black, 0.08f);
            float cursor = start;
            int seg = 0;
            while (cursor < len * 0.5f - 0.01f)
            {
                float cut = seg == 0 && shift > 0 ? start + shift : Mathf.Min(len * 0.5f, cursor + t);
                float mid = (cursor + cut) * 0.5f, l = cut - cursor;
                int sh = ElfH(x + mid * 3.1f + row * 17f, z + row * 5f, 93) % 5;
                Color cu = sh == 1 ? dark : (sh == 0 ? light : col);
                if (alongX)  Cube(x + mid, y, z, l, h, w, cu, true);
                else         Cube(x, y, z + mid, w, h, l, cu, true);
                cursor = cut;
                seg++;
            }
            // rejuntado: fio mais escuro nas duas bordas (só em fileiras largas)
            Color seam = Color.Lerp(col, Color.black, 0.2f);
            if (w > 1.2f)
                foreach (float s in new[] { -1f, 1f })
                {
                    if (alongX) Cube(x, y, z + s * (w * 0.5f + 0.02f), len, 0.12f, 0.06f, seam);
                    else        Cube(x + s * (w * 0.5f + 0.02f), y, z, 0.06f, 0.12f, len, seam);
                }
        }

        // Pregos/tachas e varas de apoio NAS PAREDES: quantidade conforme a área de cada
        // parede (a parede tem sx blocos de comprimento e h de altura), alternando cor.
        // A porta (se a parede tiver) mantém-se passável.
        void ElfWallTex(float x, float y, float z, float sx, float sz, float h,
            Color wall, int hsh, bool hasDoor = false, bool doorX = false, float ds = 0f,
            float doorHalf = 1.4f, float doorH = 3.2f)
        {
            Color stud = Color.Lerp(wall, C("a89c88"), 0.35f);      // tom de metal (varas)
            Color rail = Color.Lerp(wall, Color.white, 0.5f);       // tom claro (pregos)
            Color railD = Color.Lerp(wall, C("#20160e"), 0.4f);     // tom escuro (pregos)
            // VARAS: uma fileira em cada altura (1.05m) → contraste horizontal marcante
            for (float vy = 1.05f; vy < h - 0.4f; vy += 1.05f)
                for (int s = 0; s < 4; s++)
                {
                    bool onX = s < 2; float e = (s & 1) == 0 ? 1f : -1f;
                    float span = onX ? sz : sx;
                    bool blockedForDoor = hasDoor && onX == doorX && Mathf.Approximately(e, ds) && vy < doorH + 0.1f;
                    for (int seg = 0; seg < (blockedForDoor ? 2 : 1); seg++)
                    {
                        float a = blockedForDoor ? (seg == 0 ? -span * 0.5f : doorHalf) : -span * 0.5f;
                        float b = blockedForDoor ? (seg == 0 ? -doorHalf : span * 0.5f) : span * 0.5f;
                        float cmid = (a + b) * 0.5f, clen = b - a;
                        if (clen <= 0.05f) continue;
                        if (onX) Cube(x + e * (sx * 0.5f + 0.012f), y + vy, z + cmid, 0.03f, 0.05f, clen, stud);
                        else     Cube(x + cmid, y + vy, z + e * (sz * 0.5f + 0.012f), clen, 0.05f, 0.03f, stud);
                    }
                }
            // PREGOS: quantidade conforme a área da parede (no mínimo 2)
            for (int s = 0; s < 4; s++)
            {
                bool onX = s < 2; float e = (s & 1) == 0 ? 1f : -1f;
                float span = onX ? sz : sx;
                bool blockedForDoor = hasDoor && onX == doorX && Mathf.Approximately(e, ds);
                int count = Mathf.Max(2, Mathf.RoundToInt(span * h / 7f));
                for (int k = 0; k < count; k++)
                {
                    int kh = ElfH(x * 3 + k * 13 + s * 7, z + hsh, 94);
                    float u = (kh % 1000) / 1000f - 0.5f, along = u * (span - 1.2f);
                    float py = y + 0.2f + Mathf.Floor(((kh >> 10) % 1000) / 1000f * (h - 1f) / 1.05f) * 1.05f + 0.06f;
                    float pw = 0.7f + (kh >> 20) % 3 * 0.3f;
                    if (blockedForDoor && Mathf.Abs(along) < doorHalf + pw * 0.5f && py < y + doorH) continue;
                    Color col = (kh >> 6 & 1) == 0 ? rail : railD;
                    if (onX)  Cube(x + e * (sx * 0.5f + 0.02f), py, z + along, 0.04f, 0.92f, pw, col);
                    else      Cube(x + along, py, z + e * (sz * 0.5f + 0.02f), pw, 0.92f, 0.04f, col);
                }
            }
        }

        // Lanternas élficas penduradas em caixinhas: cordão fino, dossel dourado,
        // feixe luminoso e gancho; ligadas entre si por um fio de luzes caído em parábola.
        void ElfHangLights(float x, float yb, float z, float r, int n, int seed)
        {
            Color cord = C("#e6c981"), runa = C("e2b65a"),     // cordões dourado-âmbar quentes
                  beam = C("#8affe4"), beamE = C("#8affc0");   // feixe azulado/esverdeado claro
            float baseAng = (seed % 100) * 0.0628f;
            Vector3[] ends = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                float ang = baseAng + i * Mathf.PI * 2f / n, d = 0.6f + (seed * 7 + i * 13) % 5 * 0.25f; // CURTO (quase colado na ramagem)
                float ax = x + Mathf.Cos(ang) * r, az = z + Mathf.Sin(ang) * r, topY = yb - d;
                Cube(ax, topY, az, 0.06f, d, 0.06f, cord);                 // cordão
                Cube(ax, topY - 0.1f, az, 0.42f, 0.1f, 0.42f, runa);       // dossel dourado
                Cube(ax, topY - 0.62f, az, 0.3f, 0.52f, 0.3f, beam, false, true, true); // feixe
                Cube(ax, topY - 0.7f, az, 0.36f, 0.08f, 0.36f, runa);      // chapéu dourado embaixo do feixe
                Cube(ax, topY - 0.82f, az, 0.1f, 0.12f, 0.1f, runa);       // gancho (bracinho dourado fino)
                ends[i] = new Vector3(ax, yb - 0.15f, az); // ponto de amarração do fio
            }
            for (int i = 0; i < n; i++) // fio de luzes com decaimento em parábola entre lanternas
            {
                Vector3 a = ends[i], b = ends[(i + 1) % n];
                int segs = Mathf.Max(3, Mathf.RoundToInt((b - a).magnitude / 0.9f));
                for (int s = 1; s < segs; s++)
                {
                    float t = (float)s / segs;
                    Vector3 pp = Vector3.Lerp(a, b, t);
                    pp.y -= Mathf.Sin(t * Mathf.PI) * 0.7f;
                    Cube(pp.x, pp.y, pp.z, 0.14f, 0.14f, 0.14f, (s & 1) == 0 ? beamE : beam, false, true);
                }
            }
        }

        // Base de musgo plantada no chão: pedras achatadas saindo emaranhadas embaixo
        // da copa (meio enterradas), com musgo/flores no topo. Só visual (não colide).
        void ElfMossBase(float x, float y, float z, float sx, float sz, int hsh)
        {
            Color moss = C("#5fae8d"), flw = C("74a452");
            for (int k = 0; k < 10; k++)
            {
                int kh = ElfH(x + k * 7, z + hsh, 95);
                bool onX = (kh & 1) == 0; float e = (kh & 2) == 0 ? 1f : -1f;
                float along = (((kh >> 4) % 1000) / 1000f - 0.5f) * ((onX ? sz : sx) - 1f);
                float w = 0.8f + (kh >> 14) % 4 * 0.4f;
                if (Mathf.Abs(along) < 2f) continue; // deixa o tronco desobstruído
                float hh = 0.3f + (kh >> 18) % 4 * 0.25f; // 0.3..1.05 (bem enterradas)
                if (onX) Cube(x + e * (sx * 0.5f + 0.1f), y - 0.3f, z + along, 0.35f, hh + 0.3f, w,
                    Sw(k % 2 == 0 ? moss : flw, 0.1f));
                else Cube(x + along, y - 0.3f, z + e * (sz * 0.5f + 0.1f), w, hh + 0.3f, 0.35f,
                    Sw(k % 2 == 0 ? moss : flw, 0.1f));
            }
        }

        // Recinto élfico compartilhado (casas e castelo): piso de tábuas alternadas,
        // quatro paredes, teto claro com vigas e porta única (vão aberto, guarnição de
        // ouro e folha de madeira entreaberta no lado marcado por ds).
        void ElfShell(float x, float y, float z, float wx, float wz, float h, Color wall, bool doorX, float ds, float doorW, float doorH)
        {
            // piso de tábuas atravessando o eixo da porta
            Color plank = C("b08a62"), plank2 = C("a07a54");
            float span = doorX ? wz : wx;
            int planks = Mathf.Max(2, Mathf.RoundToInt(span / 0.9f));
            for (int p = 0; p < planks; p++)
            {
                float off = -span * 0.5f + (p + 0.5f) * span / planks;
                if (doorX) Cube(x, y, z + off, wx - 0.9f, 0.04f, (wz - 0.9f) / planks + 0.01f, p % 2 == 0 ? plank : plank2);
                else       Cube(x + off, y, z, (wx - 0.9f) / planks + 0.01f, 0.04f, wz - 0.9f, p % 2 == 0 ? plank : plank2);
            }
            // paredes: a da porta ganha o vão (dois trechos laterais + verga)
            for (int s = 0; s < 4; s++)
            {
                bool onX = s < 2; float e = (s & 1) == 0 ? 1f : -1f;
                bool door = onX == doorX && Mathf.Approximately(e, ds);
                if (onX)
                {
                    float px = x + e * (wx * 0.5f - 0.225f);
                    if (!door) Cube(px, y, z, 0.45f, h, wz, wall, true);
                    else
                    {
                        float side = (wz - doorW) * 0.5f;
                        Cube(px, y, z - doorW * 0.5f - side * 0.5f, 0.45f, h, side, wall, true);
                        Cube(px, y, z + doorW * 0.5f + side * 0.5f, 0.45f, h, side, wall, true);
                        Cube(px, y + doorH, z, 0.45f, h - doorH, doorW + 0.02f, wall, true);
                    }
                }
                else
                {
                    float pz = z + e * (wz * 0.5f - 0.225f);
                    if (!door) Cube(x, y, pz, wx, h, 0.45f, wall, true);
                    else
                    {
                        float side = (wx - doorW) * 0.5f;
                        Cube(x - doorW * 0.5f - side * 0.5f, y, pz, side, h, 0.45f, wall, true);
                        Cube(x + doorW * 0.5f + side * 0.5f, y, pz, side, h, 0.45f, wall, true);
                        Cube(x, y + doorH, pz, doorW + 0.02f, h - doorH, 0.45f, wall, true);
                    }
                }
            }
            // teto claro com vigas aparentes por baixo
            bool prevBottoms = cubeBottoms;
            cubeBottoms = true;
            Cube(x, y + h - 0.3f, z, wx, 0.3f, wz, Color.Lerp(wall, C("efe6d4"), 0.5f), true);
            Color beam = C("");
            for (float bx = -wx * 0.5f + 1.6f; bx < wx * 0.5f - 0.8f; bx += 2.2f)
                Cube(x + bx, y + h - 0.55f, z, 0.25f, 0.25f, wz - 0.9f, beam);
            cubeBottoms = prevBottoms;
            // guarnição dourada da porta + folha de madeira entreaberta
            if (doorX)
            {
                float gx = x + ds * (wx * 0.5f + 0.03f);
                Cube(gx, y, z - doorW * 0.5f - 0.15f, 0.2f, doorH + 0.3f, 0.3f, EGold);
                Cube(gx, y, z + doorW * 0.5f + 0.15f, 0.2f, doorH + 0.3f, 0.3f, EGold);
                Cube(gx, y + doorH, z, 0.2f, 0.3f, doorW + 0.6f, EGold);
                Cube(x + ds * (wx * 0.5f - 0.45f - doorW * 0.42f), y, z - doorW * 0.5f + 0.06f, doorW * 0.84f, doorH - 0.1f, 0.1f, EWood);
                return;
            }
            float gz = z + ds * (wz * 0.5f + 0.03f);
            Cube(x - doorW * 0.5f - 0.15f, y, gz, 0.3f, doorH + 0.3f, 0.2f, EGold);
            Cube(x + doorW * 0.5f + 0.15f, y, gz, 0.3f, doorH + 0.3f, 0.2f, EGold);
            Cube(x, y + doorH, gz, doorW + 0.6f, 0.3f, 0.2f, EGold);
            Cube(x - doorW * 0.5f + 0.06f, y, z + ds * (wz * 0.5f - 0.45f - doorW * 0.42f), 0.1f, doorH - 0.1f, doorW * 0.84f, EWood);
        }

        // Mobília da casa élfica, posta em coordenadas locais: "along" segue o eixo da
        // porta (espelhado por ds) e "across" o eixo transversal.
        void ElfFurnish(float x, float y, float z, float wx, float wz, float h, bool doorX, float ds, int hsh)
        {
            float depth = doorX ? wx : wz;
            float width = doorX ? wz : wx;
            float inD = depth * 0.5f - 0.45f;
            float inW = width * 0.5f - 0.45f;
            float faceYaw = doorX ? YawOf(ds, 0f) : YawOf(0f, ds);
            Color wood = C(""), woodL = C("a87a50");
            Color[] rugs = { C(""), C(""), C(""), C("") };
            // tapete com miolo mais claro
            Put(0f, 0f, y + 0.04f, depth * 0.5f, 0.03f, width * 0.5f, rugs[hsh % rugs.Length], false, false);
            Put(0f, 0f, y + 0.05f, depth * 0.5f - 0.4f, 0.03f, width * 0.5f - 0.4f,
                Color.Lerp(rugs[hsh % rugs.Length], Color.white, 0.25f), false, false);
            // estante com livros
            Put(inD - 0.3f, -inW * 0.45f, y, 0.6f, 2.6f, 2.4f, wood, true, false);
            Color[] books = { C("b84a3a"), C(""), C("d9b75a"), C(""), C(""), C("") };
            for (int shelf = 0; shelf < 3; shelf++)
                for (int bk = 0; bk < 5; bk++)
                    Put(inD - 0.62f, -inW * 0.45f - 0.9f + bk * 0.42f, y + 0.4f + shelf * 0.75f,
                        0.06f, 0.42f + bk % 2 * 0.08f, 0.3f, books[(bk + shelf + hsh) % books.Length], false, false);
            // cama (só em casas grandes): estrado, colchão, travesseiro, coberta e cabeceira
            if (width > 6f && depth > 6f)
            {
                Put(inD - 1.25f, inW - 0.85f, y, 2.3f, 0.45f, 1.5f, woodL, true, false);
                Put(inD - 1.25f, inW - 0.85f, y + 0.45f, 2.1f, 0.22f, 1.35f, C(""), false, false);
                Put(inD - 0.55f, inW - 0.85f, y + 0.67f, 0.45f, 0.18f, 1f, C(""), false, false);
                Put(inD - 1.6f, inW - 0.85f, y + 0.68f, 1.3f, 0.08f, 1.42f, rugs[(hsh + 1) % rugs.Length], false, false);
                Put(inD - 0.06f, inW - 0.85f, y, 0.15f, 1.3f, 1.5f, woodL, true, false);
            }
            // mesa com vela e prato
            float tx = 0.3f, tz = -inW * 0.3f;
            Put(tx, tz, y, 0.25f, 0.75f, 0.25f, wood, true, false);
            Put(tx, tz, y + 0.75f, 1.2f, 0.1f, 1.8f, woodL, true, false);
            Put(tx, tz + 0.3f, y + 0.85f, 0.14f, 0.24f, 0.14f, C("ffe6a6"), false, true);
            Put(tx - 0.2f, tz - 0.4f, y + 0.85f, 0.28f, 0.08f, 0.28f, C("f0d090"), false, false);
            // um banco de cada lado, virado para a mesa
            foreach (float side in new[] { -1f, 1f })
            {
                float sz = tz + side * 1.35f;
                Put(tx, sz, y, 0.6f, 0.48f, 0.6f, wood, false, false);
                Put(tx, sz + side * 0.26f, y + 0.48f, 0.6f, 0.75f, 0.1f, woodL, false, false);
                Vector3 seat = At(tx, sz);
                float seatYaw = doorX ? YawOf(0f, -side) : YawOf(-side, 0f);
                ElfSpotAdd(seat.x, y, seat.z, seatYaw, 1, "Sentar à mesa");
            }
            // lustre pendurado no teto
            Put(0f, 0f, y + h - 1.6f, 0.06f, 1f, 0.06f, C(""), false, false);
            Put(0f, 0f, y + h - 2.1f, 0.4f, 0.5f, 0.4f, ELamp, false, true);
            // vaso com planta no canto
            Put(-inD + 0.6f, inW - 0.6f, y, 0.6f, 0.55f, 0.6f, C("b86a4a"), true, false);
            Put(-inD + 0.6f, inW - 0.6f, y + 0.55f, 0.9f, 0.9f, 0.9f, Sw(C(""), 0.25f), false, false);
            Put(-inD + 0.6f, inW - 0.6f, y + 1.3f, 0.3f, 0.3f, 0.3f, C(""), false, false);
            // baú com tampa dourada
            Put(inD - 0.5f, inW * 0.2f, y, 0.8f, 0.6f, 1.2f, C("7a5236"), true, false);
            Put(inD - 0.5f, inW * 0.2f, y + 0.6f, 0.82f, 0.08f, 1.22f, EGold, false, false);
            if (hsh % 3 != 2)
            {
                Vector3 stand = At(-0.4f, inW * 0.35f);
                ElfSpotAdd(stand.x, y, stand.z, faceYaw, 0);
            }
            elfIndoorLights.Add(At(0f, 0f) + Vector3.up * (h - 2f));

            Vector3 At(float along, float across) => doorX
                ? new Vector3(x + ds * along, y, z + across)
                : new Vector3(x + across, y, z + ds * along);

            void Put(float along, float across, float py, float sAlong, float sy, float sAcross, Color col, bool solid, bool glow)
            {
                Vector3 p = At(along, across);
                if (doorX) Cube(p.x, py, p.z, sAlong, sy, sAcross, col, solid, glow);
                else       Cube(p.x, py, p.z, sAcross, sy, sAlong, col, solid, glow);
            }
        }

        // Praça central: piso em anéis, canteiros de flores e bancos voltados para o centro.
        void ElfHeart(float lx, float lz, float r)
        {
            Vector2 c = ElfP(lx, lz);
            float gy = Ground(c.x, c.y);
            for (float dz = -r; dz <= r; dz += 2f)
                for (float dx = -r; dx <= r; dx += 2f)
                {
                    float dist = Mathf.Sqrt(dx * dx + dz * dz);
                    if (dist > r || Mathf.Abs(Ground(c.x + dx, c.y + dz) - gy) > 1.2f) continue;
                    Color col = (int)(dist / 5f) % 2 == 0 ? EPath : EPath2;
                    if (Mathf.Abs(dist - r * 0.62f) < 1f) col = C("");
                    Cube(c.x + dx, gy, c.y + dz, 2f, 0.18f, 2f, col);
                }
            ElfKeepRect(c.x - r, c.y - r, c.x + r, c.y + r);
            for (int i = 0; i < 20; i++)
            {
                float ang = i * Mathf.PI / 10f;
                float bx = c.x + Mathf.Cos(ang) * (r - 2f);
                float bz = c.y + Mathf.Sin(ang) * (r - 2f);
                if (i % 5 == 0) continue; // aberturas de acesso
                if (i % 2 == 0)
                {   // canteiro de flores
                    Cube(bx, gy, bz, 3f, 0.7f, 3f, EStoneD, true);
                    Cube(bx, gy + 0.7f, bz, 2.6f, 0.5f, 2.6f, Sw(C(""), 0.2f));
                    for (int k = 0; k < 5; k++)
                        Cube(bx + (k - 2) * 0.45f, gy + 1.2f, bz + ((k & 1) - 0.5f) * 0.7f, 0.32f, 0.32f, 0.32f,
                            k % 2 == 0 ? C("") : C("bfe6ff"));
                }
                else
                {   // banco voltado para o centro
                    float fx = -Mathf.Cos(ang), fz = -Mathf.Sin(ang);
                    bool alongX = Mathf.Abs(fz) > Mathf.Abs(fx);
                    Cube(bx, gy, bz, alongX ? 2.4f : 0.7f, 0.5f, alongX ? 0.7f : 2.4f, EStone2, true);
                    ElfSpotAdd(bx, gy + 0.1f, bz, YawOf(fx, fz), 1, "Sentar no banco", 0.45f);
                }
            }
            ElfNotePlaza(c.x, c.y, r, gy);
            ElfWalkRing(c.x, gy, c.y, r * 0.8f, 14);
            ElfWalkRing(c.x, gy, c.y - r * 0.15f, r * 0.45f, 10);
        }
    }
}
