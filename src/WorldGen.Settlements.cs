/*
 * Places the continent's settlements and builds their scenery. PlaceSettlements turns the static
 * SettleDef recipes into Settlement records, picking each centre in one of three ways: a fixed
 * offset from a port tip, the cheapest slot beside the main road, or a widening ring search around
 * an anchor. It then appends one shrine clearing per settlement to shrineList and flattens the
 * ground around each one. MarkSettlementItems, SettleFloorTop, BuildSettlements and the lookup
 * helpers all read the shared settlements list, so PlaceSettlements must run before them.
 * RaidGrandeur separately lays out a radial set piece of a rune ring, stairs, flame pillars,
 * sentinels and crystals around one point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        // Porto Grandeur: anel de runas, escadaria, pilares com chama, sentinelas e cristais em volta
        void RaidGrandeur(Vector3 p, Color glow, Color stone, Color stone2, Color dark, Zone look)
        {
            float y = p.y, cx = p.x;
            // Accent colour is glow mixed 45% of the way toward white. It marks every fifth rune,
            // alternate stair centres and the pillar and crystal tips.
            Color bright = Color.Lerp(glow, Color.white, 0.45f);
            // anel de runas no chão (uma marca a mais a cada 5)
            for (int i = 0; i < 40; i++)
            {
                // The 40 tiles are spaced 9° apart on a 9.5 radius circle whose centre sits 2
                // units south of p. The marks at i = 0, 5, …, 35 give 8 brighter tiles, each with
                // a small inner tile at radius 8.1.
                float ang = i / 40f * Mathf.PI * 2f;
                float rx = cx + Mathf.Cos(ang) * 9.5f, rz = p.z - 2f + Mathf.Sin(ang) * 9.5f;
                Cube(rx, y + 0.03f, rz, 0.9f, 0.04f, 0.9f, i % 5 == 0 ? bright : glow, false, true, false);
                if (i % 5 == 0) Cube(cx + Mathf.Cos(ang) * 8.1f, y + 0.03f, p.z - 2f + Mathf.Sin(ang) * 8.1f, 0.35f, 0.04f, 0.35f, glow, false, true, false);
            }
            // escadaria descendo pro sul
            float z0 = p.z - 5.2f;
            for (int i = 0; i < 8; i++)
            {
                // Steps sit 2.75 apart starting at z0 = p.z − 5.2, so the eighth step is centred
                // at p.z − 24.45.
                float sz = z0 - i * 2.75f;
                Cube(cx, y - 1f, sz, 6f, 1.06f, 2.65f, i % 2 == 0 ? stone : stone2, true, false, false);
                foreach (float side in new[] { -2.7f, 2.7f }) Cube(cx + side, y + 0.06f, sz, 0.18f, 0.03f, 1.6f, glow, false, true, false);
                Cube(cx, y + 0.06f, sz, 0.7f, 0.03f, 0.7f, i % 2 == 0 ? glow : bright, false, true, false);
            }
            // pilares com chama dos dois lados da escadaria
            for (int i = 0; i < 4; i++)
            {
                // The pillar pairs sit at p.z − 7.2, −12.4, −17.6 and −22.8, between the step
                // centres.
                float pz = z0 - 2f - i * 5.2f;
                foreach (float side in new[] { -4.6f, 4.6f })
                {
                    float px = cx + side;
                    // Pillars get 0.6 shorter per pair (6.5, 5.9, 5.3, 4.7), and every part above
                    // the base is stacked from ph so caps and flames follow the height.
                    float ph = 6.5f - i * 0.6f;
                    Cube(px, y - 0.3f, pz, 1.5f, 0.8f, 1.5f, dark, true, false, false);
                    Cube(px, y + 0.5f, pz, 0.9f, ph, 0.9f, stone, true, false, false);
                    // The glow strip is offset 0.46 on z, just past half of the 0.9 pillar size,
                    // so it sits on the face toward the stairs.
                    Cube(px, y + 0.5f + ph * 0.3f, pz - 0.46f, 0.35f, ph * 0.5f, 0.04f, glow, false, true, false);
                    Cube(px, y + 0.5f + ph, pz, 0.55f, 0.8f, 0.55f, stone2, false, false, false);
                    Cube(px, y + 1.3f + ph, pz, 0.45f, 0.9f, 0.45f, glow, false, true, false);
                    Cube(px, y + 2.2f + ph, pz, 0.22f, 0.45f, 0.22f, bright, false, true, false);
                }
            }
            // sentinelas gigantes nos flancos
            foreach (float side in new[] { -1f, 1f })
            {
                // Each sentinel stands 12.5 to the side and 3.5 south of p.
                var at = new Vector3(cx + side * 12.5f, y, p.z - 3.5f);
                // heroK is 1.9 only while each Sentinel call runs and is put back to 1 right
                // after, so code after this loop sees 1.
                heroC = at; heroK = 1.9f;
                Sentinel(at.x, y, at.z, stone, stone2, dark, glow, look);
                heroK = 1f;
            }
            // cristais em volta (deixa livre a saída da escadaria)
            for (int i = 0; i < 6; i++)
            {
                // Six crystals sit 60° apart on a radius 13 circle around (cx, p.z + 1), rotated
                // 0.5 rad.
                float ang = i / 6f * Mathf.PI * 2f + 0.5f;
                float kx = cx + Mathf.Cos(ang) * 13f, kz = p.z + 1f + Mathf.Sin(ang) * 13f;
                // This skips only crystals that fall south of the stairs and near their axis. For
                // i = 4, ang ≈ 4.69 rad, so kz ≈ p.z − 12 and kx ≈ cx − 0.3, and it is skipped.
                // For i = 3, kz ≈ p.z − 5.2, which is not below p.z − 6, so it is kept.
                if (kz < p.z - 6f && Mathf.Abs(kx - cx) < 7f) continue;
                // Heights cycle through 3, 4.4 and 5.8.
                float kh = 3f + i % 3 * 1.4f;
                Cube(kx, y - 0.2f, kz, 1.2f, kh, 1.2f, glow, false, true, false);
                Cube(kx + 0.8f, y - 0.2f, kz + 0.4f, 0.7f, kh * 0.6f, 0.7f, glow, false, true, false);
                Cube(kx, y - 0.2f + kh, kz, 0.6f, 0.9f, 0.6f, bright, false, true, false);
            }
        }

        // ----- Clareiras dos assentamentos -----
        public bool IsSettlementShrine(int i) => settleShrine0 >= 0 && i >= settleShrine0 && i < settleShrine0 + settleShrineN;
        /// <summary>
        /// Linear scan of settlements. Returns null for an index outside the settlement shrine
        /// range or one with no owner.
        /// </summary>
        public Settlement SettlementOfShrine(int i) { if (!IsSettlementShrine(i)) return null; foreach (var s in settlements) if (s.shrine == i) return s; return null; }

        // ---------- Assentamentos (receitas + colocação temática) ----------
        // Cada um vive numa área pré-atribuída do continente (zona alvo): acampamentos longe da
        // estrada, vilas junto da estrada principal, portos nos dois extremos.
        public Settlement SettlementAt(float x, float z, float pad = 0)   // pad = margem extra em volta do círculo
        { foreach (var s in settlements) { float rr = s.r + pad; float dx = x - s.c.x, dy = z - s.c.y; if (dx * dx + dy * dy < rr * rr) return s; } return null; }
        /// <summary>
        /// True when SettlementAt finds a settlement whose radius plus pad strictly contains the
        /// point. A point exactly at r + pad counts as outside, and the first match in list order
        /// wins.
        /// </summary>
        public bool InSettlement(float x, float z, float pad = 0) => SettlementAt(x, z, pad) != null;

        /// <summary>
        /// Built once on first access and cached in the static settleDefs, so every WorldGen shares
        /// the same array.
        /// </summary>
        static SettleDef[] SettleDefs => settleDefs ?? (settleDefs = MakeSettleDefs());
        /// <summary>
        /// PlaceSettlements works through these in array order, and SettleFree rejects spots within
        /// 650 of settlements already placed. Earlier entries therefore claim space first. kind 2
        /// uses PlacePort, roadSide entries use PlaceRoadVillage, and all others use PlaceWild.
        /// </summary>
        static SettleDef[] MakeSettleDefs() => new[]
        {
            // --- Vilas ---
            new SettleDef(){key="vila_lodobrejo", name="Vila de Lodobrejo", kind=0, style=SettleStyle.Swamp, zone=Zone.Swamp,   anchor=CityPantano, r=FKCastleH, roadSide=true},
            new SettleDef(){key="vila_miragem",   name="Oásis de Miragem", kind=0, style=SettleStyle.Desert, zone=Zone.Desert,  anchor=new Vector2(-7900f, -2800f), r=44f},
            new SettleDef(){key="vila_gelvale",   name="Vila de Gelvale", kind=0, style=SettleStyle.Ice, zone=Zone.Ice,         anchor=CityPicos, r=44f, roadSide=true},
            new SettleDef(){key="vila_raizantiga",name="Vila de Raiz Antiga", kind=0, style=SettleStyle.Forest, zone=Zone.Forest, anchor=new Vector2(-1900f, 2500f), r=44f},
            new SettleDef(){key="vila_pedravelha",name="Vila de Pedravelha", kind=0, style=SettleStyle.Ruins, zone=Zone.Ruins,  anchor=new Vector2(-6600f, 3700f), r=44f},
            // --- Portos (um por extremo do continente) ---
            new SettleDef(){key="porto_leste",    name="Porto Leste", kind=2, style=SettleStyle.PortEast, zone=Zone.Meadow,    anchor=CityPortoLeste, r=ElfOpenR},
            new SettleDef(){key="porto_oeste",    name="Porto Oeste", kind=2, style=SettleStyle.PortWest, zone=Zone.Ice,       anchor=CityPortoOeste, r=ElfOpenR},
            // --- Acampamentos ---
            // Floresta
            new SettleDef(){key="acamp_lenhadores", name="Acampamento dos Lenhadores", kind=1, style=SettleStyle.Camp, zone=Zone.Forest,  anchor=new Vector2(-1100f, 1900f), r=18f},
            new SettleDef(){key="acamp_cacador",    name="Acampamento do Caçador", kind=1, style=SettleStyle.Camp, zone=Zone.Forest,  anchor=new Vector2(-2600f, 2900f), r=18f},
            new SettleDef(){key="acamp_batedores",  name="Clareira dos Batedores", kind=1, style=SettleStyle.Camp, zone=Zone.Forest,  anchor=new Vector2(-1500f, 3400f), r=18f},
            // Pântano
            new SettleDef(){key="acamp_nevoa",      name="Acampamento da Névoa", kind=1, style=SettleStyle.Camp, zone=Zone.Swamp,   anchor=new Vector2(-2600f, -3500f), r=18f},
            new SettleDef(){key="acamp_herboristas",name="Posto dos Herboristas", kind=1, style=SettleStyle.Camp, zone=Zone.Swamp,   anchor=new Vector2(-3900f, -2600f), r=18f},
            // Deserto
            new SettleDef(){key="acamp_caravancara",name="Caravançará do Sol", kind=1, style=SettleStyle.Camp, zone=Zone.Desert,  anchor=new Vector2(-7000f, -3400f), r=18f},
            new SettleDef(){key="acamp_escavadores",name="Acampamento dos Escavadores", kind=1, style=SettleStyle.Camp, zone=Zone.Desert,  anchor=new Vector2(-9700f, -3600f), r=18f},
            new SettleDef(){key="acamp_areiavermelha",name="Posto da Areia Vermelha", kind=1, style=SettleStyle.Camp, zone=Zone.Desert,  anchor=new Vector2(-8300f, -2000f), r=18f},
            // Gelo
            new SettleDef(){key="acamp_montanheses",name="Refúgio dos Montanheses", kind=1, style=SettleStyle.Camp, zone=Zone.Ice,     anchor=new Vector2(-12000f, 1500f), r=18f},
            new SettleDef(){key="acamp_geleira",    name="Acampamento da Geleira", kind=1, style=SettleStyle.Camp, zone=Zone.Ice,     anchor=new Vector2(-13400f, 0f), r=18f},
            // Ruínas
            new SettleDef(){key="acamp_arqueologos",name="Acampamento dos Arqueólogos", kind=1, style=SettleStyle.Camp, zone=Zone.Ruins, anchor=new Vector2(-6200f, 4600f), r=18f},
            new SettleDef(){key="acamp_vigilia",    name="Posto da Vigília", kind=1, style=SettleStyle.Camp, zone=Zone.Ruins,   anchor=new Vector2(-7600f, 3300f), r=18f},
        };

        /// <summary>
        /// Linear scan. Returns the first settlement with that key, or null.
        /// </summary>
        public Settlement SettlementByKey(string key) { foreach (var s in settlements) if (s.key == key) return s; return null; }

        void PlaceSettlements()
        {
            // The reset happens before the realm check, so any realm other than 0 ends with an
            // empty list and settleShrine0 = −1.
            settlements.Clear(); settleShrine0 = -1; settleShrineN = 0;
            if (realm != 0) return;
            foreach (var d in SettleDefs)
            {
                var s = new Settlement { key = d.key, name = d.name, kind = d.kind, style = d.style, zone = d.zone, r = d.r };
                bool ok = (d.kind == 2) ? PlacePort(d, s) : (d.roadSide ? PlaceRoadVillage(d, s) : PlaceWild(d, s));
                // Failed placements are dropped entirely, so every settlement in the list has ok
                // set and a chosen centre.
                if (!ok) continue;
                s.ok = true; settlements.Add(s);
            }
            // clareiras (acampamento/vila: à frente do centro; porto: atrás, do lado da cidade)
            foreach (var s in settlements)
            {
                // Caps shrineList at 92 entries. Settlements after the cap get no shrine index
                // assigned here.
                if (shrineList.Count >= 92) break;
                // The range starts at the first settlement, and clearings are appended one after
                // another, so settlement shrines form the contiguous block that IsSettlementShrine
                // tests.
                if (settleShrine0 < 0) settleShrine0 = shrineList.Count;
                // Camps put the clearing 5.5 ahead of the centre and villages 7. For example, a
                // camp at (100, 200) facing (0, 1) gets its clearing at (100, 205.5). Ports put it
                // behind, 13 for PortWest and 16 for PortEast.
                Vector2 p = s.kind == 2 ? s.c - s.front * (s.style == SettleStyle.PortWest ? 13f : 16f) : s.c + s.front * (s.kind == 1 ? 5.5f : 7f);
                // The shrine is stored with height 0, its zone is computed at the clearing point,
                // and the two lists stay index-aligned.
                s.shrine = shrineList.Count; shrineList.Add(new Vector3(p.x, 0, p.y)); shrineZoneList.Add(ComputeZone(p.x, p.y));
                settleShrineN++;
            }
            // terreno: aplaina o chão de cada assentamento, com rampa suave até o raio externo
            foreach (var s in settlements)
            {
                // flat is the radius that is fully levelled and round is where the ramp meets
                // natural ground. A camp with r = 18 gets flat 13.5 and round 26, and a village
                // with r = 44 gets 38.72 and 62.
                float flat = s.kind == 1 ? s.r * 0.75f : (s.kind == 2 ? s.r * 0.85f : s.r * 0.88f);
                float round = s.r + (s.kind == 1 ? 8f : (s.kind == 2 ? 6f : 18f));
                if (s.style == SettleStyle.Swamp)
                {   // Pântano: leito baixo alagado, com um miolo seco no centro
                    // The swamp bed is levelled to 0.2 over the whole area first, then the second
                    // call raises a core at height 2 over a smaller radius. The order matters
                    // because the core must overwrite the bed.
                    Flatten(s.c.x, s.c.y, 0.2f, flat, round, true);
                    Flatten(s.c.x, s.c.y, 2f, ElfFloor, 19, true);
                }
                else
                {
                    Flatten(s.c.x, s.c.y, s.g, flat, round, true);
                    // The pool centre is 22 from the village centre along front rotated 90°
                    // counter-clockwise, and it is levelled to height 0.
                    if (s.style == SettleStyle.Desert)                       // oásis: poça rebaixada ao lado da vila
                    { var dockP = s.c + new Vector2(-s.front.y, s.front.x) * 22f; Flatten(dockP.x, dockP.y, 0f, 6f, LotHalf, true); }
                }
            }
        }

        // Chão quantizado do ponto, nunca abaixo de 2.
        float SetGround(Vector2 p) => Mathf.Max(2f, Quantize(RawHeight(p.x, p.y)));
        // base do assentamento: desnível pequeno no centro e em dois anéis de 12 sondas, e tudo acima d'água.
        bool SettleFlatEnough(Vector2 c, float r, float maxDiff)
        { float mn, mx, h = mn = mx = RawHeight(c.x, c.y);
          // Probes run in 12 directions 30° apart.
          for (int i = 0; i < 12; i++) { float a = i * Mathf.PI / 6f;
            // k = 1 and k = 2 put the probes at r/2 and r, giving 24 samples plus the centre.
            for (int k = 1; k <= 2; k++) { float d = RawHeight(c.x + Mathf.Cos(a) * r * k * 0.5f, c.y + Mathf.Sin(a) * r * k * 0.5f); mn = Mathf.Min(mn, d); mx = Mathf.Max(mx, d); } }
          // Passes only if the spread of all samples is within maxDiff and even the lowest sample
          // is above 1.2.
          return mx - mn <= maxDiff && mn > 1.2f; }

        /// <summary>
        /// Any failed check rejects the spot. The zone test is skipped when checkZone is false.
        /// </summary>
        bool SettleFree(Vector2 p, float r, Zone want, bool checkZone)
        {
            if (ContinentL(p.x, p.y) < 0.15f || OnIsland(p)) return false;            // no mar/praia/ilha, fora do continente
            if (checkZone && ComputeZone(p.x, p.y) != want) return false;
            if (InElfCity(p.x, p.y) || (p - CityElfica).sqrMagnitude < 2560000f) return false;   // 1.6 km da Cidade Élfica
            if ((p - CityDunas).sqrMagnitude < 810000f) return false;                   // 900 m da Cidade das Dunas
            if (Vector2.Distance(p, new Vector2(bossPos.x, bossPos.z)) < 700f) return false;   // 700 m do boss do reino
            foreach (var b in worldBosses) if (Vector2.Distance(p, new Vector2(b.pos.x, b.pos.z)) < 260f) return false;  // área de cada world boss
            // This compares against every shrine already in shrineList. During placement the
            // settlement clearings are not there yet, because they are appended after all
            // placements finish.
            for (int i = 0; i < shrineList.Count; i++) if (Vector2.Distance(p, new Vector2(shrineList[i].x, shrineList[i].z)) < r + 70f) return false;   // assentamento inteiro + 70 m das clareiras
            // Only settlements placed earlier in this pass are in the list, so the result depends
            // on the order of SettleDefs.
            foreach (var o in settlements) if (Vector2.Distance(p, o.c) < 650f) return false;          // um assentamento não invade o outro
            // nada em cima dos trilhos: 16 pontos de um anel 20 m fora do raio + centro
            for (int i = 0; i < ElfSpotRuneOrb; i++) { float a = i * Mathf.PI / 8f;
                // A candidate fails if any ring probe at r + 20 hits TrainKeep.
                if (TrainKeep(p.x + Mathf.Cos(a) * (r + 20f), p.y + Mathf.Sin(a) * (r + 20f))) return false; }
            // The centre point is also tested.
            return !TrainKeep(p.x, p.y);
        }
        bool PlaceWild(SettleDef d, Settlement s)
        {
            // Camps tolerate a 7 height spread, while other wild settlements use ElfFloor.
            float maxDiff = d.kind == 1 ? 7f : ElfFloor;
            // Search rings grow 50 at a time up to 1600 from the anchor, and the first spot that
            // passes is taken.
            for (float dist = 0; dist <= 1600f; dist += 50f)
            {
                // The number of candidates grows with the ring's circumference divided by
                // CapitalWall. At dist = 0 there is a single candidate, the anchor itself.
                int n = Mathf.Max(1, Mathf.RoundToInt(dist * 2f * Mathf.PI / CapitalWall));
                for (int k = 0; k < n; k++)
                {
                    // Each ring's starting angle is rotated by dist × 0.013 rad, so candidates on
                    // consecutive rings do not line up on the same rays.
                    float a = k / (float)n * Mathf.PI * 2f + dist * 0.013f;
                    Vector2 p = d.anchor + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * dist;
                    if (RoadDist(p.x, p.y) < d.r + 40f) continue;               // nada em cima ou colado na estrada
                    if (!SettleFree(p, d.r, d.zone, true)) continue;            // longe de cidades/bosses/outros assentamentos
                    if (!SettleFlatEnough(p, d.r, maxDiff)) continue;           // chão plano o bastante
                    // front points from the spot toward the world origin. For p = (−1100, 1900) it
                    // is about (0.50, −0.87). The zone is recomputed at the chosen spot.
                    s.c = p; s.g = SetGround(p); var tp = -p; s.front = tp.sqrMagnitude > 1 ? tp.normalized : Vector2.up; s.zone = ComputeZone(p.x, p.y);   // frente virada pro centro do mapa
                    return true;
                }
            }
            // Returns false when no ring has a valid spot, and PlaceSettlements then skips this
            // settlement.
            return false;
        }
        bool PlaceRoadVillage(SettleDef d, Settlement s)
        {
            var pts = MainRoad;
            // Falls back to the wild search when the road has fewer than 3 points.
            if (pts == null || pts.Length < 3) return PlaceWild(d, s);
            int bi = 1; float best = float.MaxValue;
            // Finds the interior road vertex nearest the anchor. The endpoints are excluded so
            // that bi − 1 and bi + 1 are always valid.
            for (int i = 1; i < pts.Length - 1; i++) { float dd = (pts[i] - d.anchor).sqrMagnitude; if (dd < best) { best = dd; bi = i; } }
            // dir is the road direction estimated from the two neighbours, and perp is dir rotated
            // 90° to the left.
            Vector2 dir = (pts[bi + 1] - pts[bi - 1]).normalized, perp = new Vector2(-dir.y, dir.x);
            Vector2 pick = Vector2.zero; int pickCost = int.MaxValue;   // candidato de menor custo ao lado da estrada
            foreach (float along in new[] { 0f, 70f, -70f, 140f, -140f })
            foreach (int sd in new[] { 1, -1 })
            {
                // There are 10 candidates: 5 offsets along the road times 2 sides, each r + 40
                // from the road vertex.
                Vector2 a = pts[bi] + dir * along + perp * sd * (d.r + 40f);
                int bad = 0;                                            // 81 sondas do pátio: trilho pesa mais que água
                for (int gx = -4; gx <= 4; gx++) for (int gz = -4; gz <= 4; gz++)
                { var pt = a + new Vector2(gx, gz) * (d.r / 3.2f);
                  if (TrainKeep(pt.x, pt.y)) bad += ElfSpotStoreKeeper;
                  if (RawHeight(pt.x, pt.y) < 1.2f && d.style != SettleStyle.Swamp) bad += 2; }   // Pântano: várzea, não falta d'água
                // A candidate that is not flat enough takes a flat penalty of 25. The tolerance is
                // 18 for Ice and 12 otherwise, and Swamp is exempt.
                if (!SettleFlatEnough(a, d.r, d.style == SettleStyle.Ice ? 18f : 12f) && d.style != SettleStyle.Swamp) bad += 25;
                // The comparison is strict, so on ties the earliest candidate wins, which is the
                // one directly beside the vertex on the left side.
                if (bad < pickCost) { pickCost = bad; pick = a; }
            }
            // Always succeeds and takes the cheapest candidate even if its cost is high.
            s.c = pick; s.g = SetGround(pick);
            // front faces the nearest road vertex.
            var pd = pts[bi] - pick; s.front = pd.sqrMagnitude > 1 ? pd.normalized : Vector2.up; s.zone = ComputeZone(pick.x, pick.y);
            return true;
        }
        bool PlacePort(SettleDef d, Settlement s)
        {
            // porto fixo na ponta leste/oeste, recuado r+8 pra dentro da terra
            bool east = d.style == SettleStyle.PortEast;
            var th = east ? PortEast : PortWest; var outE = east ? new Vector2(1, 0) : new Vector2(-1, 0);
            // The centre is moved r + 8 inland from the port tip, opposite the seaward direction.
            s.c = th - outE * (d.r + 8f);
            // The ground is fixed at 2 here rather than sampled.
            s.g = 2f;                         // solo do assentamento
            s.front = outE; s.zone = ComputeZone(s.c.x, s.c.y);   // frente voltada pro mar
            return true;
        }

        void MarkSettlementItems()
        {
            // All four sets are rebuilt from scratch on every call, so a call with no settlements
            // leaves them empty rather than null.
            settleSpots = new HashSet<int>(); settleChests = new HashSet<int>(); settleVeins = new HashSet<int>(); settleLumber = new HashSet<int>();
            if (settlements.Count == 0) return;
            // Boss spawns are never marked. Spawns use a 34 margin while chests, veins and lumber
            // trees use 4.
            for (int i = 0; i < spawns.Count; i++) if (!spawns[i].boss && InSettlement(spawns[i].pos.x, spawns[i].pos.z, 34)) settleSpots.Add(i);
            for (int i = 0; i < chests.Count; i++) if (InSettlement(chests[i].x, chests[i].z, 4)) settleChests.Add(i);
            for (int i = 0; i < veins.Count; i++) if (InSettlement(veins[i].pos.x, veins[i].pos.z, 4)) settleVeins.Add(i);
            for (int i = 0; i < lumberTrees.Count; i++) if (InSettlement(lumberTrees[i].pos.x, lumberTrees[i].pos.z, 4)) settleLumber.Add(i);
        }
        /// <summary>
        /// Removes every element whose value, not its position, is in marked. It iterates backward
        /// so RemoveAt does not skip the next item, and a null or empty set does nothing.
        /// </summary>
        static void DropMarked(List<int> into, HashSet<int> marked)
        { if (marked == null || marked.Count == 0) return; for (int i = into.Count - 1; i >= 0; i--) if (marked.Contains(into[i])) into.RemoveAt(i); }

        // altura do solo da célula do ponto.
        float SettleG(float x, float z) { CellBase(Mathf.FloorToInt(x), Mathf.FloorToInt(z), out float g, out _, out _); return g; }

        /// <summary>
        /// Snaps the point onto a grid of floor tiles in villages and ports. It returns the tile
        /// top only when that raises the ground by less than 0.6, and returns ground otherwise.
        /// Camps have no tiles, and the first matching settlement wins.
        /// </summary>
        public float SettleFloorTop(float x, float z, float ground)
        {
            foreach (var s in settlements)
            {
                float R, step, h; bool clip;
                // Swamp villages use a radius 12 floor at height 2 to match their dry core, and
                // other villages use radius 13 at s.g.
                if (s.kind == 0) { bool sw = s.style == SettleStyle.Swamp; R = sw ? 12f : 13f; step = 3f; h = sw ? 2f : s.g; clip = true; }
                else if (s.style == SettleStyle.PortEast) { R = 16f; step = 4f; h = s.g; clip = false; }
                else if (s.style == SettleStyle.PortWest) { R = ElfFloor; step = 3.5f; h = s.g; clip = false; }
                else continue;
                float dx2 = x - s.c.x, dz2 = z - s.c.y;         // AABB rápido
                if (Mathf.Abs(dx2) > R + step || Mathf.Abs(dz2) > R + step) continue;
                // N is the number of steps across the diameter, and the small epsilon keeps exact
                // divisions from flooring one short.
                int N = Mathf.FloorToInt(2f * R / step + 0.0001f);
                // With R = 13 and step = 3, N = 8 and the tiles sit at −13, −10, …, 11. dx2 = 12.4
                // rounds to qi = 8, giving qx = 11 with a 1.4 gap, which passes. dx2 = 12.9 rounds
                // to 9, is clamped to 8, leaves a 1.9 gap and is rejected.
                int qi = Mathf.Clamp(Mathf.RoundToInt((dx2 + R) / step), 0, N), qj = Mathf.Clamp(Mathf.RoundToInt((dz2 + R) / step), 0, N);
                float qx = -R + qi * step, qz = -R + qj * step;
                if (Mathf.Abs(dx2 - qx) > step * 0.5f + 0.01f || Mathf.Abs(dz2 - qz) > step * 0.5f + 0.01f) continue;
                // Village floors are clipped to a circle, while port floors stay square.
                if (clip && qx * qx + qz * qz > R * R) continue;
                float top = h + 0.06f;
                // Never lowers the ground, and ignores tiles that would sit 0.6 or more above it.
                return (top >= ground && top - ground < 0.6f) ? top : ground;   // ergue no máx 60 cm do chão natural
            }
            return ground;
        }

        void BuildSettlements()
        {
            foreach (var s in settlements)
            {
                switch (s.style)
                {
                    case SettleStyle.Camp: BuildCamp(s); break;
                    case SettleStyle.PortEast: BuildPortEast(s); break;
                    case SettleStyle.PortWest: BuildPortWest(s); break;
                    // Swamp, Desert, Ice, Forest and Ruins styles all fall through to
                    // BuildVillage. Ports skip the road path below because their builders pave on
                    // their own.
                    default: BuildVillage(s); break;
                }
                // acampamentos e vilas perto da estrada ganham um caminho até ela
                if (s.kind != 2 && RoadDist(s.c.x, s.c.y) < s.r + 150f) BuildSettlePath(s);
            }
            // BuildPortEast/West pavimentam por conta própria — sem dupla.
        }

        // Caminho do assentamento até a estrada mais próxima.
        void BuildSettlePath(Settlement s)
        {
            var dir = s.front;
            // The path starts at the settlement's edge: 13 out for Swamp, which matches the dry
            // core, and 0.9r for the others.
            var p = s.c + dir * (s.style == SettleStyle.Swamp ? 13f : s.r * 0.9f);
            // The path advances 2.2 per tile for at most 75 tiles, about 165 in total. Because it
            // follows front, which for wild settlements faces the map origin, it can end before
            // reaching a road.
            float len = 2.2f;
            var c1 = s.style == SettleStyle.Desert ? Rgb(246, 236, 196) : s.style == SettleStyle.Ice ? Rgb(218, 220, 230) : s.style == SettleStyle.Ruins ? Rgb(150, 145, 140) : Rgb(176, 162, 114);
            // The second colour is the first darkened by 12%, and the two alternate along the
            // path.
            var c2 = Color.Lerp(c1, Color.black, 0.12f);
            for (int i = 0; i < 75; i++)
            {
                // Stops once within 3 of the road.
                if (RoadDist(p.x, p.y) < 3f) break;
                float g = SettleG(p.x, p.y);
                if (g < 1f && s.style != SettleStyle.Swamp) break;     // Pântano: o caminho atravessa a água sobre palafitas; no resto, água = fim
                bool water = g < 1f;
                // Water tiles sit at 1.45 on a post that rises from −1.5.
                float h = water ? 1.45f : g;
                if (water) Cube(p.x, -1.5f, p.y, 0.3f, h + 1.5f, 0.3f, Rgb(100, 82, 62), false, false, false);   // palafita dos tijolos d'água
                Cube(p.x, h - 0.02f, p.y, 2f, water ? 0.25f : 0.1f, 2f, (i % 2 == 0) ? c1 : c2, water, false, false);
                p += dir * len;
            }
        }
    }
}
