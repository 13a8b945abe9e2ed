/*
 * Builds the island territories of realm 0: terrain height, territory layout at world start,
 * docks, resources, top colours and small water decoration. PrepareTerritories runs
 * PrepareTerritoryGeometry first, which traces three sector borders per island out from the island
 * junction and picks a label point for each territory. It then searches near each label for a
 * firm, flat core spot, flattens the ground there and stores the cores in terrCores and in
 * WorldTerritories. TerrIsleHeight lifts each island above the incoming height h with a formula
 * chosen by isl.theme. The other methods read the same island data, and terrCores indexing assumes
 * territory t of island k is k*3+s.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        /// <summary>Altura do solo numa ilha de territorio, conforme o tema da ilha; fora do
        /// alcance da ilha devolve <paramref name="h"/> sem mudar.</summary>
        private float TerrIsleHeight(Island isl, float x, float z, float ex, float ez, float n1, float nm, float n2, float nb, float h)
        {
            // The island centre c is a Vector2 whose y component holds the world z.
            float dx = x - isl.c.x, dz = z - isl.c.y;
            float r = isl.r;
            // Cheap cull at 1.3 r, since 1.69 is 1.3 squared. With r 100, a point 130 away is
            // still evaluated and one 131 away returns h unchanged.
            if (dx * dx + dz * dz > r * r * 1.69f) return h;
            float seed = WorldTerritories.Seed(isl.terr);
            float coast = TerrCoastD(isl, x, z);
            // land is 1 while the TerrCoastD value stays under 0.55 r (0.42 r for theme 6) and
            // fades to 0 at r. Smooth is always called as (edge0, edge1, value) here.
            float land = 1f - Smooth(r * (isl.theme == 6 ? 0.42f : 0.55f), r, coast);
            if (land <= 0f) return h;
            // inner is 1 up to a TerrCoastD value of 0.3 r and 0 from 0.82 r. Each theme
            // multiplies its relief by it so hills and rivers die out before the shore.
            float inner = 1f - Smooth(r * 0.3f, r * 0.82f, coast);
            // Shared base level built from the caller's noise values n1, nm and nb. Themes 5, 6
            // and 7 use their own base instead.
            float baseH = 2.4f + n1 * 1.3f + nm * 1f + nb * 0.9f;
            // (0.8, 0.6) is a unit vector, so rx, rz are x, z rotated without scaling. River noise
            // is sampled on these turned axes.
            float rx = x * 0.8f + z * 0.6f;
            float rz = z * 0.8f - x * 0.6f;
            float k;
            switch (isl.theme)
            {
                case 1:
                    {
                        // Only the part of Fbm above 0.5 adds height. Fbm 0.75 gives 0.5 * 22 =
                        // 11.
                        float hills = Mathf.Max(0f, Fbm(x * 0.0035f + seed, z * 0.0035f - seed, 3) * 2f - 1f) * 22f;
                        // ridge stays 0 until Ridged passes 0.55 and reaches 1 at Ridged 1.
                        // Squared and times 46, Ridged 0.775 gives 0.5² * 46 = 11.5.
                        float ridge = Mathf.Max(0f, Ridged(x * 0.0012f + seed, z * 0.0012f - seed) - 0.55f) / 0.45f;
                        k = baseH + (hills + ridge * ridge * 46f) * inner + Mathf.Max(0f, n2) * 1.5f;
                        float river = Ridged(rx * 0.0021f + seed * 3f, rz * 0.0021f - seed);
                        // Carves a river bed toward height 0.2 where the rotated ridge noise sits
                        // in 0.935–0.965. The inner factor keeps it out of the coastal band.
                        k = Mathf.Lerp(k, 0.2f, Smooth(0.935f, 0.965f, river) * Smooth(0.15f, 0.4f, inner));
                        break;
                    }
                case 2:
                    {
                        // alpK grows as r*0.95 - coast rises from 0.08 r to 0.5 r. It is 1
                        // wherever the TerrCoastD value is at most 0.45 r.
                        float alpK = Smooth(r * 0.08f, r * 0.5f, r * 0.95f - coast);
                        // The Alps relief is scaled by 1.35 and lifted 1. The result is floored at
                        // 0.5, so theme 2 ground inside the cull never drops below that.
                        k = Mathf.Max(0.5f, baseH + Alps(x, z, alpK) * 1.35f + 1f);
                        break;
                    }
                case 3:
                    {
                        float big = Ridged(x * 0.0016f + seed, z * 0.0016f + seed * 0.5f);
                        float small = Ridged(x * 0.0047f - seed, z * 0.0047f + seed);
                        // mass is 0 below big 0.48 and reaches 1 at big 1.
                        float mass = Mathf.Max(0f, big - 0.48f) / 0.52f;
                        // The main mass term is curved by power 1.5. For example, mass 0.5 gives
                        // 0.354 * 78 ≈ 27.6 before the small-ridge and Fbm terms.
                        float rock = Mathf.Pow(mass, 1.5f) * 78f + Mathf.Max(0f, small - 0.6f) * mass * 34f
                            + Mathf.Max(0f, Fbm(x * 0.003f + seed, z * 0.003f, 2) * 2f - 1f) * 10f;
                        // degraus de 7 m nas partes altas
                        float steps = rock / 7f;
                        // Terracing: steps counts 7 m levels, stepFloor is the current level and
                        // frac is the position within it.
                        float stepFloor = Mathf.Floor(steps);
                        // frac is always in [0, 1).
                        float frac = steps - stepFloor;
                        // A level stays flat until frac 0.72, then ramps to the next level. The
                        // terraces fade in only between rock 6 and 14. Example: rock 17.5 gives
                        // steps 2.5 and frac 0.5, so Smooth yields 0 and stepped is 2 * 7 = 14.
                        float stepped = Mathf.Lerp(rock, (stepFloor + Smooth(0.72f, 1f, frac)) * 7f, Smooth(6f, 14f, rock));
                        k = baseH + stepped * inner;
                        float river = Ridged(rx * 0.0019f + seed * 2f, rz * 0.0019f - seed * 2f);
                        // Same river carve as theme 1, also faded out as rock rises from 10 to 20,
                        // so rivers never cut through high rock.
                        k = Mathf.Lerp(k, 0.2f, Smooth(0.94f, 0.97f, river) * Smooth(0.2f, 0.45f, inner) * (1f - Smooth(10f, 20f, rock)));
                        break;
                    }
                case 4:
                    {
                        float hills = Mathf.Max(0f, Fbm(x * 0.004f + seed, z * 0.004f - seed, 3) * 2f - 1f) * 16f;
                        // mounds adds a 5 m bump wherever the Perlin value passes 0.66–0.74.
                        float mounds = Smooth(0.66f, 0.74f, Perlin(x * 0.011f + seed, z * 0.011f - seed)) * 5f;
                        k = baseH + (hills + mounds) * inner + 0.6f;
                        float pools = Perlin(x * 0.0062f - seed, z * 0.0062f + seed);
                        // Pulls k toward -1 in a narrow Perlin band (0.735–0.765), leaving
                        // scattered pits away from the coast.
                        k = Mathf.Lerp(k, -1f, Smooth(0.735f, 0.765f, pools) * Smooth(0.1f, 0.3f, inner));
                        break;
                    }
                case 5:
                    {
                        // Theme 5 starts from a lower base with smaller noise weights and gentler
                        // Fbm hills than baseH.
                        k = 2.3f + n1 * 0.8f + nm * 0.7f + nb * 0.6f
                            + Mathf.Max(0f, Fbm(x * 0.003f + seed, z * 0.003f, 2) * 2f - 1f) * 9f * inner;
                        float bays = Perlin(x * 0.0042f + seed, z * 0.0042f - seed);
                        float coves = Perlin(x * 0.0105f - seed, z * 0.0105f + seed * 0.5f);
                        // cut goes positive where bays passes 0.6 or coves passes 0.68; coves is
                        // damped by 0.8. Bays 0.65 gives cut 0.05, which is already a full carve
                        // toward -1.5.
                        float cut = Mathf.Max(bays - 0.6f, (coves - 0.68f) * 0.8f);
                        k = Mathf.Lerp(k, -1.5f, Smooth(0f, 0.05f, cut) * Smooth(0.08f, 0.25f, inner));
                        // A third river, sampled at a higher frequency than in themes 1 and 3.
                        float river = Ridged(rx * 0.0026f + seed, rz * 0.0026f - seed);
                        k = Mathf.Lerp(k, 0.2f, Smooth(0.95f, 0.975f, river) * Smooth(0.1f, 0.3f, inner));
                        break;
                    }
                case 6:
                    {
                        float hills = Mathf.Max(0f, Fbm(x * 0.006f + seed, z * 0.006f - seed, 2) * 2f - 1f) * 7f;
                        float ridge = Mathf.Max(0f, Ridged(x * 0.0022f + seed, z * 0.0022f) - 0.62f) * 24f;
                        // Low base of 1.8; only positive n1 adds to it.
                        k = 1.8f + Mathf.Max(0f, n1) * 0.9f + nb * 0.4f + (hills + ridge) * inner;
                        float lagoonA;
                        // TerrLagoon returns the lagoon centre and, through lagoonA, the angle
                        // used to aim the channel.
                        Vector2 lagoon = TerrLagoon(isl, out lagoonA);
                        // The distance to the lagoon is warped by up to ±30 of Perlin noise so the
                        // basin edge is irregular.
                        float ld = Vector2.Distance(new Vector2(x, z), lagoon) + (Perlin(x * 0.01f + seed, z * 0.01f) - 0.5f) * 60f;
                        // The basin is fully at -0.6 within 0.17 r of the warped distance and
                        // untouched past 0.23 r.
                        k = Mathf.Lerp(k, -0.6f, 1f - Smooth(r * 0.17f, r * 0.23f, ld));
                        // Rim: inside 0.4 r, ground near the 0.26 r ring (within 0.06 r of it) is
                        // pulled toward 1.6. Mathf.Max means the rim only ever raises k.
                        if (ld < r * 0.4f)
                            k = Mathf.Max(k, Mathf.Lerp(k, 1.6f, 1f - Smooth(0f, r * 0.06f, Mathf.Abs(ld - r * 0.26f))));
                        // canal da lagoa ate o mar
                        float channel = SegDist(new Vector2(x, z), lagoon, isl.c + new Vector2(Mathf.Cos(lagoonA), Mathf.Sin(lagoonA)) * r * 1.2f);
                        // The channel runs from the lagoon to a point 1.2 r from the island centre
                        // along lagoonA. It is fully at -0.6 within 14 of that segment and gone
                        // beyond 26.
                        k = Mathf.Lerp(k, -0.6f, 1f - Smooth(14f, 26f, channel));
                        break;
                    }
                case 7:
                    {
                        // Two sine waves form the dune ripples. The first is phase-shifted by n1
                        // and nm so the crests wander.
                        float dunes = Mathf.Sin(x * 0.045f + n1 * 3f + nm * 2f) * 1.2f + Mathf.Sin(z * 0.02f + x * 0.01f) * 0.8f;
                        // Samples ex, ez instead of x, z, with a 0.01 vs 0.004 scale, so these
                        // ridges stretch along z.
                        float ridges = Mathf.Max(0f, Ridged(ex * 0.01f + 40f + seed, ez * 0.004f + 12f) - 0.5f) * 14f;
                        // TerrMesa weights a plateau 12 high, plus up to 5 more from positive nm.
                        float mesa = TerrMesa(isl, x, z) * (12f + Mathf.Max(0f, nm) * 5f);
                        k = 2.6f + n1 * 0.8f + nb * 0.4f + (dunes + ridges + mesa) * inner;
                        // Each island of this theme has three oases, indices 0 to 2.
                        for (int o = 0; o < 3; o++)
                        {
                            // The oasis influence is applied after the dune and mesa relief, so it
                            // overrides them near each oasis.
                            float od = Vector2.Distance(new Vector2(x, z), TerrOasis(isl, o));
                            // The early skip at 110 is safe: the noise below shifts od by at most
                            // 8, and effects end at 95.
                            if (od > 110f) continue;
                            od += (Perlin(x * 0.03f, z * 0.03f + seed) - 0.5f) * 16f;
                            // Flattens toward 2 within 55–95, then the next line sinks a pool
                            // toward -0.8 within 24–38. The pool must come second or the
                            // flattening would fill it.
                            k = Mathf.Lerp(k, 2f, 1f - Smooth(55f, 95f, od));
                            k = Mathf.Lerp(k, -0.8f, 1f - Smooth(24f, 38f, od));
                        }
                        break;
                    }
                default:
                    {
                        // The default branch handles theme 8 and every theme value not listed
                        // above.
                        float hills = Mathf.Max(0f, Fbm(x * 0.0042f + seed, z * 0.0042f - seed, 3) * 2f - 1f) * 26f;
                        k = baseH + hills * inner + Mathf.Max(0f, nm) * 1.2f;
                        // Where TerrFrozen reports frozen ground away from the coast, the relief
                        // is levelled toward 1.5.
                        k = Mathf.Lerp(k, 1.5f, TerrFrozen(isl, x, z) * Smooth(0.1f, 0.3f, inner));
                        break;
                    }
            }
            // land blends from -0.8 at the outer edge to k inland. Max with h means the result is
            // never below the incoming height. Example: land 0.5 and k 10 give 4.6.
            return Mathf.Max(h, Mathf.Lerp(-0.8f, k, land));
        }

        /// <summary>
        /// Inland means a TerrCoastD value under 0.72 r. TerrWaterDecor uses the same bound for the
        /// island core.
        /// </summary>
        private bool TerrIsleInland(float x, float z)
        {
            if (realm != 0) return false;
            int k = WorldTerritories.IslandAt(x, z);
            if (k < 0) return false;
            Island isl = WorldTerritories.IslandData(k);
            return TerrCoastD(isl, x, z) < isl.r * 0.72f;
        }

        /// <summary>
        /// Returns a multiplier of 3 over theme 2 territories in realm 0, and 1 everywhere else.
        /// </summary>
        private float TerrAlpK(float x, float z)
        {
            if (realm != 0) return 1f;
            return WorldTerritories.ThemeAt(x, z) == 2 ? 3f : 1f;
        }

        // ------------- terreno continuo dos territorios, preparado no inicio do mundo -------------

        /// <summary>Calcula no inicio do mundo a geometria e os centros dos territorios.</summary>
        private void PrepareTerritories()
        {
            // Territories exist only in realm 0 and only when WorldTerritories has entries.
            if (realm != 0 || WorldTerritories.Count == 0) return;
            // Must run first: the core search below starts from each territory's label and from
            // TerritoryAt.
            PrepareTerritoryGeometry();
            Vector3[] cores = new Vector3[WorldTerritories.Count];
            for (int t = 0; t < WorldTerritories.Count; t++)
            {
                Vector2 cc = TerritoryCoreSpot(t);
                // The core height is quantized and at least 2. Flatten then levels a patch around
                // it to that height.
                float h = Mathf.Max(2f, Quantize(RawHeight(cc.x, cc.y)));
                cores[t] = new Vector3(cc.x, h, cc.y);
                // garante solo firme no centro do territorio
                Flatten(cc.x, cc.y, h, 9f, 17f, false);
            }
            // Stored here for TerrCoreNear, which indexes it as island*3 + sector.
            terrCores = cores;
            WorldTerritories.SetCores(cores);
        }

        /// <summary>True quando (x, z) fica a menos de 14 m do centro de um dos territorios
        /// da propria ilha.</summary>
        private bool TerrCoreNear(int x, int z)
        {
            if (realm != 0 || terrCores == null) return false;
            // Tests the centre of column (x, z), not its corner.
            float px = x + 0.5f, pz = z + 0.5f;
            int tk = WorldTerritories.IslandAt(px, pz);
            if (tk < 0) return false;
            float r2 = 14f * 14f;
            // Checks only the three territories of the island under the column, so cores of other
            // islands are never considered.
            for (int s = 0; s < 3; s++)
            {
                Vector3 c = terrCores[tk * 3 + s];
                float dx = px - c.x, dz = pz - c.z;
                if (dx * dx + dz * dz < r2) return true;
            }
            return false;
        }

        /// <summary>Traca a borda de cada setor a partir da juncao da ilha e escolhe o ponto
        /// do rotulo de cada territorio.</summary>
        private void PrepareTerritoryGeometry()
        {
            int islands = WorldTerritories.IslandCount;
            Vector3[][] border = new Vector3[islands * 3][];
            Vector3[] label = new Vector3[WorldTerritories.Count];
            // One scratch list is reused for every border; GetRange(...).ToArray() copies each
            // result out before Clear.
            List<Vector3> scratch = new List<Vector3>(64);
            for (int k = 0; k < islands; k++)
            {
                Island isl = WorldTerritories.IslandData(k);
                Vector2 j = WorldTerritories.Junction(k);
                float maxR = isl.r;
                for (int s = 0; s < 3; s++)
                {
                    scratch.Clear();
                    int lastLand = -1;
                    // 47 samples from the junction out to 1.15 r. BorderAngle is queried per
                    // radius, so a border can bend.
                    for (int i = 0; i <= 46; i++)
                    {
                        float rr = maxR * 1.15f * i / 46f;
                        float a = WorldTerritories.BorderAngle(k, s, rr);
                        float x = j.x + Mathf.Cos(a) * rr, z = j.y + Mathf.Sin(a) * rr;
                        float h = RawHeight(x, z);
                        // Points are stored at least at height 1, while lastLand uses the raw
                        // height.
                        scratch.Add(new Vector3(x, Mathf.Max(h, 1f), z));
                        if (h >= 1f) lastLand = i;
                    }
                    // Keeps one sample past the last land sample, with at least 2 points. Example:
                    // lastLand 30 keeps 32 points. With no land (-1), the clamp still keeps 2.
                    int take = Mathf.Clamp(lastLand + 2, 2, scratch.Count);
                    border[k * 3 + s] = scratch.GetRange(0, take).ToArray();
                }

                for (int s = 0; s < 3; s++)
                {
                    int t = k * 3 + s;
                    label[t] = Vector3.zero;
                    // Radii tried from the middle of the island outward, alternating inside and
                    // outside.
                    float[] fracs = { 0.45f, 0.38f, 0.52f, 0.30f, 0.6f, 0.24f, 0.68f };
                    bool found = false;
                    foreach (float f in fracs)
                    {
                        float d = maxR * f;
                        float a0 = WorldTerritories.BorderAngle(k, s, d);
                        float a1 = WorldTerritories.BorderAngle(k, (s + 1) % 3, d);
                        // Repeat wraps the span to [0, 2π), so ma is the angular midpoint going
                        // from border s to border s+1, even across the 0/2π seam.
                        float ma = a0 + Mathf.Repeat(a1 - a0, Mathf.PI * 2f) * 0.5f;
                        float mx = j.x + Mathf.Cos(ma) * d, mz = j.y + Mathf.Sin(ma) * d;
                        float h = RawHeight(mx, mz);
                        Vector3 candidate = new Vector3(mx, Mathf.Max(h, 1f), mz);
                        // The first candidate is kept as a fallback in case no radius qualifies.
                        if (!found) label[t] = candidate;
                        // Accepted only on ground of at least 1.5 that SectorAt places in sector s
                        // itself.
                        if (h >= 1.5f && WorldTerritories.SectorAt(k, mx, mz) == s) { label[t] = candidate; found = true; break; }
                    }
                }
            }
            WorldTerritories.SetGeometry(border, label);
        }

        /// <summary>Procura, numa espiral em volta do rotulo, um ponto firme e plano dentro do
        /// territorio <paramref name="t"/>: os quatro vizinhos a 8 m precisam estar firmes (≥2 m)
        /// e com pouca diferenca de altura. Se nada serve, devolve o proprio rotulo.</summary>
        private Vector2 TerritoryCoreSpot(int t)
        {
            Territory tt = WorldTerritories.Get(t);
            Island isl = WorldTerritories.IslandData(tt.island);
            Vector2 c = new Vector2(tt.label.x, tt.label.z);
            // Theme 2 islands allow cores up to 34 high; all others allow up to 26.
            float maxH = isl.theme == 2 ? 34f : 26f;
            // Rings every 18 out to 0.45 r; ring 0 is the label itself.
            for (float rad = 0f; rad <= isl.r * 0.45f; rad += 18f)
            {
                // Points per ring keep about 18 of arc between them. Rad 36 gives round(226.2 /
                // 18) = 13. Rad 0 gives 1.
                int n = Mathf.Max(1, Mathf.RoundToInt(rad * 2f * Mathf.PI / 18f));
                for (int k = 0; k < n; k++)
                {
                    // The rad * 0.01 offset turns each ring a little so points do not line up
                    // radially.
                    float a = (float)k / n * Mathf.PI * 2f + rad * 0.01f;
                    Vector2 p = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * rad;
                    if (WorldTerritories.TerritoryAt(p.x, p.y) != t) continue;
                    float h0 = RawHeight(p.x, p.y);
                    if (h0 < 2.5f || h0 > maxH) continue;
                    // On theme 8, spots where TerrFrozen exceeds 0.2 are skipped.
                    if (isl.theme == 8 && TerrFrozen(isl, p.x, p.y) > 0.2f) continue; // nada em cima do gelo
                    bool flat = true;
                    for (int q = 0; q < 4 && flat; q++)
                    {
                        // The four neighbours are (±8, 0) and (0, ±8) from p.
                        Vector2 w = p + new Vector2(q == 0 ? 8 : q == 1 ? -8 : 0, q == 2 ? 8 : q == 3 ? -8 : 0);
                        float hw = RawHeight(w.x, w.y);
                        if (hw < 2f || Mathf.Abs(hw - h0) > 2.5f) flat = false;
                    }
                    // Returns the first qualifying point, so the closest ring and then the lowest
                    // angle win.
                    if (flat) return p;
                }
            }
            // Falls back to the label when no spiral point passes.
            return c;
        }

        /// <summary>Atraca uma doca em cada ilha, no ponto firme mais afastado do centro da ilha
        /// no rumo do centro do mundo.</summary>
        private void BuildTerritoryDocks()
        {
            for (int k = 0; k < WorldTerritories.IslandCount; k++)
            {
                Island isl = WorldTerritories.IslandData(k);
                // The direction from the island centre to the world origin.
                Vector2 toCentre = -isl.c;
                // Snapped to the larger axis of that direction. Ties go to the z axis.
                Vector2 outward = Mathf.Abs(toCentre.x) > Mathf.Abs(toCentre.y) ? new Vector2(Mathf.Sign(toCentre.x), 0) : new Vector2(0, Mathf.Sign(toCentre.y));
                // de fora pra dentro, o primeiro ponto firme e seco nesse rumo
                bool found = false;
                Vector2 bestPos = isl.c;
                // Steps 3 at a time from 1.25 r down to just above 0.2 r along that axis, stopping
                // at the first firm, dry point.
                for (float d = isl.r * 1.25f; d > isl.r * 0.2f; d -= 3f)
                {
                    Vector2 p = isl.c + outward * d;
                    if (Ground(p.x, p.y) < 1.5f) continue;
                    if (IsWater(p.x, p.y)) continue;
                    bestPos = p; found = true; break;
                }
                // Islands with no such point get no dock.
                if (!found) continue;
                // The dock is named after the island and faces along outward.
                MakeDock("Cais da " + isl.name, bestPos - outward * 6f, outward, false); // 6 m pra dentro do ponto achado
            }
        }

        /// <summary>Gera os veios de minerio e as arvores de madeira de cada ilha, pulando as
        /// arvores nos pontos que precisam ficar livres.</summary>
        private void PlaceTerritoryResources()
        {
            // Resources are placed only in realm 0.
            if (realm != 0) return;
            List<LumberTree> cand = new List<LumberTree>();
            List<int> idxOut = new List<int>();
            for (int k = 0; k < WorldTerritories.IslandCount; k++)
            {
                Island isl = WorldTerritories.IslandData(k);
                // AreaRadius sets the square of cells scanned. Ore uses 56-unit cells and timber
                // uses LumberGrid cells, with FloorDiv so negative coordinates map to the right
                // cell.
                float maxR = WorldTerritories.AreaRadius(k);
                int x0 = Mathf.FloorToInt(isl.c.x - maxR), x1 = Mathf.CeilToInt(isl.c.x + maxR);
                int z0 = Mathf.FloorToInt(isl.c.y - maxR), z1 = Mathf.CeilToInt(isl.c.y + maxR);
                // minerio
                for (int cz = FloorDiv(z0, 56); cz <= FloorDiv(z1, 56); cz++)
                    for (int cx = FloorDiv(x0, 56); cx <= FloorDiv(x1, 56); cx++)
                        VeinCellT(cx, cz, true);
                // madeira
                cand.Clear();
                // LumberCell appends candidates to cand, which is cleared per island so each list
                // holds that island's trees only.
                for (int gz = FloorDiv(z0, LumberGrid); gz <= FloorDiv(z1, LumberGrid); gz++)
                    for (int gx = FloorDiv(x0, LumberGrid); gx <= FloorDiv(x1, LumberGrid); gx++)
                        LumberCell(gx, gz, cand, idxOut, true);
                // Candidates that TerrKeepClear rejects are dropped before they reach lumberTrees.
                foreach (var lt in cand)
                {
                    if (TerrKeepClear(lt.pos.x, lt.pos.z)) continue; // nunca nasce no gelo raso
                    // The bucket stores lumberTrees.Count before Add, so the stored index matches
                    // the tree's position. Height is zeroed for the bucket key.
                    AddBucket(lumberBuckets, new Vector3(lt.pos.x, 0, lt.pos.z), lumberTrees.Count);
                    lumberTrees.Add(lt);
                }
            }
        }

        /// <summary>Pontos onde nao nasce arvore: o gelo raso das ilhas congeladas.</summary>
        private bool TerrKeepClear(float x, float z)
        {
            int k = WorldTerritories.IslandAt(x, z);
            if (k < 0) return false;
            Island isl = WorldTerritories.IslandData(k);
            // Clear means theme 8, a TerrFrozen value above 0.3 and raw height under 2.2.
            return isl.theme == 8 && TerrFrozen(isl, x, z) > 0.3f
                && RawHeight(x, z) < 2.2f;
        }

        // ------------------- cor do topo em cada coluna de terra -------------------

        private bool TerrTop(int x, int z, float h, Zone zn, bool chk, float v, out Color c)
        {
            // Returns false when the caller should keep its own colour: outside any island, for
            // unlisted themes, or outside a theme's height range.
            c = default;
            float px = x + 0.5f, pz = z + 0.5f;
            int k = WorldTerritories.IslandAt(px, pz);
            if (k < 0) return false;
            Island isl = WorldTerritories.IslandData(k);
            switch (isl.theme)
            {
                case 1: // floresta com picos de pedra
                    {
                        if (h <= 1.5f) return false;
                        // The peak threshold is 36 shifted by (H01 - 0.5) * 8. x >> 2 and z >> 2
                        // make it shared by each 4×4 block of columns.
                        float veryHigh = 36f + (H01(x >> 2, z >> 2, 250) - 0.5f) * 8f;
                        if (h >= veryHigh)
                        {
                            float st = H01(x, z, 249);
                            c = Tint(st < 0.35f ? C("5b5a58") : chk ? C("8a857a") : C("95918c"), v);
                            return true;
                        }
                        float mark = H01(x >> 1, z >> 1, 251);
                        // Noise on 2×2 blocks picks dark and light patches; otherwise chk
                        // alternates two shades.
                        c = Tint(mark < 0.15f ? C("2f7033") : mark > 0.9f ? C("5aae4a") : chk ? C("4f8f3a") : C("379043"), v);
                        return true;
                    }
                case 3: // rocha com neve no alto e clareiras
                    {
                        if (h <= 1.5f) return false;
                        // One snow-line offset per 4×4 block shifts all three bands (68, 30, 20)
                        // together.
                        float snowLine = (H01(x >> 2, z >> 2, 252) - 0.5f) * 8f;
                        if (h >= 68f + snowLine)
                        {
                            c = Tint(H01(x, z, 253) < 0.3f ? C("dfe4ea") : C("eef2f6"), v);
                            return true;
                        }
                        if (h >= 30f + snowLine)
                        {
                            c = Tint(H01(x, z, 254) < 0.18f ? C("9a9488") : chk ? C("8f897e") : C("857f74"), v);
                            return true;
                        }
                        if (h >= 20f + snowLine)
                        {
                            // Below the rock band, 2×2 blocks choose between bare clearing and
                            // grass.
                            bool clear = H01(x >> 1, z >> 1, 255) < 0.45f;
                            c = Tint(clear ? (chk ? C("948e82") : C("8a8478")) : (chk ? C("78b85a") : C("6eae52")), v);
                            return true;
                        }
                        c = Tint(chk ? C("7cc45f") : C("72ba57"), v);
                        return true;
                    }
                case 4:
                    {
                        // Theme 4 colours low ground too, with its own pair of shades.
                        if (h <= 1.5f) { c = Tint(chk ? C("ece2cc") : C("325e47"), v); return true; }
                        float m = H01(x >> 2, z >> 2, 256);
                        c = Tint(m < 0.07f ? C("1e2e24") : m < 0.15f ? C("4fb89a") : chk ? C("4a8060") : C("43925f"), v);
                        return true;
                    }
                case 5:
                    {
                        if (h <= 1.5f) { c = Tint(chk ? C("d8cc98") : C("cec290"), v); return true; }
                        float m = H01(x >> 1, z >> 1, 257);
                        c = Tint(m < 0.1f ? C("8fd06a") : chk ? C("7cc45f") : C("72ba57"), v);
                        return true;
                    }
                case 6:
                    {
                        // Theme 6 treats everything up to 2.5 as beach, higher than the 1.5 cut
                        // used by the other themes.
                        if (h <= 2.5f) { c = Tint(chk ? C("e0cf9b") : C("eedcab"), v); return true; }
                        c = Tint(chk ? C("6ab85a") : C("62b052"), v);
                        return true;
                    }
                case 7: // dunas, mesetas de arenito, oásis
                    {
                        if (h <= 1.5f) return false;
                        // The 95 radius matches where the oasis flattening in TerrIsleHeight ends.
                        if (TerrOasisDist(isl, px, pz) < 95f)
                        {
                            c = Tint(chk ? C("7aa84a") : C("6f9d45"), v);
                            return true;
                        }
                        if (h >= 7f && TerrMesa(isl, px, pz) > 0.5f)
                        {
                            // Stripes repeat every 3 of height; the lowest 1 of each 3 gets the
                            // darker band.
                            bool band = Mathf.Repeat(h, 3f) < 1f;
                            c = Tint(band ? C("b85a35") : C("c9693f"), v);
                            return true;
                        }
                        c = Tint(chk ? C("e6c58b") : C("dfb878"), v);
                        return true;
                    }
                case 8: // gelo na altura do mar
                    {
                        // Theme 8 colours only low ground; higher columns fall back to the caller.
                        if (h > 1.5f) return false;
                        float kf = TerrFrozen(isl, px, pz);
                        // Above 0.5 frozen, a small share of columns gets a darker speckle.
                        if (kf > 0.5f)
                        {
                            c = Tint(H01(x, z, 258) < 0.06f ? C("6f97ad") : chk ? C("bfe3f5") : C("a6cfe2"), v);
                            return true;
                        }
                        c = Tint(chk ? C("dde6ef") : C("d4dee9"), v);
                        return true;
                    }
                case 2:
                    {
                        if (h > 1.5f) return false;
                        // Theme 2 colours only ground at or below 1.5.
                        c = Tint(chk ? C("b8b4aa") : C("aca89e"), v);
                        return true;
                    }
            }
            return false;
        }

        // ------------------- decoração de água -------------------

        /// <summary>True quando há água funda em alguma coluna no raio <paramref name="rad"/>
        /// (amostrando de 2 em 2).</summary>
        private bool NearDeep(int x, int z, int rad)
        {
            // Samples every second offset. Rad 7 gives offsets -7, -5, …, 7, so 8 × 8 = 64
            // columns.
            for (int dz = -rad; dz <= rad; dz += 2)
                for (int dx = -rad; dx <= rad; dx += 2)
                {
                    int xx = x + dx, zz = z + dz;
                    // InWorld guards FlagsAt, so offsets past the world edge are skipped.
                    if (InWorld(xx, zz) && (FlagsAt(xx, zz) & 32) != 0) return true;
                }
            return false;
        }

        /// <summary>True quando há alguma coluna sem água no raio <paramref name="rad"/>
        /// (amostrando de 2 em 2).</summary>
        private bool NearDry(int x, int z, int rad)
        {
            for (int dz = -rad; dz <= rad; dz += 2)
                for (int dx = -rad; dx <= rad; dx += 2)
                {
                    int xx = x + dx, zz = z + dz;
                    // Dry means no bit of mask 34 is set, which covers bit 32, the one NearDeep
                    // tests.
                    if (InWorld(xx, zz) && (FlagsAt(xx, zz) & 34) == 0) return true;
                }
            return false;
        }

        /// <summary>
        /// Decorates water columns on theme 4 and theme 5 islands only; other themes return at
        /// once.
        /// </summary>
        private void TerrWaterDecor(int k, int x, int z)
        {
            Island isl = WorldTerritories.IslandData(k);
            bool inV = isl.theme == 4;
            if (isl.theme != 5 && !inV) return;
            // A hash gate keeps the decoration sparse, with a lower threshold on theme 4 (0.06)
            // than on theme 5 (0.14).
            if (H01(x, z, 3) >= (inV ? 0.06f : 0.14f)) return;
            float px = x + 0.5f, pz = z + 0.5f;
            if (WorldTerritories.IslandAt(px, pz) != k) return; // fora da ilha
            if (TerrCoastD(isl, px, pz) > isl.r * 0.72f) return; // fora do miolo da ilha
            // Only water with some dry column within 7 is decorated.
            if (!NearDry(x, z, 7)) return;
            // Slab size is 0.7 plus up to 0.6 times H01; its depth is 0.85 of that.
            float s = 0.7f + H01(x, z, 6) * 0.6f;
            // A thin slab placed at height 1.02. Sw is given an amount of 0.1.
            Cube(px, 1.02f, pz, s, 0.05f, s * 0.85f, Sw(inV ? C("222a3a") : C("3a6f8f"), 0.1f), false, false, false);
            // A second hash adds a small block on top of some slabs. On theme 4 it passes true in
            // the argument slot where the slab passes false.
            if (H01(x, z, 7) < 0.35f)
                Cube(px + 0.15f, 1.07f, pz, 0.22f, 0.16f, 0.22f, inV ? C("8ae6ff") : (H01(x, z, 8) < 0.5f ? C("ff9ac8") : C("ffd4e6")), false, inV, false);
        }
    }
}
