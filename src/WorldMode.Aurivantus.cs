/*
 * Builds the Aurivantus floating island in realm 0 out of boxes, then adds its service NPCs and
 * station interactables. BuildAurivantus samples the terrain to set the base height auriY0,
 * creates the near and far parent transforms, and calls the section builders in turn. The builders
 * shown here emit boxes through AB into two lists: an, which is built as chunked near meshes, and
 * af, which is built as one far mesh. Coordinates passed to AB, AC and AW are relative: x and z
 * are offsets from AuriCenter, and y is an offset from auriY0. AuriEdge gives the island's
 * irregular outline, and the tiling, the rock underside, the waterfall gaps and the area test all
 * use it.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    // === Aurivantus: a banhada, a grande floresta e a cidade de ouro ====
    public partial class WorldMode
    {
        /// <summary>
        /// The test only passes once the island exists, in realm 0, and outside dungeon and sky.
        /// From 12 units below the platform upward, it uses the island outline pulled in by 25
        /// units. Lower down, it uses a plain circle of radius 240.
        /// </summary>
        bool InAurivantusArea(Vector3 p)
        {
            if (!auriRoot || gen == null || gen.realm != 0 || inDungeon || inSky) return false;
            float dx = p.x - AuriCenter.x, dz = p.z - AuriCenter.y;
            if (p.y > auriY0 - 12f) return AuriInside(dx, dz, -25f); // plataforma + serviços + escada
            float r = Mathf.Sqrt(dx * dx + dz * dz);
            return r < 240f; // o mundo de baixo
        }

        /// <summary>
        /// Compares the distance from the centre with the outline radius at the point's own angle.
        /// For example, AuriEdge(0) is about 209.6, so (200, 0) is inside with no margin but
        /// outside with a margin of 25, where the limit drops to 184.6.
        /// </summary>
        static bool AuriInside(float x, float z, float margin = 0f)
            => Mathf.Sqrt(x * x + z * z) < AuriEdge(Mathf.Atan2(z, x)) - margin;

        // === serviços: o salão do cofre da Cidade de Ouro ====
        void AuriSvcVault()
        {
            // Scaling the colour also scales its alpha, so alpha is set back to 1.
            Color r = ASand * 0.92f; r.a = 1f; // linhas das paredes do salão
            AB(-114, 0, 51, -90, .8f, 72, ASandD);
            AB(-107, 0, 49.8f, -97, .4f, 51, ASand2);
            // salão: paredes de areia, linhas e friso de ouro
            AB(-113, .8f, 55, -91, 8.8f, 71, ASand, far: true);
            AWallLines(-113, 55, -91, 71, .8f, GalHalfW, StageH, r);
            AB(-113.25f, GalHalfW, 54.75f, -90.75f, 8.8f, 71.25f, AGoldD, false);
            // andar de cima e céu alto da sala
            AB(-110, 8.8f, CathGarden, -94, TunnelCeil, 69, AMarble2, far: true);
            AB(-110.25f, 13.7f, 57.75f, -93.75f, TunnelCeil, 69.25f, AGold, false);
            AB(-107, TunnelCeil, 60.5f, -97, 18.5f, 67.5f, ASand2, far: true); // céu alto da sala
            AB(-107.25f, 18.2f, 60.25f, -96.75f, 18.5f, 67.75f, AGoldD, false);
            // Axis 1 mirrors u, so u is negated here. That puts glyph k near x = -107.4 + 3k, for
            // example -107.4 for k = 0 and -95.4 for k = 4.
            for (int k = 0; k < 5; k++)
                AGlyph(k, 1, CathGarden, -(-108 + k * 3f) - 0.6f, 9.8f, 0.4f, AGlow, 1f);
            AGlyph(7, 1, 60.5f, 101.1f, 14.8f, 0.6f, AGlow, 1f);
            // tablado de ouro no alto e a gema acima dele
            AB(-104.4f, 18.5f, 62f, -99.6f, 19.7f, 66f, AGold, false, far: true);
            AC(-102, 21, 64, NarrIn, .9f, NarrIn, AGlow2, false, 1f, true);
            // porta na parede sul: folha, fresta escura e batente de ouro
            AB(-105.5f, .8f, 54.88f, -98.5f, 7.6f, 55, AGoldD, false);
            AB(-102.06f, .8f, 54.82f, -101.94f, 7.6f, 54.88f, ADark, false);
            AB(-106.3f, .8f, 54.6f, -105.5f, 8.4f, 55, AGold);
            AB(-98.5f, .8f, 54.6f, -97.7f, 8.4f, 55, AGold);
            AB(-106.3f, 7.6f, 54.6f, -97.7f, 8.4f, 55, AGold);
            // o selo na porta: anel de 16 segmentos e o centro brilhando
            for (int k = 0; k < 16; k++)
            {
                // Sixteen studs at steps of π/8 (22.5°) lie on a circle of radius KPersp around
                // (-102, 4.4) on the door face.
                float a = k * Mathf.PI / 8, cu = -102 + Mathf.Cos(a) * KPersp, cv = 4.4f + Mathf.Sin(a) * KPersp;
                AB(cu - .16f, cv - .16f, 54.74f, cu + .16f, cv + .16f, 54.88f, AGlow, false, 1f);
            }
            AC(-102, 4.4f, 54.8f, .5f, .5f, .08f, AGlow2, false, 1f);
            // Two columns of four studs sit at x = -104.4 and -99.6 and step upward by KPersp.
            foreach (float dirp in new float[] { -1, 1 }) for (int k = 0; k < 4; k++)
                    AC(-102 + dirp * 2.4f, 1.6f + k * KPersp, 54.84f, .12f, .12f, .05f,
                        AGold, false); // pontos dourados do zíper

            // os 2 guardiões à frente da porta, leste e oeste, cada um no seu altar
            foreach (float dir3 in new float[] { -1, 1 })
            {
                // The altars sit at x = -108.8 and -95.2, symmetric about the door's centre line
                // at -102.
                float ax3 = -102 + dir3 * 6.8f;
                AB(ax3 - 1.1f, 0.8f, 52.3f, ax3 + 1.1f, 2, 54.5f, AMarble2);
                AB(ax3 - 1.15f, StageH, 52.25f, ax3 + 1.15f, 1.9f, 54.55f, AGoldD, false); // faixa de ouro da moldura
                AuriStatue(ax3, 2, 53.4f, C("")); // figura em pé no altar
            }
            AuriSvcChestBox(-112.4f, 52.4f);
            // A base height of 1.85 equals the first chest's lid top (0.8 + 1.05), so this chest
            // stands on top of the one below it.
            AuriSvcChestBox(-112.4f, 52.4f, 1.85f);
            AuriSvcChestBox(-91.6f, 52.4f);
            // auriSvcChest keeps the world position of this chest, and AuriServicesPeople uses it
            // for the "Abrir o armazém" interactable. This method must therefore run before that
            // one.
            AuriSvcChestBox(-99.4f, 52.4f); auriSvcChest = AW(-99.4f, .8f, 52.4f);

            AuriBrazier(-110, 0, 48.6f);
            AuriBrazier(-94, 0, 48.6f);
        }

        // Baú: corpo e tampa, dois montantes de ouro e a gema brilhando na frente
        void AuriSvcChestBox(float x, float z, float y = .8f)
        {
            // The body is 1.6 wide and 1.1 deep, and the lid overhangs it slightly in z. The gold
            // posts and the gem reach just past the front face at z - 0.6.
            AB(x - .8f, y, z - .55f, x + .8f, y + .8f, z + .55f, C("")); // corpo (caixa do baú)
            AB(x - RiftClose, y + .8f, z - .6f, x + RiftClose, y + 1.05f, z + .6f, C("")); // tampa
            AB(x - .55f, y, z - .63f, x - .4f, y + 1.08f, z + .63f, AGold, false); // moldura de ouro: 2 montantes
            AB(x + .4f, y, z - .63f, x + .55f, y + 1.08f, z + .63f, AGold, false);
            AB(x - .12f, y + .4f, z - .66f, x + .12f, y + RollTime, z - .6f, AGlow, false, 1f); // gema brilhando, de frente
        }

        // Os 4 NPCs de serviço na Cidade de Ouro e as suas estações
        void AuriServicesPeople()
        {
            // Returns early unless the services are built and the near root exists, because every
            // NPC here is parented to auriNear.
            if (!auriSvcBuilt || auriNear == null) return;
            // oficina do Forjador: um ferreiro barbudo
            var pr1 = new System.Random(7171);
            CharacterLook lf = PrimNpcLook(pr1, 0);
            lf.hairStyle = 68; lf.hairO = C("");
            lf.outfitStyle = 14; lf.outfitO = C(""); lf.accentO = C("");
            lf.beard = 11; lf.primFace = 3; lf.runes = 4; lf.cracks = 3; lf.runeColor = 3;
            lf.bodyBuild = 2; lf.bodyHeight = 1;
            AuriSvcNpc("Forjador Haldrum", "Mestre Ferreiro", AW(72, .8f, 55.6f), lf, () =>
            OpenSvcSmith("Forjador Haldrum", C(""), AuriSmithText), Vector3.back);
            // --- O Runomante: mestre das runas ---
            CharacterLook lsty = PrimNpcLook(pr1, 0);
            lsty.hairStyle = 67; lsty.hairO = C("e8edf5");
            lsty.outfitStyle = 3; lsty.outfitO = C(""); lsty.accentO = C("");
            lsty.beard = 10; lsty.primFace = 6; lsty.runes = 6; lsty.cracks = 2;
            lsty.runeColor = 2; lsty.bodyHeight = 2;
            AuriSvcNpc("Runomante Orvaleth", "Mestre das Runas", AW(106.4f, .62f, 57.6f), lsty, () =>
            OpenSvcRunes("Runomante Orvaleth", C(""), AuriRuneText), new Vector3(HomeSeaLevel, 0, -1));
            // --- A Tecelã Sarethra: boutique e guarda-roupa (no (-78.6, 67.8)) ---
            CharacterLook lb = PrimNpcLook(pr1, 1);
            lb.hairStyle = 70; lb.hairO = C("f2ecdc");
            lb.outfitStyle = 9; lb.outfitO = C(""); lb.accentO = C("e2b65a");
            lb.beard = 0; lb.runes = 1; lb.cracks = 0; lb.runeColor = 2;
            lb.accessory = 15; lb.bodyHeight = 1;
            // fixedFacing is set on the Npc that AuriSvcNpc returns, so her orientation stays on
            // the back vector given here.
            AuriSvcNpc("Tecelã Sarethra", "Boutique e guarda-roupa", AW(-78.6f, .8f, 67.8f), lb, () =>
            OpenSvcBoutique("Tecelã Sarethra", C(""), AuriStylistText), Vector3.back).fixedFacing = true;
            // Edits the last entry in interactables, which is taken here as this NPC's talk point.
            // Nothing may be added to the list between these two lines.
            interactables[interactables.Count - 1].radius = 4f; // fala de mais longe (janela)
            // Armazém: a guardiã ao lado dos baús do salão
            CharacterLook lar = PrimNpcLook(pr1, 1);
            lar.hairStyle = 66; lar.hairO = C("");
            lar.outfitStyle = 7; lar.outfitO = C(""); lar.accentO = C("e2b65a");
            lar.beard = 0; lar.primFace = 5; lar.runeColor = 1;
            lar.bodyBuild = 2; lar.bodyHeight = 1;
            AuriSvcNpc("Guardiã Myrthra", "Armazém", AW(-104.8f, .8f, 52.4f), lar, () =>
            OpenSvcStorage("Guardiã Myrthra", C(""), AuriStorageText), Vector3.back);
            // estações: as bigornas e as mesas de runa
            foreach (Vector3 a in auriSvcAnvils) { Vector3 b = a; interactables.Add(new Interactable
                {
                    pos = b, radius = 1.9f, prompt = "Bigorna: forjar armas e armaduras",
                    use = () => StartStation(0, b, b + new Vector3(0, 0, -1.35f))
                });
            }
            // auriSvcTables and auriSvcTableStand are read in parallel by index, so the stand list
            // needs at least as many entries as the table list.
            for (int i = 0; i < auriSvcTables.Count; i++)
            {
                // Copies the values into per-iteration locals so each use lambda captures its own
                // table and stand pair.
                Vector3 a = auriSvcTables[i], b = auriSvcTableStand[i];
                interactables.Add(new Interactable { pos = a, radius = 2.3f,
                    prompt = "Mesa rúnica: gravar runas", use = () => StartStation(1, a, b) });
                SvcCrystal(auriNear, a + Vector3.up * 2.1f, NarrIn, AGlow2, C(""));
            }
            // espelho e baú
            interactables.Add(new Interactable { pos = auriSvcMirror, radius = 2.4f,
                prompt = "Olhar no espelho (mudar o visual)",
                use = OpenWardrobe });
            // auriSvcChest must already be set, by AuriSvcVault, when this runs.
            interactables.Add(new Interactable { pos = auriSvcChest, radius = 2.2f,
                prompt = "Abrir o armazém", use = OpenStorage });
            SvcCrystal(auriNear, auriSvcOrb, 1.5f, AGlow2, C(""));
        }

        // helper: um NPC preso na parte de perto da Cidade de Ouro
        Npc AuriSvcNpc(string name, string role, Vector3 pos, CharacterLook look, Action talk, Vector3 face)
        {
            // SetParent with true keeps the world position that MakeNpc gave the NPC. Only the
            // model root is turned, to look along the normalised face vector.
            var n = MakeNpc(name, role, pos, look, talk);
            n.transform.SetParent(auriNear, true);
            n.model.root.rotation = Quaternion.LookRotation(face.normalized);
            return n;
        }

        // ponto da fonte: a meio caminho entre z=66 e a borda norte menos 18u
        public static Vector2 AuriFountainXZ
            => AuriCenter + new Vector2(0f,
                (66f + (AuriEdge(Mathf.PI * .5f) - 4f - 14f)) * 0.5f);

        /// <summary>
        /// The two corners may come in any order, because min and max are taken per axis before the
        /// offsets are added.
        /// </summary>
        void AB(float x0, float y0, float z0, float x1, float y1, float z1, Color c,
            bool col = true, float glow = 0f, bool far = false, float em = 0f, bool tq = false, bool? solid = null, bool frame = false)
        {
            // Only the col assignment depends on solid. The em merge and the frame-to-far step run
            // on every call.
            if (solid.HasValue) col = solid.Value; glow = Mathf.Max(glow, em); far |= frame;
            // x/z relativos a AuriCenter; y relativo a auriY0
            var b = new WorldGen.Box
            {
                min = new Vector3(AuriCenter.x + Mathf.Min(x0, x1), auriY0 + Mathf.Min(y0, y1),
                    AuriCenter.y + Mathf.Min(z0, z1)),
                max = new Vector3(AuriCenter.x + Mathf.Max(x0, x1), auriY0 + Mathf.Max(y0, y1),
                    AuriCenter.y + Mathf.Max(z0, z1)),
                collide = col, glow = glow > 0
            };
            // Alpha carries the glow strength when there is one. Otherwise the colour is fully
            // opaque.
            c.a = glow > 0 ? glow : 1f;
            b.col = c;
            // Every box goes into the near list. Far boxes are also added to af, so they appear in
            // both meshes.
            an.Add(b);
            if (far)
            {
                b.collide = false; // longe não tem colisão
                af.Add(b);
            }
        }
        void AC(float cx, float cy, float cz, float hx, float hy, float hz, Color c,
            bool col = true, float glow = 0f, bool far = false, float em = 0f, bool tq = false)
        {
            // Converts a centre and half-extents into corners. For example, AC(-102, 4.4, 54.8,
            // .5, .5, .08) spans x from -102.5 to -101.5. The tq argument is not passed on.
            AB(cx - hx, cy - hy, cz - hz, cx + hx, cy + hy, cz + hz, c, col, Mathf.Max(glow, em), far);
        }
        // relativo ao centro (x,z) e a auriY0 (y) → posição no mundo
        Vector3 AW(float x, float y, float z)
            => new Vector3(AuriCenter.x + x, auriY0 + y, AuriCenter.y + z);
        // ruído determinístico do auri
        int AH(float a, float b, int salt)
            => (int)(WorldGen.Hash(Mathf.FloorToInt(a), Mathf.FloorToInt(b), salt) & int.MaxValue);
        /// <summary>
        /// AH masks off the sign bit, so the remainder is in 0..999 and the result is in [0,
        /// 0.999]. Inputs are floored, so all points inside one unit cell share a value.
        /// </summary>
        float AH01(float a, float b, int salt) => (AH(a, b, salt) % 1000) / 1000f;
        /// <summary>
        /// The radius is 182 plus sine terms with 3, 7 and 13 lobes, so it always stays between 145
        /// and 219. At π/2 it is about 182 - 11.9 + 4.2 + 5 = 179.3.
        /// </summary>
        static float AuriEdge(float ang) =>
            182f + 22f * Mathf.Sin(3f * ang + 1f) + 10f * Mathf.Sin(7f * ang + 2f) + 5f * Mathf.Sin(13f * ang);
        // glifo 5×3 feito de caixinhas, num dos 4 planos de parede
        void AGlyph(int id, int axis, float plane, float u, float v, float cell, Color c,
            float glow = 1f, bool far = false)
        {
            // The double modulo keeps the index in range even for a negative id.
            var g = AGlyphs[((id % AGlyphs.Length) + AGlyphs.Length) % AGlyphs.Length];
            for (int row = 0; row < 5; row++) for (int col = 0; col < 3; col++)
            {
                if (g[row][col] != 'X') continue;
                // Row 0 is drawn highest: row r sits at v + (4 - r) * cell.
                float a = u + col * cell, b = v + (4 - row) * cell; // row 0 = topo
                // Axes 0 and 1 put the glyph on a z plane, with axis 1 mirroring u. Axes 2 and 3
                // put it on an x plane, mapping u to -z and to +z. Each cell is 0.14 thick, on the
                // side that each branch picks.
                if (axis == 0)
                    AB(a, b, plane, a + cell, b + cell, plane + .14f, c, false, glow, far);
                else if (axis == 1)
                    AB(-a - cell, b, plane - .14f, -a, b + cell, plane, c, false, glow, far);
                else if (axis == 2)
                    AB(plane, b, -a - cell, plane + .14f, b + cell, -a, c, false, glow, far);
                else
                    AB(plane - .14f, b, a, plane, b + cell, a + cell, c, false, glow, far);
            }
        }
        void AGlyphFlat(int id, float x0, float z0, float cell, float y, Color c,
            float glow = 1f)
        {
            var g = AGlyphs[((id % AGlyphs.Length) + AGlyphs.Length) % AGlyphs.Length];
            for (int row = 0; row < 5; row++) for (int col = 0; col < 3; col++)
            {
                if (g[row][col] != 'X') continue;
                // Lays the glyph on the floor at height y, 0.04 thick. Row 0 ends up at the
                // largest z.
                AB(x0 + col * cell, y, z0 + (4 - row) * cell,
                    x0 + (col + 1) * cell, y + .04f, z0 + (5 - row) * cell, c, false, glow);
            }
        }
        // anel de segmentos em volta de (cx,cz); com alt, os segmentos ímpares na 2ª cor
        void ARing(float cx, float cz, float r, int segs, float size,
            float y0, float h, Color c, bool col = true, float glow = 0f,
            Color? alt = null, bool far = false)
        {
            for (int k = 0; k < segs; k++)
            {
                // Segment k sits at angle 2πk/segs, so the segments are spread evenly around the
                // full circle.
                float a = k * Mathf.PI * 2f / segs;
                // segmentos com altura e tamanho levemente diferentes, pra não coincidirem
                Color cc = (alt.HasValue && k % 2 == 1) ? alt.Value : c;
                // yo cycles through 0, 0.006, 0.012 and 0.018, and ttan grows with k. This gives
                // neighbouring segments slightly different tops and widths.
                float yo = (k % 4) * 0.006f, ttan = k * 0.0015f;
                float half = (size + ttan) * 0.5f, san = (size + ttan * RollTime) * 0.5f;
                float ex = cx + Mathf.Cos(a) * r, ez = cz + Mathf.Sin(a) * r;
                AB(ex - half, y0, ez - san, ex + half, y0 + h + yo, ez + san, cc, col, glow, far);
            }
        }
        // faixas horizontais de linha nas paredes (planos entre x0..x1 e z0..z1, vão y0..y1)
        void AWallLines(float x0, float z0, float x1, float z1,
            float y0, float y1, float step, Color c)
        {
            // The first band is one step above y0, and bands stop 0.3 short of y1. With y0 = 0, y1
            // = 2 and step = 0.5, bands land at 0.5, 1.0 and 1.5. Each band is 0.09 tall and
            // sticks out 0.05 past the footprint.
            for (float l = y0 + step; l < y1 - .3f; l += step)
                AB(x0 - .05f, l, z0 - .05f, x1 + .05f, l + .09f, z1 + .05f, c, false);
        }
        // direção da frente: pro centro, pelo eixo dominante
        static Vector2 AuriFrontDir(float x, float z)
            => Mathf.Abs(z) > Mathf.Abs(x) ? new Vector2(0, -Mathf.Sign(z))
             : new Vector2(-Mathf.Sign(x), 0);

        void BuildAurivantus()
        {
            // Nothing is built outside realm 0.
            if (gen == null || gen.realm != 0) return;
            arng = new System.Random(7070);
            an = new List<WorldGen.Box>();
            af = new List<WorldGen.Box>();
            // Clears every per-build collection so that a rebuild does not keep entries from an
            // earlier one. auriStoneLast is reset to -1.
            auriScroll.Clear(); auriLights.Clear(); auriLightCols.Clear();
            auriMagicCircles.Clear(); auriLots.Clear(); auriInscrList.Clear();
            auriStones.Clear(); auriStoneGrid.Clear();
            auriStoneLast = -1;
            auriGwNear = new AuriWaterMB();
            auriGwFar = new AuriWaterMB();
            // o ilhão fica acima do terreno mais alto debaixo dele
            float yMax = 0f;
            // Samples the terrain on a 17 × 17 grid, every 25 units over ±200. yMax starts at 0,
            // so the base is never computed from a height below 0.
            for (float wx = -200f; wx <= 200f; wx += 25f)
                for (float wz = -200f; wz <= 200f; wz += 25f)
                    yMax = Mathf.Max(yMax, gen.SurfaceHeight(AuriCenter.x + wx, AuriCenter.y + wz));
            auriY0 = yMax + CorruptDonutOuter + 0f;
            // With AuriEdge(π/2) ≈ 179.3, auriZN is about 175.3, the northern limit used for the
            // gate and the stairs.
            auriZN = AuriEdge(Mathf.PI * .5f) - 4f; // norte: o arco

            auriRoot = new GameObject("Aurivantus").transform;
            auriRoot.SetParent(root, false);
            auriNear = new GameObject("Perto").transform; auriNear.SetParent(auriRoot, false);
            auriFar = new GameObject("Longe").transform; auriFar.SetParent(auriRoot, false);

            // The order matters: the stairs read auriZN and auriY0, and the service NPCs further
            // down read positions that the build step stores.
            AuriIsland();
            AuriStairs();
            AuriGate(0, auriZN - 8f);
            AuriPlaza();
            AuriCastle();
            AuriObelisk(0f, -150f);
            AuriRivers();
            AuriBook(95f, -80f);
            AuriLibrary(-100f, -62f);
            AuriMonoliths();
            AuriDistricts();
            AuriRuneStones();
            AuriServicesBuild();
            BuildCorruptAltarAuri();

            // chunks só na parte de perto
            WorldGen.BuildBoxMeshChunked(auriNear, "Aurivantus", an, gen.LitMat, gen.GlowMat,
                true, 64f, true);
            WorldGen.BuildBoxMesh(auriFar, "AurivantusLonge", af, gen.LitMat, gen.GlowMat,
                false, true);
            AuriShrineSetup();
            // The box lists are dropped once the meshes exist, so any AB call after this point
            // would hit a null list.
            an = null; af = null;

            AuriRuntimeFx();
            AuriPeople();
            AuriServicesPeople();
            // The near geometry and its NPCs are left disabled after building.
            auriNear.gameObject.SetActive(false);
        }

        // O ilhão do Aurivantus: chão em ladrilhos de 6u até a borda irregular,
        // mármore no miolo e orla elevada com frisos de ouro
        void AuriIsland()
        {
            for (float wx = -216f; wx <= OpMantoZ; wx += 6f) for (float wz = -216f; wz <= OpMantoZ; wz += 6f)
                {
                    float d = Mathf.Sqrt(wx * wx + wz * wz), edge = AuriEdge(Mathf.Atan2(wz, wx));
                    // Tiles whose centre lies beyond the outline are skipped. Tiles within 6.6 of
                    // the edge form the raised rim.
                    if (d > edge) continue;
                    bool orlaZ = d > edge - 6.6000004f;
                    // C# truncation and a negative remainder still give an alternating pattern.
                    // For example, (0, 0) sums to 0 (true), while (6, 0) sums to 1 and (-6, 0) to
                    // -1, both false.
                    bool alt = ((int)(wx / 6) + (int)(wz / 6)) % 2 == 0;
                    // Within 16 of the edge, one of two sand hues is picked at random. Inward of
                    // that, the checkerboard applies, and marble overrides everything within 60 of
                    // the centre.
                    Color c = d > edge - 16f ? ((AH01(wx, wz, PTile) < .5f) ? C("c9b07a")
                        : C("b8a85a")) : alt ? ASand : C("e1cca4");
                    if (d < 60f) c = alt ? AMarble : AMarble2; // miolo de mármore
                    float wInP41 = AH01(wx, wz, PEmber);
                    // The brightness factor ranges from 0.965 to about 1.015. The new Color also
                    // resets alpha to 1.
                    float vr = 0.965f + wInP41 * .05f;
                    c = new Color(c.r * vr, c.g * vr, c.b * vr);
                    AB(wx - 3, -2.5f, wz - 3, wx + 3, 0, wz + 3, c, far: false);
                    // About one tile in six gets floor spots, but only tiles at least AltarTopR
                    // from the edge.
                    if (d < edge - AltarTopR && AH(wx, wz, PStar) % 6 == 0)
                    {
                        int aa = AH(wx, wz, 20);
                        // manchas claras no chão
                        Color sc = d < 60f ? C("") : ((aa & 1) == 0 ? C("d4bd94") : C("dccaa4"));
                        // aa is non-negative, so each offset is -1.2, 0 or 1.2. Bit 5 adds a
                        // second spot mirrored through the tile centre.
                        float sx = ((aa >> 1) % 3 - 1) * 1.2f, sz = ((aa >> 3) % 3 - 1) * 1.2f;
                        AB(wx + sx - 1.3f, 0, wz + sz - 1f, wx + sx + 1.3f, .03f, wz + sz + 1f, sc, false);
                        if ((aa & 32) != 0)
                            AB(wx - sx - .9f, 0, wz - sz - .9f, wx - sx + .9f, .025f, wz - sz + .9f, sc * .96f, false);
                    }
                    if (!orlaZ) continue;
                    // Leaves the rim open where the northern ramp starts.
                    if (Mathf.Abs(wx) < AltarTopR && wz > 0) continue; // área da rampa
                    if (AuriFallGap(wx, wz)) continue; // queda: sem orla
                    AB(wx - 3, 0, wz - 3, wx + 3, NormDmg, wz + 3, ASand2, far: false);
                    AB(wx - 3, NormDmg, wz - 3, wx + 3, 1.3f, wz + 3, AGoldD, false);
                    // About one rim tile in five carries a lamp.
                    if (AH(wx, wz, 12) % 5 == 0) // luzes na orla
                    {
                        AC(wx, 2.1f, wz, .35f, .8f, .35f, AMarble, false);
                        AC(wx, 3.1f, wz, NarrOut, AltarStepRise, NarrOut, AGlow, false, .6f);
                    }
                }
            // rocha debaixo do ilhão: camadas de 5u, mais fundas perto do centro,
            // com cristais pendurados
            var stoneC = new[] { ARock1, ARock2, ARock3, ARock4 };
            for (float wx = -216f; wx <= OpMantoZ; wx += 12f)
                for (float wz = -216f; wz <= OpMantoZ; wz += 12f)
                {
                    float d = Mathf.Sqrt(wx * wx + wz * wz), edge = AuriEdge(Mathf.Atan2(wz, wx));
                    // Rock columns are skipped within 3 units of the edge.
                    if (d > edge - 3) continue;
                    float t = d / edge;
                    // Depth falls off with relative distance t. At t = 0 it is about 32.5, at t =
                    // 0.5 about 2.5 + 0.67 × 30 ≈ 22.6, and at t = 1 about 2.5, each with ±2.5 of
                    // noise.
                    float depth = 2.5f + (1f - Mathf.Pow(t, 1.6f)) * 30f + (AH01(wx, wz, 13) - .5f) * 5f;
                    float y = -2.5f;
                    for (int k = 0; y > -depth; k++)
                    {
                        // The slab loop goes down in 5-unit layers and clips the last layer at
                        // -depth.
                        float y1 = Mathf.Max(-depth, y - 5f);
                        // The inset grows from 0 at y1 = -4 to 2.5 at y1 = -34, so the underside
                        // narrows as it goes down. At y1 = -19 the inset is 1.25.
                        float inset = Mathf.Clamp01((-y1 - 4f) / 30f) * 2.5f;
                        AB(wx - 6 + inset, y1, wz - 6 + inset, wx + 6 - inset, y,
                            wz + 6 - inset, stoneC[(k + (int)(AH01(wx, wz, 14) * 2)) % 4]);
                        y = y1;
                    }
                    // About one column in six gets a hanging crystal. Of the rest, about one in
                    // seven gets a streak of light on its -z face.
                    if (AH(wx, wz, 15) % 6 == 0) // cristal pendurado
                    {
                        float h01 = 2 + AH01(wx, wz, 16) * 6;
                        AB(wx - .7f, -depth - h01, wz - .7f, wx + .7f, -depth, wz + .7f, AGlow, false, 1f);
                        AB(wx - .35f, -depth - h01 - 1.5f, wz - .35f, wx + .35f, -depth - h01, wz + .35f, AGlow2, false, 1f);
                    }
                    else if (AH(wx, wz, PCrystal) % 7 == 0)
                    {
                        // fio de luz descendo pela face da rocha
                        AB(wx - .2f, -depth + .5f, wz - 6 - .05f, wx + .2f, -2.8f, wz - 6 + .1f, AGlow, false, .6f);
                    }
                }
            // blocos grandes do longe: 1 caixa por 24u
            for (float wx = -216f; wx <= OpMantoZ; wx += 24f) for (float wz = -216f; wz <= OpMantoZ; wz += 24f)
                {
                    // The far blocks are 24 × 24 and carry no noise. They go straight into af,
                    // without going through AB.
                    float d = Mathf.Sqrt(wx * wx + wz * wz), edge = AuriEdge(Mathf.Atan2(wz, wx));
                    if (d > edge - 6) continue;
                    float depth = 2.5f + (1f - Mathf.Pow(d / edge, 1.6f)) * 30f;
                    var b = new WorldGen.Box { min = AW(wx - 12, -depth, wz - 12), max = AW(wx + 12, 0, wz + 12),
                        col = d < 60f ? AMarble : ASand };
                    af.Add(b);
                }
        }

        /// <summary>
        /// Returns true within 9 units of any waterfall point, which leaves the rim open there.
        /// </summary>
        bool AuriFallGap(float x, float z)
        {
            bool catarata = false;
            foreach (var c in AuriFalls)
                if ((new Vector2(x, z) - c).sqrMagnitude < 9f * 9f)
                {
                    return true;
                }
            return catarata;
        }

        // Quedas d'água: pontos na borda do ilhão onde a orla fica aberta
        Vector2[] AuriFalls => auriFallsCache ??= new[] {
            new Vector2(EdgeX(EgAnimR,  1), EgAnimR), new Vector2(EdgeX(EgAnimR, -1), EgAnimR),
            new Vector2(EdgeX(-52, 1), -52) };

        /// <summary>
        /// Steps outward one unit at a time and returns the last x still inside the outline, with a
        /// margin of 2, on the given side. If the loop ends without leaving the outline, it returns
        /// 200 × side.
        /// </summary>
        static float EdgeX(float z, float side)
        {
            for (float x = 0; x < FallFxR; x++)
                if (!AuriInside(x * side, z, 2)) return (x - 1) * side;
            return 200 * side;
        }

        // rampa ao norte do arco: cada degrau desce 0,5u e avança 1,5u até
        // encontrar o terreno lá embaixo
        void AuriStairs()
        {
            // The stairs start 2 units north of auriZN. Each step drops 0.5 and moves 1.5 north.
            float zTop = auriZN + 2f;
            // The first guess reads the terrain 90 units ahead to estimate the step count.
            float yH = gen.SurfaceHeight(AuriCenter.x, AuriCenter.y + zTop + 90f);
            int n = Mathf.Max(20, Mathf.CeilToInt((auriY0 - yH) / 0.5f));
            // Re-reads the terrain at the estimated foot and recomputes the count, adding one
            // step, with a minimum of 20. For example, a 40-unit drop gives 80 steps that end 120
            // ahead. If the terrain there is 38 below, the count becomes 77.
            yH = gen.SurfaceHeight(AuriCenter.x, AuriCenter.y + zTop + n * 1.5f);
            n = Mathf.Max(20, Mathf.CeilToInt((auriY0 - yH) / 0.5f) + 1);
            // The count and the top are stored so the foot arch can be placed after the loop.
            auriStN = n; auriStZTop = zTop;
            for (int k = 0; k < n; k++)
            {
                float yy = -k * 0.5f, a = zTop + k * 1.5f, b = a + 1.5f;
                // A glowing strip marks the front edge of each step. The last argument sends the
                // even steps to the far mesh as well.
                AB(-6f, yy - .12f, b - .08f, 6f, yy - .015f, b + .03f, AGlow, false, 1f,
                    k % 2 == 0);
                foreach (float dir in new[] { -1f, 1f })
                {
                    float x = dir * 6.2f;
                    AB(x - .06f, yy + 1.04f, a, x + .06f, yy + 1.16f, b, AGlow2, false, 1f);
                    AB(x - .06f, yy + 1.04f, a - .06f, x + .06f, yy + 1.66f, a + .06f, AGlow2, false, 1f);
                    // Every sixth step gets a lamp post on each rail.
                    if (k % 6 == 0)
                    {
                        AC(x, yy + .52f, a + .75f, .07f, .52f, .07f, AGlow, false, 1f);
                        AC(x, yy + NormDmg, a + .75f, .17f, .07f, .17f, AGold, false);
                        AC(x, yy + 1.75f, a + .75f, .2f, .32f, .2f, AGlow2, false, 1f);
                    }
                }
                // Steps 4, 13, 22 and so on carry a glyph placed below the tread.
                if (k % 9 == 4)
                    AGlyph(k, 0, a + .6f, -2f, yy - 6f - k % 3, .6f, AGlow);
            }
            // pé da escada: uma arcada sobre a trilha
            float footZ = auriStZTop + auriStN * 1.5f + 1f;
            float footY = -auriStN * 0.5f;
            auriStFootZ = footZ;
            auriStFootY = footY;
            AuriFootArch(footZ, footY);
        }
    }
}
