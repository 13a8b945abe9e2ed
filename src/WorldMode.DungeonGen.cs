/*
 * Builds one cave dungeon instance from seeded random generators, so the same inputs always give
 * the same layout. A random walk on a small square grid of room nodes, plus side rooms, becomes
 * world-space room centres and radii. These are rasterised into the floor mask dFloor and per-cell
 * ceiling heights dCeil. Greedy row scans then turn floor cells, ceilings and solid rock into box
 * lists, and pillars, stalactites, props and lights are added on top before three chunked mesh
 * builds run. Last, it places the start point and portals, queues enemy rooms or the boss in
 * dPending / dPendingBoss, and builds the map; every step after rasterisation reads dFloor and
 * dCeil, so that order must hold.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Masmorra em caverna ORGÂNICA: o piso é marcado por um campo de formas — uma sala
        // base + salas satélites em volta + caminhos sinuosos em curva — e cada célula do piso
        // recebe uma ALTURA (teto baixo no caminho; teto alto perto das salas).
        // Rochas e estalactites são heightmaps (rocha por fora, ar por baixo = caverna).
        void GenerateDungeon(int idx, int depth)
        {
            // vs acts as the cell width throughout: radii are divided by it to get cell spans, and
            // half of it pads each box edge so boxes of neighbouring cells meet without gaps.
            const float vs = 2f;
            // The previous instance is cleared before the new root is created, so a second call
            // does not leave the old geometry alongside the new.
            ClearDungeonInstance();
            dungeonRoot = new GameObject("Dungeon").transform;
            dungeonRoot.SetParent(root, false);
            // Both progress flags start false for every freshly generated dungeon.
            dungeonCleared = dungeonChestOpen = false;
            float floorY = dungeonFloorY;
            // Heroica: cavernas em escala ×1.5 numa grade maior.
            dHero = InstHeroic && !inOpen;
            // dGridN takes the larger size only in heroic mode, which is itself never on in open
            // mode.
            dGridN = dHero ? 640 : 372;
            // The pending lists are emptied here and refilled only at the end, once rooms are
            // known.
            dPending.Clear();
            dPendingBoss = null;
            // The layout seed depends only on openIdx in open mode; otherwise it mixes idx, depth,
            // the owner value modulo 100000 and a heroic offset. rng is also consumed later by
            // pillars, stones, props and enemy placement, so adding or removing any rng draw
            // earlier shifts everything after it.
            var rng = new System.Random(inOpen ? 77000 + openIdx * 131
                : SkyLotPrice + idx * 31 + depth * 977 + (int)(dungeonOwner % 100000) + (dHero ? 50021 : 0));
            var theme = CaveKit.ThemeOf(dungeonZone);
            var pal = CaveKit.Palette(theme);
            if (inOpen) pal = OpenThemePal(dungeonZone, pal);
            var floorCol = pal.floor; var floorCol2 = pal.floor2; var wallCol = pal.wall;
            var rockB = pal.wall2; var inkCol = pal.accent;
            // Deeper levels darken the floor colours by 15% and the wall colour by 12%; depth 0
            // keeps the palette unchanged.
            if (depth > 0) { floorCol = Color.Lerp(floorCol, Color.black, 0.15f); floorCol2 = Color.Lerp(floorCol2, Color.black, 0.15f); wallCol = Color.Lerp(wallCol, Color.black, 0.12f); }

            // ===== O campo de células do piso (orgânico) =====
            // Sala base + salas satélites em volta + caminhos sinuosos: cada salão guarda o
            // centro e o raio, e a ALTURA de cada célula sai desse campo.
            var prd = new System.Random((inOpen ? 51000 + openIdx * 173 : 6100 + idx * 59 + depth * 811 + (int)(dungeonOwner % 100000)) ^ 0x5BD1);
            float vegKeep = CaveVegK;
            // openN is the side of the node grid, openCell the world spacing between node centres,
            // and openScale scales radii and enemy scatter; all three are larger in heroic mode.
            int openN = dHero ? 7 : 6;
            float openCell = dHero ? 168f : 112f;
            float openScale = dHero ? 1.5f : 1f;
            var gcells = new HashSet<Vector2Int>();
            var gpoints = new List<Vector2Int>();
            // Each link becomes a winding corridor later; side rooms add links from an existing
            // room as well.
            var links = new List<KeyValuePair<Vector2Int, Vector2Int>>();  // pares de salões ligados por corredor
            // The walk starts on row 0 at column 2–3 (2–4 in heroic mode), since Next(2) yields 0
            // or 1 and Next(3) yields 0–2.
            var gcur = new Vector2Int(2 + rng.Next(dHero ? 3 : 2), 0);
            gcells.Add(gcur); gpoints.Add(gcur);
            // Normal runs aim for 9–12 rooms out of the 36 cells of the 6×6 grid; heroic runs aim
            // for PHay plus 0–3.
            int targetRooms = dHero ? PHay + rng.Next(4) : 9 + rng.Next(4);
            Vector2Int[] gsteps = { new Vector2Int(0, 1), new Vector2Int(1, 0), new Vector2Int(-1, 0), new Vector2Int(0, -1) };
            // guard caps the walk at 400 attempts, so a walk that keeps hitting walls or its own
            // cells ends with fewer rooms than targetRooms.
            for (int guard = 0; guard < 400 && gpoints.Count < targetRooms; guard++)
            {
                // tende a seguir em frente: o caminho leva do spawn ao santuário
                Vector2Int ds = gsteps[rng.NextDouble() < 0.45 ? 0 : rng.Next(4)];
                // Step (0,1) is forced 45% of the time and is also one of the four uniform choices
                // otherwise, so the walk moves toward higher rows with probability 0.45 + 0.55 ×
                // 0.25 ≈ 0.59.
                Vector2Int np = gcur + ds;
                // Out-of-grid or already occupied targets are rejected without a link.
                if (np.x < 0 || np.x >= openN || np.y < 0 || np.y >= openN || gcells.Contains(np))
                {
                    // On every 25th attempt (guard 24, 49, …) the walk jumps to a random existing
                    // room. The next accepted step then links from that room, which creates a
                    // branch instead of a dead end.
                    if (guard % 25 == 24) gcur = gpoints[rng.Next(gpoints.Count)];
                    continue;
                }
                // The link is recorded before gcur moves, so Key is always the already-existing
                // room and Value the new one.
                links.Add(new KeyValuePair<Vector2Int, Vector2Int>(gcur, np));
                gcur = np; gcells.Add(gcur); gpoints.Add(gcur);
            }
            // lastNode is the final cell the walk reached, not necessarily the farthest. It
            // becomes the sanctuary at depth 0 or the boss room deeper down.
            var lastNode = gcur;
            for (int o = 0; o < (dHero ? 6 : 4); o++)   // salões laterais presos a outros salões
            {
                // The index runs from 1 to Count−2, because Next(max(1, Count−2)) yields
                // 0…Count−3. This excludes the start room and the most recently added point. Side
                // rooms added in earlier iterations can themselves get side rooms.
                var from = gpoints[1 + rng.Next(Mathf.Max(1, gpoints.Count - 2))];
                // Up to eight random directions are tried, and the loop stops at the first free
                // neighbour. If all fail, this iteration adds no side room.
                for (int t = 0; t < 8; t++)
                {
                    Vector2Int np = from + gsteps[rng.Next(4)];
                    if (np.x < 0 || np.x >= openN || np.y < 0 || np.y >= openN || gcells.Contains(np)) continue;
                    links.Add(new KeyValuePair<Vector2Int, Vector2Int>(from, np));
                    gcells.Add(np); gpoints.Add(np);
                    break;
                }
            }
            // posição e raio de cada salão do campo
            var gpos = new Dictionary<Vector2Int, Vector3>();
            var grad = new Dictionary<Vector2Int, float>();
            foreach (var cgc in gcells)
            {
                // x is centred on the grid around dOrigin with ±8 jitter, and z grows with the row
                // from a base of 42 (100 heroic) with ±7 jitter. For example, with openN 6 and
                // cell (2,0): x = (2 − 2.5) × 112 = −56, z ≈ 42.
                Vector3 gp = dOrigin + new Vector3((cgc.x - (openN - 1) * 0.5f) * openCell + (float)(rng.NextDouble() * 16 - 8),
                                                   0,
                                                   cgc.y * openCell + (dHero ? 100f : 42f) + (float)(rng.NextDouble() * 14 - 7));
                gpos[cgc] = gp;
                // The sanctuary or boss room is 56 wide and the start room 26; others get TrSpeed
                // plus up to 13. All of these are multiplied by openScale, so heroic rooms are
                // 1.5× larger.
                grad[cgc] = (cgc == lastNode ? 56f
                    : cgc == gpoints[0] ? 26f
                    : TrSpeed + (float)rng.NextDouble() * 13f) * openScale;
            }
            // Piso por caverna + corredores baixos entre os salões, em trechos espaçados.
            dFloor = new bool[GridN * GridN];
            // fieldPhase offsets every Perlin sample below: floor outlines, corridor sway, ceiling
            // noise, rock heights and wall blocks. Each layout therefore looks different even with
            // identical node positions.
            float fieldPhase = (float)rng.NextDouble() * 100f;
            foreach (var cgc in gcells)
            {
                Vector3 gp = gpos[cgc];
                float gr = grad[cgc];
                Vector2Int gg = WorldCell(gp);
                // span bounds the square scan around each room in cells. For example, gr 26 gives
                // span = ceil(30 / 2) = 15 cells each way.
                int span = Mathf.CeilToInt((gr + 4f) / vs);
                for (int cz = gg.y - span; cz <= gg.y + span; cz++)
                    for (int cx = gg.x - span; cx <= gg.x + span; cx++)
                    {
                        // A two-cell border is never marked floor, so the outer ring stays rock.
                        // This also keeps the neighbour checks in the wall-block pass inside the
                        // array.
                        if (cx < 2 || cz < 2 || cx >= GridN - 2 || cz >= GridN - 2) continue;
                        Vector3 cw = CellWorld(cx, cz);
                        float dc = Combat.Flat(cw - gp).magnitude;
                        float ng = Mathf.Atan2(cw.z - gp.z, cw.x - gp.x);
                        // Noise is sampled on a circle of radius 1.5 in noise space by angle, so
                        // the outline wobbles smoothly and closes without a seam. The offset is
                        // ±0.25 × gr, and adding the node's coordinates gives each room its own
                        // shape.
                        float onoise = (Mathf.PerlinNoise(Mathf.Cos(ng) * 1.5f + fieldPhase + cgc.x, Mathf.Sin(ng) * 1.5f + fieldPhase + cgc.y) - 0.5f) * gr * 0.5f;
                        // Cells only ever become floor here; overlapping rooms simply union.
                        if (dc < gr + onoise) dFloor[GI(cx, cz)] = true;
                    }
            }
            foreach (var link in links)
            {
                Vector3 a = gpos[link.Key], b2 = gpos[link.Value];
                // Samples are spaced 0.75 × vs apart so the stamped discs overlap without gaps.
                // For example, 112 units between rooms gives ceil(112 / 1.5) = 75 steps.
                int steps = Mathf.CeilToInt((b2 - a).magnitude / (vs * 0.75f));
                for (int si = 0; si <= steps; si++)
                {
                    float ft = (float)si / steps;
                    Vector3 wp = Vector3.Lerp(a, b2, ft);
                    Vector3 perp = Vector3.Cross(Vector3.up, (b2 - a).normalized);
                    // The sideways sway follows one full sine period along the corridor, up to 4
                    // units (6 heroic). Because the phase at ft 0 and ft 1 differs by exactly 2π,
                    // both ends are shifted by the same amount.
                    wp += perp * Mathf.Sin(ft * Mathf.PI * 2f + fieldPhase) * (dHero ? 6f : 4f);
                    Vector2Int cc = WorldCell(wp);
                    // The brush radius is 6 cells (9 heroic), widened by one where sin(πft) > 0.6,
                    // roughly the middle 60% of the corridor.
                    int rad = (dHero ? 9 : 6) + (Mathf.Sin(ft * Mathf.PI) > 0.6f ? 1 : 0);
                    for (int dz = -rad; dz <= rad; dz++)
                        for (int dx = -rad; dx <= rad; dx++)
                        {
                            // The +1 lets the disc include cells just past the exact radius,
                            // rounding its outline.
                            if (dx * dx + dz * dz <= rad * rad + 1)
                            {
                                int cx = cc.x + dx, cz = cc.y + dz;
                                if (cx >= 2 && cz >= 2 && cx < GridN - 2 && cz < GridN - 2) dFloor[GI(cx, cz)] = true;
                            }
                        }
                }
            }
            // altura do TETO de cada célula: baixo no corredor; cresce perto das salas
            dCeil = new float[GridN * GridN];
            // Only floor cells get a ceiling height; rock cells keep 0 and are never read as
            // ceilings.
            for (int z = 0; z < GridN; z++)
                for (int x = 0; x < GridN; x++)
                {
                    int i = GI(x, z);
                    if (!dFloor[i]) continue;
                    Vector3 w = CellWorld(x, z);
                    // Corridors start at TunCeil; room proximity can only raise this, never lower
                    // it.
                    float ha = TunCeil;
                    foreach (var me in gcells)
                    {
                        float d = Combat.Flat(w - gpos[me]).magnitude;
                        float rr = grad[me];
                        if (d < rr * 1.15f)
                        {
                            // Within 1.15 × the radius, q falls linearly from 1 at the centre to
                            // 0, and the power 0.65 keeps the dome high for longer. For example, r
                            // 56 at the centre adds 56 × 0.55 = 30.8; at q 0.5 it adds about 0.637
                            // × 30.8 ≈ 19.6. Taking the maximum over rooms means overlaps use the
                            // tallest dome.
                            float q = Mathf.Clamp01(1f - d / (rr * 1.15f));
                            ha = Mathf.Max(ha, TunCeil + Mathf.Pow(q, 0.65f) * rr * (dHero ? 0.62f : 0.55f));
                        }
                    }
                    // A low-frequency noise term adds ±RuneTrigger/2 of variation.
                    ha += (Mathf.PerlinNoise(x * 0.21f + fieldPhase, z * 0.21f - fieldPhase) - 0.5f) * RuneTrigger;
                    // Rounding to whole units makes neighbouring cells share exact heights, which
                    // lets the greedy ceiling pass merge long runs into single boxes.
                    dCeil[i] = Mathf.Round(ha);
                }
            // Rochas e estalactites (heightmaps) — tudo num único lote (dungeonRoot).
            var dBoxes = new List<WorldGen.Box>();
            // dBoxes is the only list later built with colliders; dDecor and dHang are visual
            // only. dHang holds everything hanging from the ceiling.
            var dDecor = new List<WorldGen.Box>();
            var dHang = new List<WorldGen.Box>();
            // rockBottom is handed to the sink together with the three lists it appends to.
            float rockBottom = floorY + 10f;
            var sink = new CaveKit.Sink(dBoxes, dDecor, dHang, rockBottom);
            sink.particles = GfxPrefs.ParticleScale;
            // rockFar is the darkest end of the ceiling colour blend below.
            Color rockFar = Color.Lerp(rockB, Color.black, 0.35f);  // a camada de pedra mais funda
            // Greedy por fatias: chão + teto nas células de piso, rocha maciça no resto.
            for (int z = 0; z < GridN; z++)
            {
                // Each row is split into maximal runs of equal floor state, and each run becomes
                // one box, which cuts the box count versus one box per cell.
                int x0 = 0;
                while (x0 < GridN)
                {
                    if (dFloor[GI(x0, z)])
                    {
                        int sh = CaveShade(x0, z, fieldPhase);
                        // A floor run also ends where CaveShade changes, so each box keeps one
                        // floor colour.
                        int end = x0;
                        while (end + 1 < GridN && dFloor[GI(end + 1, z)] && CaveShade(end + 1, z, fieldPhase) == sh) end++;
                        Vector3 a = CellWorld(x0, z) - new Vector3(vs * 0.5f, 0, vs * 0.5f);
                        Vector3 b2 = CellWorld(end, z) + new Vector3(vs * 0.5f, 0, vs * 0.5f);
                        // Floor slabs are one unit thick, from floorY−1 up to floorY, with a top
                        // face.
                        sink.Col(dBoxes, new Vector3(a.x, floorY - 1f, a.z), new Vector3(b2.x, floorY, b2.z),
                            CaveFloorCol(sh, pal, floorCol, floorCol2, rockB), top: true, pile: false);
                        int x = x0;
                        while (x <= end)
                        {
                            float v = dCeil[GI(x, z)];
                            // Within the floor run, sub-runs whose ceiling heights match within
                            // 0.01 become one 3-unit-thick ceiling slab starting at floorY + v.
                            // Its colour blends toward wallCol by (v mod 3)/6, that is 0 to 0.5.
                            int e2 = x;
                            while (e2 + 1 <= end && Mathf.Abs(dCeil[GI(e2 + 1, z)] - v) < 0.01f) e2++;
                            Vector3 a3 = CellWorld(x, z) - new Vector3(vs * 0.5f, 0, vs * 0.5f);
                            Vector3 b3 = CellWorld(e2, z) + new Vector3(vs * 0.5f, 0, vs * 0.5f);
                            sink.Col(dHang, new Vector3(a3.x, floorY + v, a3.z), new Vector3(b3.x, floorY + v + 3f, b3.z),
                                Color.Lerp(rockFar, wallCol, Mathf.Repeat(v, 3f) / 6f), top: false, pile: false);
                            x = e2 + 1;
                        }
                        // Ceiling sub-runs always cover the whole floor run, so x0 can jump
                        // straight past it.
                        x0 = end + 1;
                    }
                    else
                    {
                        float h = RockHeight(x0, z, fieldPhase);
                        // Rock runs merge only while RockHeight stays within 0.01 of the first
                        // cell, so each box is a flat-topped column from floorY−1 to floorY + h.
                        int end = x0;
                        while (end + 1 < GridN && !dFloor[GI(end + 1, z)] && Mathf.Abs(RockHeight(end + 1, z, fieldPhase) - h) < 0.01f) end++;
                        Vector3 a = CellWorld(x0, z) - new Vector3(vs * 0.5f, 0, vs * 0.5f);
                        Vector3 b2 = CellWorld(end, z) + new Vector3(vs * 0.5f, 0, vs * 0.5f);
                        // Rock at 6 units or lower takes a much darker shade; taller rock is
                        // noise-blended between the wall colours.
                        Color wc = h <= 6f ? Color.Lerp(rockB, Color.black, 0.55f)   // rocha baixa: mais escura
                            : Color.Lerp(wallCol, rockB, Mathf.PerlinNoise(x0 * NarrOut, z * NarrOut));
                        sink.Col(dBoxes, new Vector3(a.x, floorY - 1f, a.z), new Vector3(b2.x, floorY + h, b2.z),
                            wc, top: true, pile: false);
                        x0 = end + 1;
                    }
                }
            }
            // Blocos soltos junto às paredes:
            for (int z = 1; z < GridN - 1; z++)
                for (int x = 1; x < GridN - 1; x++)
                {
                    // Only rock cells that touch floor on one of four sides get wall props; the
                    // 1…GridN−2 range keeps the neighbour reads in bounds.
                    if (dFloor[GI(x, z)]) continue;
                    if (!(dFloor[GI(x + 1, z)] || dFloor[GI(x - 1, z)] || dFloor[GI(x, z + 1)] || dFloor[GI(x, z - 1)])) continue;
                    float n = Mathf.PerlinNoise(x * 0.4f + fieldPhase, z * 0.4f);
                    Vector3 w = CellWorld(x, z);
                    // Noise above 0.58 places a boulder of height 0.6 + 1.4n; for example, n 0.7
                    // gives 1.58 units.
                    if (n > 0.58f)
                    {
                        float rB = 0.6f + n * 1.4f;
                        sink.Col(dBoxes, new Vector3(w.x - 1.3f, floorY, w.z - 1.3f), new Vector3(w.x + 1.3f, floorY + rB, w.z + 1.3f), Color.Lerp(wallCol, rockB, 0.5f), top: true, pile: false);
                    }
                    // This ledge pattern uses cell coordinates only, not a generator, so it is
                    // fixed for a given floor mask. Its height is 2.5 plus (x × 31 + z × PCrystal)
                    // mod 8.
                    if ((x * 7 + z * PHay) % 4 == 0)
                    {
                        float hh = 2.5f + (x * 31 + z * PCrystal) % 8;
                        sink.Col(dDecor, new Vector3(w.x - 1.2f, floorY + hh, w.z - 1.2f), new Vector3(w.x + 1.2f, floorY + hh + NarrIn, w.z + 1.2f), Color.Lerp(rockB, wallCol, 0.4f), top: false, pile: false);
                    }
                    // CaveWallDecor draws from prd for each wall cell, so it leaves the rng
                    // sequence alone.
                    CaveWallDecor(sink, theme, pal, x, z, floorY, prd);
                }
            // Desert caves mix in less of the fixed stone tint (20% instead of 35%).
            Color stone = Color.Lerp(wallCol, VoxelFactory.Hex("b8ad98"), theme == CaveKit.Theme.Desert ? 0.2f : 0.35f);
            Color gem = Color.Lerp(inkCol, Color.white, 0.2f);
            Color inkStone = Color.Lerp(wallCol, rockB, 0.5f);
            // Built themes swap natural details for constructed ones: pillar canopies and carved
            // columns, and a cap on stalactites.
            bool built = CaveKit.Built(theme);

            // inRoom bounds-checks the cell and tests dFloor; every prop placement below calls it
            // first so nothing lands in rock.
            bool inRoom(Vector3 p) { Vector2Int cc = WorldCell(p); return cc.x >= 0 && cc.y >= 0 && cc.x < GridN && cc.y < GridN && dFloor[GI(cc.x, cc.y)]; }
            // roomH reads dCeil without a bounds check; callers pass points inRoom already
            // accepted, except the room-centre light height.
            float roomH(Vector3 p) { Vector2Int cc = WorldCell(p); return dCeil[GI(cc.x, cc.y)]; }

            // This per-room loop still draws from rng, so its draw count affects enemy positions
            // computed afterwards.
            foreach (var cgc in gcells)
            {
                Vector3 rp = gpos[cgc];
                float rr = grad[cgc];
                bool center = cgc == lastNode;
                bool start = cgc == gpoints[0];
                // Each room rolls once whether it gets stalactites. In built themes stalCap allows
                // only the first six stone attempts to use them.
                bool stalCh = prd.NextDouble() < pal.stalChance;
                int stalCap = built ? 6 : 999;
                // The pool chance is 0.4 × poolK + 0.2; for example, poolK 0.5 gives 40%.
                bool roomPool = prd.NextDouble() < (0.4 * pal.poolK + 0.2);
                int poolsMade = 0;

                // pilares de suporte (internos, no chão)
                int pil = center ? 6 : 2 + rng.Next(3);
                // The sanctuary gets six pillars; other rooms get 2–4.
                for (int k = 0; k < pil; k++)
                {
                    // Pillars are spread evenly by angle, each jittered by up to half its slot.
                    float ang = (k + (float)rng.NextDouble() * 0.5f) / pil * Mathf.PI * 2f;
                    // Sanctuary pillars sit at 0.72 of the radius; others sit at 0.6–0.8.
                    Vector3 pp = rp + new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)) * rr * (center ? 0.72f : 0.6f + (float)rng.NextDouble() * 0.2f);
                    if (!inRoom(pp)) continue;
                    // Each pillar spans floor to the local ceiling, so its height follows that
                    // cell's dCeil.
                    float pch = roomH(pp);
                    float rune = RuneTrigger + (float)rng.NextDouble() * 1.2f;
                    // Six stacked segments each cover pch/6, with 0.05 overlap to hide seams. t is
                    // about 0.83 at the ends and 0.17 in the middle, so the radius swells toward
                    // floor and ceiling. Only the two lowest segments get top faces.
                    for (int r = 0; r < 6; r++)
                    {
                        float yb = pch * r / 6f;
                        float yt = pch * (r + 1) / 6f + 0.05f;
                        float t = Mathf.Abs((r + 0.5f) / 6f - 0.5f) * 2f;
                        float rad = rune * (0.55f + NarrIn * t);
                        Vector3 o = new Vector3(Mathf.Sin(r * KPersp + k) * AltarStepRise, 0, Mathf.Cos(r * 1.3f + k) * AltarStepRise);
                        sink.Col(dBoxes, new Vector3(pp.x + o.x - rad, floorY + yb, pp.z + o.z - rad), new Vector3(pp.x + o.x + rad, floorY + yt, pp.z + o.z + rad), r % 2 == 0 ? wallCol : rockB, top: r < 2, pile: false);
                    }
                    // base e capitel de cada pilar
                    sink.Col(dDecor, new Vector3(pp.x - rune * 1.3f, floorY, pp.z - rune * 1.3f), new Vector3(pp.x + rune * 1.3f, floorY + 0.4f, pp.z + rune * 1.3f), rockB, top: false, pile: false);
                    sink.Col(dDecor, new Vector3(pp.x - rune * 1.12f, floorY + 0.4f, pp.z - rune * 1.12f), new Vector3(pp.x + rune * 1.12f, floorY + 0.95f, pp.z + rune * 1.12f), inkStone, top: false, pile: false);
                    // The cap goes into dHang with the ceiling geometry, reaching from RollTime
                    // below the ceiling to just above it.
                    sink.Col(dHang, new Vector3(pp.x - rune * 1.3f, floorY + pch - RollTime, pp.z - rune * 1.3f), new Vector3(pp.x + rune * 1.3f, floorY + pch + 0.1f, pp.z + rune * 1.3f), rockB, top: false, pile: false);
                    if (built)
                    {
                        float rCanopy = rune * RiftClose + NarrOut;
                        sink.Col(dDecor, new Vector3(pp.x - rCanopy, floorY + GainLife, pp.z - rCanopy), new Vector3(pp.x + rCanopy, floorY + 2.95f, pp.z + rCanopy), CaveKit.Prop(Color.Lerp(stone, Color.white, 0.1f)), top: false, pile: false);
                        sink.Col(dDecor, new Vector3(pp.x - rCanopy - 0.02f, floorY + 2.72f, pp.z - rCanopy - 0.02f), new Vector3(pp.x + rCanopy + 0.02f, floorY + 2.82f, pp.z + rCanopy + 0.02f), CaveKit.Mul(gem, 0.55f), top: false, pile: true);
                    }
                    // Moss needs both enough palette moss and a prd roll under vegKeep; otherwise
                    // ice caves get a thin frost slab instead.
                    if (pal.mossAmt > NarrOut && (float)prd.NextDouble() < vegKeep)
                    {
                        CaveKit.MossPatch(sink, new Vector3(pp.x + rune * 1.25f, floorY, pp.z), 0.9f, pal, prd, true);
                        CaveKit.MossPatch(sink, new Vector3(pp.x, floorY, pp.z - rune * 1.25f), 0.8f, pal, prd, true);
                    }
                    else if (theme == CaveKit.Theme.Ice)
                    {
                        sink.Col(dDecor, new Vector3(pp.x - rune * 1.4f, floorY, pp.z - rune * 1.4f), new Vector3(pp.x + rune * 1.4f, floorY + 0.08f, pp.z + rune * 1.4f), CaveKit.Prop(pal.mossB), top: false, pile: false);
                    }
                    // Only even-numbered pillars get four props at about 90° steps around their
                    // base.
                    if (k % 2 == 0)
                    {
                        for (int gk = 0; gk < 4; gk++)
                        {
                            float gl = gk * 1.57f + k;
                            Vector3 gm = pp + new Vector3(Mathf.Cos(gl), 0, Mathf.Sin(gl)) * (rune + 0.6f);
                            float go = 1.2f + (float)rng.NextDouble() * StageH;
                            gm.y = floorY;
                            if (pal.crystals)
                            {
                                CaveKit.Crystal(sink, gm, go * 0.8f, 0.24f, gk % 2 == 0 ? pal.crystal : Color.Lerp(pal.crystal, pal.crystalCore, NarrOut), pal.crystalCore, Mathf.Cos(gl) * 0.15f, Mathf.Sin(gl) * 0.15f, (float)prd.NextDouble());
                            }
                            else
                            {
                                // Mushrooms take even slots, or every slot when the palette has no
                                // ferns; continue skips the fern and urn checks.
                                if (pal.mushrooms && (gk % 2 == 0 || !pal.ferns))
                                {
                                    CaveKit.MushroomCluster(sink, gm, NarrIn, 1 + (int)go, pal, prd);
                                    continue;
                                }
                                if (pal.ferns) { if ((float)prd.NextDouble() < vegKeep) CaveKit.Fern(sink, gm, 0.5f + go * NarrOut, pal, prd); }
                                else if (theme == CaveKit.Theme.Desert && gk % 2 == 0) CaveKit.Urn(sink, gm, 0.6f + go * AltarStepRise, pal, prd);
                            }
                        }
                    }
                }
                // pedras do teto: estalactites, cipós, estalagmites e poças
                int stones = (int)(rr * 1.4f);
                // The stone attempt count grows with the radius; for example, rr 26 gives 36
                // attempts, minus those that land outside the floor.
                for (int k = 0; k < stones; k++)
                {
                    float ang = (float)rng.NextDouble() * Mathf.PI * 2f;
                    // The square root spreads points uniformly over the disc's area rather than
                    // crowding the centre.
                    float d = Mathf.Sqrt((float)rng.NextDouble()) * rr;
                    Vector3 sp = rp + new Vector3(Mathf.Cos(ang) * d, 0, Mathf.Sin(ang) * d);
                    if (!inRoom(sp)) continue;
                    float rh = roomH(sp);
                    // Stalactite width is capped by min(6, ceiling × NarrOut), so low ceilings get
                    // thinner ones.
                    float sz = 1.5f + (float)rng.NextDouble() * Mathf.Min(6f, rh * NarrOut);
                    float h = 0.5f + (float)rng.NextDouble() * RollTime;
                    bool lg = rng.NextDouble() < 0.25;
                    // k counts every attempt, including those rejected by inRoom, so the cap
                    // limits attempts rather than placed stalactites.
                    if (stalCh && k < stalCap)
                    {
                        // at sits 0.2 above the ceiling, so the stalactite starts inside the
                        // ceiling slab.
                        Vector3 at = new Vector3(sp.x, floorY + rh + 0.2f, sp.z);
                        float tx = ((float)prd.NextDouble() - 0.5f) * 0.4f;
                        float tz = ((float)prd.NextDouble() - 0.5f) * 0.4f;
                        Color sg, sgGlow;
                        if (theme == CaveKit.Theme.Forest || theme == CaveKit.Theme.Jungle)
                        {
                            // In forest and jungle caves, 35% of slots hang 3–6 vines instead;
                            // continue skips the stalactite and its floor pair.
                            if ((float)prd.NextDouble() < 0.35f)
                            {
                                int vis = 3 + prd.Next(4);
                                for (int v = 0; v < vis; v++) CaveKit.Vine(sink, at + new Vector3(((float)prd.NextDouble() - 0.5f) * h * 2f, TrSitBack, ((float)prd.NextDouble() - 0.5f) * h * 2f), sz * (0.6f + (float)prd.NextDouble() * RollTime), pal, prd, theme == CaveKit.Theme.Forest && v % 2 == 0);
                                continue;
                            }
                        }
                        sgGlow = (pal.icicles || theme == CaveKit.Theme.Crystal) ? pal.crystalCore : CaveKit.Mul(Color.Lerp(inkCol, Color.white, NarrOut), RiftClose);
                        sg = pal.icicles ? Color.Lerp(wallCol, pal.crystalCore, 0.5f) : inkStone;
                        // stip is the tip position returned by Stalactite; the stalagmite or pool
                        // below is centred on it.
                        var stip = CaveKit.Stalactite(sink, at, sz * (pal.icicles ? 1.2f : 1f), h * (pal.icicles ? 0.6f : 1f), rockB, sg, tx, tz, lg, sgGlow, (float)prd.NextDouble(), pal.icicles ? 4 : 5);
                        int twins = prd.Next(3);   // irregularidade: 0–2 estalactites menores colando
                        for (int ti = 0; ti < twins; ti++)
                        {
                            float ta = (float)prd.NextDouble() * Mathf.PI * 2f;
                            // Twins land 1.6 × h to 1.6 × h + 1.2 from the main one and hang from
                            // their own cell's ceiling.
                            float td = h * 1.6f + (float)prd.NextDouble() * 1.2f;
                            Vector3 tc = sp + new Vector3(Mathf.Cos(ta) * td, 0, Mathf.Sin(ta) * td);
                            if (!inRoom(tc)) continue;
                            CaveKit.Stalactite(sink, new Vector3(tc.x, floorY + roomH(tc) + 0.2f, tc.z),
                                sz * (NarrOut + (float)prd.NextDouble() * 0.35f), h * NarrIn, rockB, sg, 0f, 0f, false, sgGlow, 0f, 4);
                        }
                        // par do chão: um estalagmite sob a ponta OU uma poça, nunca os dois
                        if (CanDrop(sp, 2) && (float)prd.NextDouble() < 0.5f)
                        {
                            // Stalagmite height is limited by the gap under the stalactite, rh −
                            // sz − 1.5, and skipped at 0.6 or less. For example, rh 10 and sz 4
                            // allow up to 4.5, and the random height of 1–3.5 stays under that.
                            float gh = Mathf.Min(rh - sz - 1.5f, 1f + (float)prd.NextDouble() * 2.5f);
                            if (gh > 0.6f) CaveKit.Stalagmite(sink, new Vector3(stip.x, floorY, stip.z), gh, h * 0.9f, rockB, sg, -tx * 0.5f, -tz * 0.5f);
                        }
                        else if (poolsMade < 3 && theme != CaveKit.Theme.Desert && !pal.lava && (float)prd.NextDouble() < 0.18f)
                        {
                            // At most three drip pools per room, never in desert or lava palettes,
                            // and each needs an 18% roll.
                            poolsMade++; float ph = (float)prd.NextDouble();
                            // Glowing pools and their light column exist only when the particle
                            // scale is above zero; the glow spans from the tip down to just above
                            // the floor.
                            bool gpool = sink.particles > 0f;
                            CaveKit.Pool(sink, new Vector3(stip.x, floorY, stip.z), 0.9f + (float)prd.NextDouble() * RollTime, 0.8f + (float)prd.NextDouble() * 0.6f, pal, theme, prd, gpool, ph);
                            if (gpool) sink.Glow(stip, CaveKit.A(pal.waterGlow, RollTime), 0.07f, 2, stip.y - (floorY + 0.06f), ph);
                        }
                    }
                }
                // decoração do chão da sala
                int plots = PEmber + (int)(rr * NormDmg);
                for (int k = 0; k < plots; k++)
                {
                    float ang = (float)rng.NextDouble() * Mathf.PI * 2f;
                    // Props sit between NarrOut and NarrOut + 0.68 of the radius from the centre,
                    // keeping them off the exact middle.
                    float dist = (NarrOut + (float)rng.NextDouble() * 0.68f) * rr;
                    Vector3 pp = rp + new Vector3(Mathf.Cos(ang) * dist, 0, Mathf.Sin(ang) * dist);
                    if (!inRoom(pp)) continue;
                    // Next(9) yields 0–8; kind 8 falls to the default branch.
                    int kind = rng.Next(9);
                    float sc = 0.8f + (float)rng.NextDouble() * 1.2f;
                    Vector3 q = new Vector3(pp.x, floorY, pp.z);
                    switch (kind)
                    {
                        case 0: // pilar fino de pedra que sobe
                            sink.Col(dBoxes, new Vector3(q.x - 0.9f * sc, floorY, q.z - 0.9f * sc), new Vector3(q.x + 0.9f * sc, floorY + 1.6f * sc, q.z + 0.9f * sc), wallCol, top: true, pile: false);
                            sink.Col(dDecor, new Vector3(q.x - 1.15f * sc, floorY, q.z - NormDmg * sc), new Vector3(q.x + NormDmg * sc, floorY + 0.35f * sc, q.z + 1.15f * sc), inkStone, top: false, pile: false);
                            // Built themes top the stone stub with a carved column, rune band and
                            // capital; otherwise a stalagmite rises from it.
                            if (built)
                            {
                                sink.Col(dDecor, new Vector3(q.x - 0.55f * sc, floorY + 1.6f * sc, q.z - 0.55f * sc), new Vector3(q.x + 0.55f * sc, floorY + 3.8f * sc, q.z + 0.55f * sc), CaveKit.Prop(stone), top: false, pile: false);
                                sink.Col(dDecor, new Vector3(q.x - 0.57f * sc, floorY + 2.5f * sc, q.z - 0.57f * sc), new Vector3(q.x + 0.57f * sc, floorY + 2.62f * sc, q.z + 0.57f * sc), CaveKit.Mul(gem, 0.6f), top: false, pile: true);   // runa gravada
                                sink.Col(dDecor, new Vector3(q.x - NarrOut * sc, floorY + 3.8f * sc, q.z - NarrOut * sc), new Vector3(q.x + NarrOut * sc, floorY + 4.3f * sc, q.z + NarrOut * sc), CaveKit.Prop(Color.Lerp(stone, Color.white, 0.12f)), top: false, pile: false); // capitel
                            }
                            else
                            {
                                CaveKit.Stalagmite(sink, new Vector3(q.x, floorY + 1.6f * sc - 0.05f, q.z), 3.2f * sc, 0.62f * sc, rockB, inkStone, ((float)prd.NextDouble() - 0.5f) * 0.5f, ((float)prd.NextDouble() - 0.5f) * 0.5f);
                            }
                            break;
                        case 1: // tufo de cristais / cogumelos / samambaias / urnas
                            for (int f = 0; f < 5; f++)
                            {
                                Vector3 fo = new Vector3((float)rng.NextDouble() - 0.5f, 0, (float)rng.NextDouble() - 0.5f) * 2.4f;
                                float fh = (1.2f + (float)rng.NextDouble() * GainLife) * sc;
                                float rad = AltarStepRise + (float)rng.NextDouble() * AltarStepRise;
                                Vector3 cp = q + fo;
                                if (pal.crystals) CaveKit.Crystal(sink, cp, fh, rad, f == 0 ? pal.crystal : Color.Lerp(pal.crystal, pal.crystalCore, 0.15f + f * 0.08f), pal.crystalCore, fo.x * 0.12f, fo.z * 0.12f, (float)prd.NextDouble());
                                else
                                {
                                    if (pal.mushrooms && (f < 3 || !pal.ferns))
                                    {
                                        CaveKit.GlowMushroom(sink, cp, f == 0 ? NarrIn + sc * AltarStepRise : Mathf.Min(fh * NarrOut, 1.6f), pal, f == 0, (float)prd.NextDouble(), prd);
                                        continue;
                                    }
                                    if (pal.ferns) { if ((float)prd.NextDouble() < vegKeep) CaveKit.Fern(sink, cp, 0.6f + Mathf.Min(fh, 3f) * 0.15f, pal, prd); }
                                    else if (theme == CaveKit.Theme.Desert && f < 3) CaveKit.Urn(sink, cp, RollTime + rad * 1.5f, pal, prd);
                                }
                            }
                            if (pal.mossAmt > NarrOut && (float)prd.NextDouble() < vegKeep) CaveKit.MossPatch(sink, q, 1.4f, pal, prd, true);
                            break;
                        case 2: // poça, areia ou musgo
                            // Rooms that rolled roomPool, and every lava palette, get a pool here;
                            // otherwise desert gets sand and mossy palettes get moss.
                            if (roomPool || pal.lava) { CaveKit.Pool(sink, q, GainLife * sc, 2f * sc, pal, theme, prd, false, 0f); }
                            else if (theme == CaveKit.Theme.Desert) sink.Col(dDecor, new Vector3(q.x - 2.0f * sc, floorY, q.z - 1.4f * sc), new Vector3(q.x + 2.0f * sc, floorY + 0.1f, q.z + 1.4f * sc), CaveKit.Prop(pal.moss), top: false, pile: false);
                            else if (pal.mossAmt > 0.15f) CaveKit.MossPatch(sink, q, 1.6f * sc, pal, prd, true);
                            break;
                        case 3: // ossos
                            CaveKit.Bones(sink, q, pal, prd);
                            break;
                        case 4: // rocha com laje e pedrinhas em volta
                            sink.Col(dBoxes, new Vector3(q.x - 1.2f * sc, floorY, q.z - 1.0f * sc), new Vector3(q.x + 1.2f * sc, floorY + 1.3f * sc, q.z + 1.0f * sc), rockB, top: true, pile: false);
                            sink.Col(dDecor, new Vector3(q.x - RollTime * sc, floorY + 1.3f * sc, q.z - 0.6f * sc), new Vector3(q.x + 0.5f * sc, floorY + 1.9f * sc, q.z + 0.5f * sc), wallCol, top: false, pile: false);
                            if (pal.mossAmt > 0.15f)
                                sink.Col(dDecor, new Vector3(q.x - 1.05f * sc, floorY + 1.3f * sc, q.z - RiftClose * sc), new Vector3(q.x + 0.95f * sc, floorY + 1.3f * sc + 0.06f, q.z + 0.9f * sc), CaveKit.Prop(Color.Lerp(pal.moss, pal.mossB, (float)prd.NextDouble())), top: false, pile: false);
                            for (int g = 0; g < 3; g++)
                            {
                                float ga = (float)prd.NextDouble() * Mathf.PI * 2f;
                                float gz = 0.15f + (float)prd.NextDouble() * AltarStepRise;
                                Vector3 go = q + new Vector3(Mathf.Cos(ga) * 1.6f * sc, 0, Mathf.Sin(ga) * 1.4f * sc);
                                sink.Col(dDecor, new Vector3(go.x - gz, floorY, go.z - gz), new Vector3(go.x + gz, floorY + gz * 1.3f, go.z + gz), CaveKit.Prop(inkStone), top: false, pile: false);
                            }
                            break;
                        case 5: // altar com relíquia que brilha
                            // Only the altar's base slab is collidable; the upper tiers are
                            // decoration.
                            sink.Col(dBoxes, new Vector3(q.x - 1f, floorY, q.z - 1f), new Vector3(q.x + 1f, floorY + 0.5f, q.z + 1f), stone, top: true, pile: false);
                            sink.Col(dDecor, new Vector3(q.x - 0.75f, floorY + 0.5f, q.z - 0.75f), new Vector3(q.x + 0.75f, floorY + 0.75f, q.z + 0.75f), CaveKit.Prop(Color.Lerp(stone, Color.white, 0.1f)), top: false, pile: false);
                            sink.Col(dDecor, new Vector3(q.x - 0.6f, floorY + 0.75f, q.z - 0.6f), new Vector3(q.x + 0.6f, floorY + GainLife * sc, q.z + 0.6f), stone, top: false, pile: false);
                            sink.Col(dDecor, new Vector3(q.x - 0.62f, floorY + 1.2f, q.z - 0.62f), new Vector3(q.x + 0.62f, floorY + 1.35f, q.z + 0.62f), CaveKit.Mul(gem, RollTime), top: false, pile: true);
                            // The relic glow is centred on the gem band at floorY + 1.28.
                            sink.Glow(new Vector3(q.x, floorY + 1.28f, q.z), CaveKit.A(gem, 0.14f), RuneTrigger, 0, 0f, (float)prd.NextDouble());
                            sink.Col(dDecor, new Vector3(q.x + 1.2f, floorY, q.z - 0.5f), new Vector3(q.x + 4f, floorY + 1f, q.z + 0.5f), Color.Lerp(stone, Color.black, 0.15f), top: false, pile: false);
                            if (pal.mossAmt > NarrOut) sink.Col(dDecor, new Vector3(q.x + 1.4f, floorY + 1f, q.z - NarrIn), new Vector3(q.x + 3.2f, floorY + 1.05f, q.z + 0.4f), CaveKit.Prop(pal.moss), top: false, pile: false);
                            break;
                        case 6: // cogumelo, cristais ou tocha
                            // Priority is mushrooms, then crystals, then a torch, so each palette
                            // gets exactly one kind.
                            if (pal.mushrooms) { CaveKit.GlowMushroom(sink, q, sc, pal, true, (float)prd.NextDouble(), prd); if ((float)prd.NextDouble() < vegKeep) CaveKit.MushroomCluster(sink, q + new Vector3(1.2f * sc, 0, 0.6f * sc), 0.9f, 3, pal, prd); }
                            else if (pal.crystals) CaveKit.CrystalCluster(sink, q, 0.8f + sc * 0.5f, pal, prd);
                            else CaveKit.Torch(sink, q, RuneTrigger, pal, (float)prd.NextDouble(), true);
                            break;
                        case 7: // cristais no gelo/cristal, tocha no resto
                            if (theme == CaveKit.Theme.Ice || theme == CaveKit.Theme.Crystal) CaveKit.CrystalCluster(sink, q, 0.6f, pal, prd);
                            else CaveKit.Torch(sink, q, 2.4f, pal, (float)prd.NextDouble(), true);
                            break;
                        default: // detritos do chão / decoração local
                            if (theme == CaveKit.Theme.Ice) sink.Col(dDecor, new Vector3(q.x - 1.3f * sc, floorY, q.z - 0.9f * sc), new Vector3(q.x + 1.3f * sc, floorY + 0.06f, q.z + 0.9f * sc), CaveKit.Prop(pal.mossB), top: false, pile: false);
                            else if (theme == CaveKit.Theme.Desert)
                            { sink.Col(dDecor, new Vector3(q.x - 1.4f * sc, floorY, q.z - 0.5f * sc), new Vector3(q.x + 1.4f * sc, floorY + 0.08f, q.z + 0.5f * sc), CaveKit.Prop(pal.moss), top: false, pile: false); sink.Col(dDecor, new Vector3(q.x - 0.8f * sc, floorY + 0.08f, q.z - NarrOut * sc), new Vector3(q.x + 0.8f * sc, floorY + 0.14f, q.z + NarrOut * sc), CaveKit.Prop(pal.mossB), top: false, pile: false); }
                            else if (theme == CaveKit.Theme.Ruins)
                            {
                                // Ruins get candles on a NarrOut chance, otherwise four small
                                // rubble blocks.
                                if ((float)prd.NextDouble() < NarrOut) CaveKit.Candles(sink, q, pal, prd);
                                else for (int rr3 = 0; rr3 < 4; rr3++) { float rad3 = 0.15f + (float)prd.NextDouble() * NarrOut; Vector3 ro = q + new Vector3(((float)prd.NextDouble() - 0.5f) * 2f, 0, ((float)prd.NextDouble() - 0.5f) * 2f); sink.Col(dDecor, new Vector3(ro.x - rad3, floorY, ro.z - rad3 * 0.8f), new Vector3(ro.x + rad3, floorY + rad3, ro.z + rad3 * 0.8f), CaveKit.Prop(Color.Lerp(stone, rockB, (float)prd.NextDouble())), top: false, pile: false); }
                            }
                            else if (theme == CaveKit.Theme.Volcano || theme == CaveKit.Theme.Crystal) CaveKit.MossPatch(sink, q, NormDmg * sc, pal, prd, false);
                            else if ((float)prd.NextDouble() < vegKeep) { CaveKit.MossPatch(sink, q, 1.2f * sc, pal, prd, true); if (pal.ferns && (float)prd.NextDouble() < 0.6f) CaveKit.Fern(sink, q + new Vector3(0.4f, 0, 0.2f), RollTime + sc * NarrOut, pal, prd); else if (pal.reeds && (float)prd.NextDouble() < 0.4f) CaveKit.Reeds(sink, q, pal, prd); else if (pal.mushrooms && (float)prd.NextDouble() < 0.5f) CaveKit.MushroomCluster(sink, q, 0.6f, 3, pal, prd); }
                            break;
                    }
                }
                // Only lastNode gets the sanctuary ring and rune columns.
                if (center)
                {
                    // santuário: anel de lajes no chão e colunas com runas acesas
                    for (int ki = 0; ki < 24; ki++)
                    {
                        // 24 alternating light and dark slabs lie on a ring at half the room
                        // radius, stepped by ki / SvmFogCell of a full turn.
                        float ka = ki / SvmFogCell * Mathf.PI * 2f;
                        Vector3 kp = rp + new Vector3(Mathf.Cos(ka), 0, Mathf.Sin(ka)) * rr * 0.5f;
                        sink.Col(dDecor, new Vector3(kp.x - 1.4f, floorY + 0.01f, kp.z - 1.4f), new Vector3(kp.x + 1.4f, floorY + 0.12f, kp.z + 1.4f), ki % 2 == 0 ? stone : Color.Lerp(stone, Color.black, 0.2f), top: false, pile: false);
                    }
                    // Eight collidable 6-unit columns stand at 0.56 of the radius, rotated 0.2
                    // rad, each with a glow at its rune band.
                    for (int ks = 0; ks < 8; ks++)
                    {
                        float la = ks / 8f * Mathf.PI * 2f + 0.2f;
                        Vector3 cp = rp + new Vector3(Mathf.Cos(la), 0, Mathf.Sin(la)) * rr * 0.56f;
                        sink.Col(dBoxes, new Vector3(cp.x - 0.9f, floorY, cp.z - 0.9f), new Vector3(cp.x + 0.9f, floorY + 6f, cp.z + 0.9f), stone, top: true, pile: false);
                        sink.Col(dDecor, new Vector3(cp.x - 1.15f, floorY, cp.z - 1.15f), new Vector3(cp.x + 1.15f, floorY + NarrIn, cp.z + 1.15f), CaveKit.Prop(Color.Lerp(stone, Color.black, 0.12f)), top: false, pile: false);
                        sink.Col(dDecor, new Vector3(cp.x - 0.95f, floorY + 3.5f, cp.z - 0.95f), new Vector3(cp.x + 0.95f, floorY + 4.1f, cp.z + 0.95f), CaveKit.Mul(gem, 0.8f), top: false, pile: true);
                        sink.Col(dDecor, new Vector3(cp.x - NormDmg, floorY + 6f, cp.z - NormDmg), new Vector3(cp.x + NormDmg, floorY + TrRibWide, cp.z + NormDmg), Color.Lerp(stone, Color.white, 0.15f), top: false, pile: false);
                        sink.Glow(new Vector3(cp.x, floorY + 3.8f, cp.z), CaveKit.A(gem, 0.18f), 3.2f, 0, 0f, ks * 0.13f);
                    }
                }
                // luz central da sala (sem sombra)
                GameObject rl = new GameObject("RoomLight");
                // Every room gets one shadowless central light under dungeonRoot, so clearing the
                // instance removes it too.
                rl.transform.SetParent(dungeonRoot, false);
                // The light hangs two units under the centre's ceiling but no higher than
                // TunnelCeil.
                rl.transform.position = rp + new Vector3(0, floorY + Mathf.Min(roomH(rp) - 2f, TunnelCeil), 0);
                Light rlt = rl.AddComponent<Light>();
                rlt.type = LightType.Point;
                rlt.color = Color.Lerp(Color.Lerp(inkCol, pal.torch, 0.35f), Color.white, 0.5f);
                // Range is 2.1 × the radius, which reaches into the connecting corridors.
                rlt.range = rr * 2.1f;
                rlt.intensity = 1.6f;
                rlt.shadows = LightShadows.None;
                // luzes baixas: a fonte fica na superfície que ilumina (CaveLightSource)
                {
                    // Low lights: four in the sanctuary, one in the start room, two elsewhere.
                    int lightsN = center ? 4 : start ? 1 : 2;
                    for (int ui = 0; ui < lightsN; ui++)
                    {
                        float uang = (ui + AltarStepRise) / lightsN * Mathf.PI * 2f;
                        // CaveLightSource adds the visible source to the sink and returns its
                        // position, colour and whether it is a sanctuary light.
                        Vector3 ulp = CaveLightSource(sink, theme, pal, rp, rr, uang, floorY, prd, out Color uenv, out bool sanc);
                        GameObject lo = new GameObject("RoomLightLow");
                        lo.transform.SetParent(dungeonRoot, false);
                        lo.transform.position = ulp;
                        Light uo = lo.AddComponent<Light>();
                        uo.type = LightType.Point;
                        uo.color = uenv;
                        uo.range = rr * 0.9f;
                        uo.intensity = sanc ? 1.25f : NormDmg;
                        uo.shadows = LightShadows.None;
                        CaveFlicker of = lo.AddComponent<CaveFlicker>();
                        // baseIntensity copies the value set just above, so the flicker varies
                        // around it. Sanctuary lights keep the component's own amount and speed.
                        of.baseIntensity = uo.intensity;
                        if (!sanc) { of.amount = 0.06f; of.speed = 0.5f; }
                    }
                    CaveKit.Motes(sink, rp, rr, floorY, theme, pal, prd);   // poeira do ar suspensa onde há luz
                }
            }

            // Open mode adds its extra theme pieces using the same room data before meshing.
            if (inOpen) BuildOpenTheme(sink, pal, gpoints, links, gpos, grad, lastNode, floorY, fieldPhase);

            // ===== monta rocha + estalactites a partir das listas =====
            Material rockMat = CaveKit.RockMat(theme, floorY, gen.LitMat);
            dungeonUpper = new GameObject("DungeonUpper");
            dungeonUpper.transform.SetParent(dungeonRoot, false);
            // Estalactites e decoração sem colisão; só a rocha/chão leva collider.
            WorldGen.BuildBoxMeshChunked(dungeonUpper.transform, "DungeonHang", dHang, rockMat, gen.GlowMat, false, GalHoldZ1, true);
            // The three builds differ in their flags: only DungeonGeo, built from dBoxes, gets
            // colliders. Hanging geometry sits under its own child, dungeonUpper.
            WorldGen.BuildBoxMeshChunked(dungeonRoot, "DungeonGeo", dBoxes, rockMat, gen.GlowMat, true, GalHoldZ1, true);
            WorldGen.BuildBoxMeshChunked(dungeonRoot, "DungeonDeco", dDecor, rockMat, gen.GlowMat, false, GalHoldZ1, false);
            // CaveFinish runs after the mesh builds, once all sink content has been emitted.
            CaveFinish(sink, theme, pal);
            var s0 = gpos[gpoints[0]];
            // The player starts 3 units behind the start room centre, 0.2 above the floor.
            dungeonStart = new Vector3(s0.x, floorY + 0.2f, s0.z - 3f);
            // At depth 0 the start portal leaves the dungeon; at deeper levels it calls
            // DescendDungeon instead.
            if (depth == 0) MakeDungeonPortal(new Vector3(s0.x, floorY, s0.z - TrRibWide), VoxelFactory.Hex("63e6ff"), "Sair da masmorra", () => ExitDungeon());
            else MakeDungeonPortal(new Vector3(s0.x, floorY, s0.z - TrRibWide), VoxelFactory.Hex("63e6ff"), "Voltar à superfície", () => DescendDungeon());
            // Inimigos: os elites da zona
            var elitePool = new List<MonsterDef>();
            // One elite per zone monster; later picks index this with rng.Next(Count), so the zone
            // needs at least one monster.
            foreach (var md in MonsterDefs.ForZone(dungeonZone))
                elitePool.Add(MonsterDefs.Get(MonsterDefs.DungeonElite(md.id)));
            // Each depth adds two levels; for example, base 10 at depth 2 gives 14.
            int dungeonLevel = DungeonLevel(dungeonZone) + depth * 2;
            bossPhase = 0; bossAnnounced = false;
            Vector3 bp = gpos[lastNode];
            dungeonBossRoom = new Vector3(bp.x, floorY, bp.z);
            // Open mode fills its own rooms and builds the map, then returns before the per-room
            // enemies below.
            if (inOpen) { FillOpenDungeon(rng, gpoints, gpos, grad, lastNode, floorY); BuildDungeonMap(fieldPhase); return; }
            foreach (var cp in gpoints)
            {
                // The start room never gets enemies or a chest.
                if (cp == gpoints[0]) continue;
                Vector3 q = gpos[cp];
                Vector3 cpos = new Vector3(q.x, floorY, q.z);
                var room = new PendingRoom{ c = cpos, r = grad[cp] };
                // The last room is the descent room at depth 0 and the boss room deeper down;
                // continue skips the normal mob and chest logic.
                if (cp == lastNode)
                {
                    if (depth == 0)
                    {
                        MakeDungeonPortal(cpos + new Vector3(0, 0, 4f), VoxelFactory.Hex("ff5a7a"), "Descer às profundezas", () => GoToDepth(dungeonDepth + 1));
                        // Six guards at level + 1 scatter ±11 on x and from −10 to TunnelCeil − 10
                        // on z, scaled by openScale. InstCount(6) adds more beyond the sixth.
                        for (int k = 0; k < 6; k++)
                            room.mobs.Add((elitePool[rng.Next(elitePool.Count)], dungeonLevel + 1, cpos + new Vector3((float)rng.NextDouble() * 22f - 11f, 0, (float)rng.NextDouble() * TunnelCeil - 10f) * openScale));  // guardas da descida
                        // escolta extra conforme o tamanho do grupo
                        for (int k = 6; k < InstCount(6); k++)
                            room.mobs.Add((elitePool[rng.Next(elitePool.Count)], dungeonLevel + 1, cpos + new Vector3((float)rng.NextDouble() * 30f - 15f, 0, (float)rng.NextDouble() * GalHoldZ1 - TunnelCeil) * openScale));
                        // The descent room is queued like any other room, with its guards in
                        // room.mobs.
                        dPending.Add(room);
                    }
                    else
                    {
                        // fundo da masmorra: o chefe da zona (ou o elite mais forte) e seus súditos
                        int bossEntry = MonsterDefs.DungeonBoss(dungeonZone);
                        // Without a zone boss entry (negative index), the strongest elite becomes
                        // the boss at level + 3.
                        dungeonBossDefs = elitePool;
                        dungeonBossLvl = dungeonLevel;
                        var mbDef = bossEntry >= 0 ? MonsterDefs.Get(bossEntry) : Strongest(elitePool);
                        var boss = new PendingBoss { def = mbDef, lvl = dungeonLevel + 3, pos = cpos, r = grad[cp] };
                        // Adds are laid out in rows of four, 10 apart starting at x −15, with each
                        // row 6 further along z starting at 8.
                        for (int k = 0; k < InstCount(4); k++)
                            boss.adds.Add((elitePool[rng.Next(elitePool.Count)], dungeonLevel, cpos + new Vector3(-15f + (k % 4) * 10, 0, 8 + (k / 4) * 6) * 1f));
                        dPendingBoss = boss;
                    }
                    continue;
                }
                // A normal room gets 5–8 enemies, plus 3 when its radius exceeds 42.
                int mc = 5 + rng.Next(4) + (grad[cp] > 42f ? 3 : 0);
                // Heroic rooms scale by 1.3 before InstCount; for example, 8 becomes 10.
                if (dHero) mc = InstCount(Mathf.RoundToInt(mc * 1.3f));
                for (int k = 0; k < mc; k++)
                {
                    float a = (float)rng.NextDouble() * Mathf.PI * 2f;
                    // The random radius is taken linearly, not by square root, so enemies cluster
                    // toward the room centre within grad × NarrIn.
                    Vector3 w = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * (float)rng.NextDouble() * grad[cp] * NarrIn;
                    // Enemy levels range from dungeonLevel − 1 to dungeonLevel + 1.
                    room.mobs.Add((elitePool[rng.Next(elitePool.Count)], dungeonLevel - 1 + rng.Next(3), cpos + w));
                }
                // The room is queued, then 30% of rooms also get a chest within ±3 of the centre.
                dPending.Add(room);
                // baú de tesouro no salão
                if (rng.NextDouble() < 0.3)
                    MakeSmallChest(cpos + new Vector3((float)rng.NextDouble() * 6f - 3f, 0, (float)rng.NextDouble() * 6f - 3f), dungeonLevel);
            }
            // The map is built last, after dFloor and every room are final.
            BuildDungeonMap(fieldPhase);
        }
    }
}
