/*
 * Builds the closed Corruption cave on a square cell grid from one seeded random stream. Run picks
 * a chain of main halls from the start hall to the heart hall and hangs side halls off its middle.
 * It bends corridors between them, carves halls, rim lobes and corridors into the shared kind and
 * reg arrays, and cuts chasms beside the route. It then derives distance fields, ceiling and wall
 * heights, regions, packs and the heart, and hands off to BuildBase for the rock boxes. BuildRest
 * must run only after Run has filled rooms, cors and regs: it decorates one hall per frame and
 * builds region meshes, the jail fence and the lights.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Gerador da caverna fechada da Corrupção. Run traça a rota de salões, cava a grade,
        /// monta chão/paredes/teto e reparte os packs; BuildRest decora salão por salão ao longo
        /// dos quadros e monta as malhas da decoração, a cerca das jaulas e as luzes.
        /// </summary>
        private sealed partial class CGen
        {
            /// <summary>
            /// Every layout draw comes from this one stream in a fixed order, so adding or
            /// reordering a draw in Run changes the whole cave for the same seed.
            /// </summary>
            readonly System.Random lay;                 // sorteio do traçado (o rd da Corrupção)
            /// <summary>
            /// Noise offset set once at the start of Run; every Perlin lookup adds it so different
            /// seeds sample different noise.
            /// </summary>
            float ph;                                   // fase do ruído do traçado

            internal CGen(WorldMode w, float y0, System.Random rd)
            {
                // rooms is the owner's corruptRooms list itself, so halls added by Run are visible
                // to WorldMode without any copy step.
                owner = w; Y = y0; lay = rd;
                rooms = w.corruptRooms;
            }

            // nomes que o WorldMode também usa: aqui valem os da caverna
            static Color Prop(Color c) => CaveKit.Prop(c);
            Vector2Int C(Vector3 p) => owner.CCellOf(p);

            /// <summary>
            /// Keeps x and z and drops the point onto the cave floor height Y, as packs and arenas
            /// expect.
            /// </summary>
            Vector3 CellW(Vector3 p) => new Vector3(p.x, Y, p.z);

            // ================================================================ traçado e escavação
            internal void Run()
            {
                var w = owner;
                // This must stay the first draw from lay, since the rest of the layout depends on
                // the draw order.
                ph = F(lay) * 100f;
                // Clamped to at least 1 so the biome index below stays 0 when the owner has no
                // biomes.
                int nB = Mathf.Max(1, w.corruptBiomes.Count);
                Vector3 o = GridO;

                // ---- rota principal: do início (z ≈ 42 na grade) ao Coração (z ≈ 585) ----
                int nMain = 7 + lay.Next(3);
                // Sideways position of the main route; the first hall ignores it and sits at
                // 320.5.
                float gx = 320f;
                for (int i = 0; i < nMain; i++)
                {
                    // nMain is 7 to 9, so the divisor is never zero and t runs from 0 at the start
                    // hall to 1 at the heart hall.
                    float t = i / (nMain - 1f);
                    // Random walk sideways by up to half of 150 per hall, clamped to 130..510 so
                    // halls stay clear of the grid border.
                    if (i > 0) gx = Mathf.Clamp(gx + (F(lay) - 0.5f) * 150f, 130f, 510f);
                    // Halls are spread evenly in z from 42 to 585; only interior halls get a
                    // jitter of up to 8 either way, so both route ends stay fixed.
                    float gz = Mathf.Lerp(42f, 585f, t) + (i > 0 && i < nMain - 1 ? (F(lay) - 0.5f) * 16f : 0f);
                    // The start hall has radius 17 and the last 32; the rest get 21 plus a drawn
                    // amount scaled by 9. Biomes follow route order by integer division: with
                    // nMain 8 and 3 biomes, halls 0-2 get biome 0, halls 3-5 biome 1 and halls 6-7
                    // biome 2.
                    float r = i == 0 ? 17f : i == nMain - 1 ? 32f : 21f + F(lay) * 9f;
                    rooms.Add(new CRoom { c = new Vector3(o.x + (i == 0 ? 320.5f : gx), Y, o.z + gz), r = r, main = true,
                        start = i == 0, last = i == nMain - 1, order = i, bio = Mathf.Min(nB - 1, i * nB / nMain) });
                }
                // ---- salões laterais presos ao meio da rota ----
                var parent = new List<int>();
                // Asks for 2 to 4 side halls, but the 40-attempt guard can end the loop with fewer
                // when candidates keep being rejected.
                int nSide = 2 + lay.Next(3);
                for (int s = 0, guard = 0; s < nSide && guard < 40; guard++)
                {
                    // Parents are drawn from 1..nMain-2, so the start and heart halls never get a
                    // side hall.
                    int pi = 1 + lay.Next(nMain - 2);
                    CRoom pr = rooms[pi];
                    float r = 14f + F(lay) * 6f;
                    float side = F(lay) < 0.5f ? -1f : 1f;
                    // Offsets the side hall along x by both radii plus a gap of at least 26, with
                    // a small z shift.
                    Vector3 c = pr.c + new Vector3(side * (pr.r + r + 26f + F(lay) * 20f), 0f, (F(lay) - 0.5f) * 30f);
                    float cx = c.x - o.x, cz = c.z - o.z;
                    // Rejected candidates use up a guard attempt without counting toward nSide.
                    if (cx < r + 30f || cx > CGrid - r - 30f || cz < r + 30f || cz > CGrid - r - 30f) continue;
                    bool free = true;
                    // Needs 14 m of clearance from every existing hall, side halls included.
                    foreach (CRoom q in rooms) if (Fl(q.c - c).magnitude < q.r + r + 14f) { free = false; break; }
                    if (!free) continue;
                    // Side hall number s lands at rooms index nMain + s, and parent[s] holds its
                    // main hall; later code relies on this pairing.
                    rooms.Add(new CRoom { c = c, r = r, side = true, order = rooms.Count, bio = pr.bio });
                    parent.Add(pi); s++;
                }

                // ---- corredores: a rota em ordem, depois os ramais dos laterais ----
                int nVoid = 1 + lay.Next(2);
                // full and fullR keep each corridor's whole centreline and radii for carving and
                // for finding where it meets a hall, while Cor.pts keeps only the part outside the
                // halls.
                var full = new List<List<Vector3>>(); var fullR = new List<List<float>>();
                for (int i = 0; i + 1 < nMain; i++)
                {
                    // A void passage is never the first corridor, and at most nVoid of them (1 or
                    // 2) are marked, each with a 0.3 threshold on the draw.
                    bool vp = i > 0 && nVoid > 0 && F(lay) < 0.3f;
                    if (vp) nVoid--;
                    cors.Add(new Cor { a = i, b = i + 1, voidPass = vp });
                }
                // Side corridors run from the parent main hall to side hall nMain + s and are
                // added after all main corridors.
                for (int s = 0; s < parent.Count; s++) cors.Add(new Cor { a = parent[s], b = nMain + s, side = true });
                for (int ci = 0; ci < cors.Count; ci++)
                {
                    Cor cr = cors[ci];
                    Vector3 a = rooms[cr.a].c, b = rooms[cr.b].c, d = Fl(b - a);
                    // The 0.01 floor keeps the normalising divide finite if two centres coincide.
                    float len = d.magnitude; d /= Mathf.Max(0.01f, len);
                    // Horizontal perpendicular of the corridor direction, used to bend the line
                    // sideways.
                    Vector3 nrm = new Vector3(-d.z, 0f, d.x);
                    float amp = (cr.voidPass ? 6f : 4f) + F(lay) * 8f; int waves = 1 + lay.Next(2);
                    var pts = new List<Vector3>(); var rad = new List<float>();
                    int n = Mathf.CeilToInt(len);
                    for (int k = 0; k <= n; k++)
                    {
                        float t = k / (float)n;
                        // The sine is zero at t = 0 and t = 1, so the bent line still starts and
                        // ends on both hall centres; waves sets one or two humps.
                        pts.Add(a + d * (len * t) + nrm * (Mathf.Sin(t * Mathf.PI * waves) * amp));
                        // Base radius is 4.2, or 5.5 in void passages, varied by about ±1.2 of
                        // Perlin noise along the length.
                        rad.Add((cr.voidPass ? 5.5f : 4.2f) + (Mathf.PerlinNoise(t * len * 0.08f + ph, ci * 3.7f) - 0.5f) * 2.4f);
                    }
                    full.Add(pts); fullR.Add(rad);
                    // o corredor guarda só o trecho fora dos dois salões
                    CRoom ra = rooms[cr.a], rb = rooms[cr.b];
                    // 0.85 of each radius is used so the stored segment overlaps the hall edge a
                    // little rather than leaving a gap.
                    for (int k = 0; k <= n; k++)
                        if (Fl(pts[k] - ra.c).magnitude > ra.r * 0.85f && Fl(pts[k] - rb.c).magnitude > rb.r * 0.85f)
                        { cr.pts.Add(pts[k]); cr.rad.Add(rad[k]); }
                }

                // ---- rota dentro de cada salão (entrada → centro → saída, mais os ramais) ----
                for (int hi = 0; hi < rooms.Count; hi++)
                {
                    CRoom h = rooms[hi];
                    Vector3 entry = h.c, exit = h.c;
                    var branch = new List<Vector3>();
                    for (int ci = 0; ci < cors.Count; ci++)
                    {
                        if (cors[ci].a != hi && cors[ci].b != hi) continue;
                        // When the hall is the corridor's b end, the walk starts from the far end
                        // of the centreline so it still leaves from this hall's centre.
                        Vector3 rim = Rim(full[ci], h, cors[ci].b == hi);
                        // The incoming main corridor sets the entry and the outgoing one the exit;
                        // every side corridor becomes a branch. The heart hall has no outgoing
                        // corridor, so its path ends at its centre.
                        if (cors[ci].b == hi && !cors[ci].side) entry = rim;
                        else if (cors[ci].a == hi && !cors[ci].side) exit = rim;
                        else branch.Add(rim);
                    }
                    // The start hall has no incoming corridor, so its entry is placed at 0.6 of
                    // its radius behind the centre toward -z.
                    if (h.start) entry = h.c + Vector3.back * (h.r * 0.6f);
                    // A side hall's only corridor, recorded as a branch, becomes its entry, and it
                    // keeps no branches.
                    if (h.side) { entry = branch.Count > 0 ? branch[0] : h.c; branch.Clear(); }
                    // Path is entry → centre → exit, then one spur from the centre to each branch
                    // point, all at about 1 m spacing.
                    Seg(h.path, entry, h.c); Seg(h.path, h.c, exit);
                    foreach (Vector3 bp in branch) Seg(h.path, h.c, bp);
                    // lobos: bolsões da borda; alguns viram alcovas (y = 1)
                    int nl = 3 + lay.Next(4);
                    for (int k = 0; k < nl; k++)
                    {
                        float a = F(lay) * Mathf.PI * 2f;
                        Vector3 dd = Dir(a);
                        bool near = false;
                        // A lobe is dropped if its rim point lies within 9 m of the hall path, so
                        // pockets never narrow the walking route.
                        foreach (Vector3 q in h.path) if (Fl(h.c + dd * h.r - q).magnitude < 9f) { near = true; break; }
                        if (near) continue;
                        // Start halls never get alcoves. Lobes are packed as x and z for the
                        // centre, y as 1 for an alcove or 0 otherwise, and w as the radius.
                        bool alc = !h.start && F(lay) < 0.35f;
                        float lw = alc ? 4.5f + F(lay) * 2.5f : h.r * (0.3f + F(lay) * 0.2f);
                        // Alcoves sit from 0.98 of the radius outward and are small, 4.5 plus up
                        // to 2.5; ordinary lobes sit further in, from 0.7, and scale with the
                        // hall.
                        Vector3 lc = h.c + dd * (h.r * (alc ? 0.98f + F(lay) * 0.12f : 0.7f + F(lay) * 0.25f));
                        h.lobes.Add(new Vector4(lc.x, alc ? 1f : 0f, lc.z, lw));
                    }
                }

                // ---- escava: salões (com lobos) e depois corredores ----
                for (int hi = 0; hi < rooms.Count; hi++)
                {
                    CRoom h = rooms[hi];
                    // The scan square is larger than the radius to reach the wobble and lobes that
                    // stick out past it.
                    float ext = h.r * 1.45f + 8f;
                    ForDisc(h.c, ext, (x, z, p) =>
                    {
                        Vector3 dv = Fl(p - h.c);
                        float dc = dv.magnitude, ang = Mathf.Atan2(dv.z, dv.x);
                        // Noise is sampled on a circle by angle, so the wobble joins up all the
                        // way round; it shifts the edge by about ±0.175 of the radius.
                        float wob = (Mathf.PerlinNoise(Mathf.Cos(ang) * 1.5f + ph + hi * 3.1f, Mathf.Sin(ang) * 1.5f + ph) - 0.5f) * h.r * 0.35f;
                        bool inside = dc < h.r + wob;
                        foreach (Vector4 lb in h.lobes) if (!inside && Fl(p - new Vector3(lb.x, 0f, lb.z)).magnitude < lb.w) inside = true;
                        if (!inside) return;
                        int i = I(x, z);
                        // Where two halls overlap, a cell keeps the hall whose centre is nearer,
                        // so reg gives each floor cell a single owner.
                        if (kind[i] == 1 && reg[i] >= 0 && Fl(p - rooms[reg[i]].c).magnitude < dc) return;
                        kind[i] = 1; reg[i] = hi;
                    });
                }
                // Corridors are carved after all halls and skip cells already carved, so halls and
                // earlier corridors keep their cells. Corridor region ids start at rooms.Count.
                for (int ci = 0; ci < cors.Count; ci++)
                {
                    var pts = full[ci]; var rad = fullR[ci];
                    for (int k = 0; k < pts.Count; k++)
                    {
                        float rr = rad[k];
                        // Visits a square one cell wider than the radius; the distance test inside
                        // keeps only the round part.
                        ForDisc(pts[k], rr + 1f, (x, z, p) =>
                        {
                            int i = I(x, z);
                            if (kind[i] == 1 || Fl(p - pts[k]).magnitude > rr) return;
                            kind[i] = 1; reg[i] = rooms.Count + ci;
                        });
                    }
                }

                // ---- fendas (abismo ao lado da rota, nunca atravessando-a) ----
                for (int hi = 1; hi < nMain - 1; hi++)
                {
                    CRoom h = rooms[hi];
                    if (h.r < 22f || F(lay) > 0.4f || h.path.Count < 2) continue;
                    // Direction from the path's first point to its last, roughly entry to exit; a
                    // near-zero length skips the chasm.
                    Vector3 tdir = Fl(h.path[h.path.Count - 1] - h.path[0]);
                    if (tdir.sqrMagnitude < 1f) continue;
                    tdir.Normalize();
                    // The chasm lies parallel to the route, shifted 0.55 of the radius to a
                    // randomly chosen side of the centre.
                    Vector3 n = new Vector3(-tdir.z, 0f, tdir.x) * (F(lay) < 0.5f ? -1f : 1f);
                    var ch = new Chasm { hall = hi, p0 = Fl(h.c + n * (h.r * 0.55f)), t = tdir, n = n, len = h.r * 0.8f, hw = 2.5f + F(lay) };
                    var cells = new List<int>();
                    bool ok = true;
                    ForDisc(ch.p0, ch.len * 0.5f + ch.hw + 1f, (x, z, p) =>
                    {
                        Vector3 dv = Fl(p - ch.p0);
                        // Keeps cells inside an oriented rectangle of length len and half-width hw
                        // around p0.
                        if (Mathf.Abs(Vector3.Dot(dv, ch.t)) > ch.len * 0.5f || Mathf.Abs(Vector3.Dot(dv, ch.n)) > ch.hw) return;
                        int i = I(x, z);
                        // Any covered cell that is not this hall's floor, or that lies within 3.5
                        // of the path, cancels the whole chasm. This keeps the route from ever
                        // being cut, and the cells are committed only after the full check.
                        if (kind[i] != 1 || reg[i] != hi || PathDist(h, p) < 3.5f) ok = false;
                        cells.Add(i);
                    });
                    if (!ok || cells.Count == 0) continue;
                    // kind 2 marks chasm cells; they stop counting as floor for the distance
                    // fields below.
                    foreach (int i in cells) kind[i] = 2;
                    chasms.Add(ch);
                }

                // ---- distâncias, teto, topo das paredes e degraus ----
                var lab = (int[])reg.Clone();
                // wDist is each cell's step distance from floor, so rock cells learn how deep they
                // are and which region lab says is nearest.
                Chamfer(wDist, i => kind[i] == 1, lab);
                // fDist is each floor cell's step distance to the nearest wall or chasm cell;
                // packs and edge colouring read it.
                Chamfer(fDist, i => kind[i] != 1, null);
                for (int z = 0; z < CGrid; z++)
                    for (int x = 0; x < CGrid; x++)
                    {
                        int i = I(x, z);
                        // Shared low-frequency noise for both ceiling and wall-top variation.
                        float nz = Mathf.PerlinNoise(x * 0.09f + ph, z * 0.09f - ph);
                        if (kind[i] == 1)
                        {
                            Vector3 p = W(x, z);
                            float hc = 11f;
                            foreach (CRoom h in rooms)
                            {
                                // Base ceiling is 11; near a hall centre it domes up to 11 +
                                // 0.45·r, so a 32 m hall reaches about 25.4 before rounding,
                                // fading to the base at 1.15·r.
                                float q = Mathf.Clamp01(1f - Fl(p - h.c).magnitude / (h.r * 1.15f));
                                if (q > 0f) hc = Mathf.Max(hc, 11f + Mathf.Pow(q, 0.65f) * h.r * 0.45f);
                            }
                            // Rounded to whole metres with up to ±1 of noise; the rounded value
                            // lets equal ceiling cells merge in BuildBase.
                            ceil[i] = Mathf.Round(hc + (nz - 0.5f) * 2f);
                        }
                        else if (kind[i] == 0)
                        {
                            // Wall height grows with rock depth up to 8 and is snapped to even
                            // numbers: wDist 3 with noise 0.5 gives 12+3+3 = 18, halved to 9 and
                            // doubled back to 18.
                            wTop[i] = Mathf.Round((12f + Mathf.Min(wDist[i], 8) + nz * 6f) * 0.5f) * 2f;
                            // Ledges form only on the first rock ring beside the floor, where a
                            // second noise is high. The stored level, 2 to 7, is halved into
                            // metres in BuildBase.
                            if (wDist[i] == 1 && Mathf.PerlinNoise(x * 0.21f - ph, z * 0.21f + ph) > 0.7f)
                                ledge[i] = (byte)(2 + Mathf.FloorToInt(Mathf.PerlinNoise(x * 0.5f, z * 0.5f) * 6f));
                        }
                    }

                // ---- regiões: salões, depois corredores ----
                int seed = lay.Next();
                // Region id equals hall index for halls and rooms.Count + corridor index for
                // corridors, matching the values written into reg.
                for (int ri = 0; ri < rooms.Count + cors.Count; ri++)
                {
                    bool hall = ri < rooms.Count;
                    Cor cr = hall ? null : cors[ri - rooms.Count];
                    var g = new Reg { id = ri, hall = hall ? ri : -1, cor = hall ? -1 : ri - rooms.Count };
                    if (hall)
                    {
                        CRoom h = rooms[ri];
                        g.bio = h.bio; g.ctr = h.c;
                        // Side halls take their parent's route progress plus 0.1; parent is
                        // indexed by ri - nMain because side halls follow the main ones.
                        g.k = h.side ? RouteK(parent[ri - nMain], nMain) + 0.1f : RouteK(ri, nMain);
                    }
                    else
                    {
                        g.bio = cr.voidPass ? CVoid : rooms[cr.a].bio;
                        g.ctr = (rooms[cr.a].c + rooms[cr.b].c) * 0.5f;
                        // A corridor averages the progress of its two ends, plus 0.3 for void
                        // passages, then is clamped to 0..1 below.
                        g.k = (RegK(cr.a, parent, nMain) + RegK(cr.b, parent, nMain)) * 0.5f + (cr.voidPass ? 0.3f : 0f);
                    }
                    g.k = Mathf.Clamp01(g.k);
                    // Any bio outside the biome list's range falls back to the Grotto theme.
                    g.th = g.bio >= 0 && g.bio < w.corruptBiomes.Count ? CaveKit.ThemeOf(w.corruptBiomes[g.bio]) : CaveKit.Theme.Grotto;
                    g.pal = CaveKit.Palette(g.th);
                    // Three streams per region, each seeded from the shared seed and the region
                    // id, so decorating one region never shifts the draws of another.
                    g.rg = new System.Random(seed ^ (ri * 7919 + 1));
                    g.rd = new System.Random(seed + ri * 104729);
                    g.rp = new System.Random(seed * 31 + ri);
                    // Each region's sink writes into that region's own geo, deco and hang lists,
                    // which BuildRest later turns into meshes.
                    g.s = new CaveKit.Sink(g.geo, g.deco, g.hang, cut) { particles = GfxPrefs.ParticleScale };
                    regs.Add(g);
                }

                // ---- o Coração no último salão e os packs ----
                CRoom lastH = rooms[nMain - 1];
                // The heart sits at the centre of the last main hall and is copied onto the owner.
                heart = lastH.c; hasHeart = true;
                w.corruptHeart = heart; w.corruptHasHeart = true;
                var prng = new System.Random(seed ^ 0x3C7A);
                // Starts at 1 so the start hall gets no packs.
                for (int hi = 1; hi < rooms.Count; hi++)
                {
                    CRoom h = rooms[hi];
                    // The hall's biome index is clamped into the list; with no biomes the zone
                    // falls back to Ruins.
                    Zone zn = w.corruptBiomes.Count > 0 ? w.corruptBiomes[Mathf.Clamp(h.bio, 0, w.corruptBiomes.Count - 1)] : Zone.Ruins;
                    // Wants 2 packs in the heart hall, 1 in side halls and 1 or 2 elsewhere; the
                    // 30-try cap can leave fewer.
                    int want = h.last ? 2 : h.side ? 1 : 1 + prng.Next(2);
                    for (int t = 0, got = 0; got < want && t < 30; t++)
                    {
                        Vector3 p = h.c + Dir(F(prng) * Mathf.PI * 2f) * (h.r * (0.25f + F(prng) * 0.4f));
                        int i = IdxAt(p);
                        // A spot must be floor, at least 5 steps from any wall or chasm, 14 m from
                        // earlier arenas and clear of keeps by 8 m.
                        if (i < 0 || kind[i] != 1 || fDist[i] < 5 || NearArena(p, 14f) || NearKeep(p, 8f)) continue;
                        p = CellW(p);
                        arenas.Add(p); w.corruptPacks.Add(w.NewCorruptPack(p, zn, prng, 0)); got++;
                    }
                    if (h.last && h.path.Count > 0)
                    {
                        // An extra pack, with last argument 2, goes 12 m from the heart toward the
                        // hall path's first point, the entry side, if that spot is floor.
                        Vector3 p = CellW(heart + Fl(h.path[0] - heart).normalized * 12f);
                        if (FloorAt(p)) { arenas.Add(p); w.corruptPacks.Add(w.NewCorruptPack(p, zn, prng, 2)); }
                    }
                }

                // ---- publica a grade para o mapa, o bioma e o chão ----
                var fl = new bool[CGrid * CGrid]; var bio = new byte[CGrid * CGrid];
                // Only floor cells are published; a floor cell without a region gets biome 0, and
                // biome ids are clamped into a byte.
                for (int i = 0; i < fl.Length; i++)
                {
                    if (kind[i] != 1) continue;
                    fl[i] = true;
                    int b = reg[i] >= 0 ? regs[reg[i]].bio : 0;
                    bio[i] = (byte)Mathf.Clamp(b, 0, 255);
                }
                // The owner receives the kind and mark arrays themselves, not copies.
                w.cFloor = fl; w.cBio = bio; w.cKind = kind; w.cMark = mark; w.cGround = null;

                // Needs the labels spread by Chamfer so each wall cell can take the colour and
                // material of its nearest floor region.
                BuildBase(lab);
            }

            // avanço 0..1 da corrupção ao longo da rota
            static float RouteK(int i, int nMain) => i / Mathf.Max(1f, nMain - 1f);
            /// <summary>
            /// Progress for a corridor endpoint: main halls use their route position, side halls
            /// their parent's plus 0.1.
            /// </summary>
            float RegK(int hi, List<int> parent, int nMain) => hi < nMain ? RouteK(hi, nMain) : RouteK(parent[hi - nMain], nMain) + 0.1f;

            // último ponto do corredor ainda dentro do salão, saindo do centro
            static Vector3 Rim(List<Vector3> pts, CRoom h, bool fromEnd)
            {
                // Starts at the centre, so if the first corridor point is already beyond 0.9 of
                // the radius, the centre is returned.
                Vector3 prev = h.c;
                for (int k = 0; k < pts.Count; k++)
                {
                    Vector3 p = pts[fromEnd ? pts.Count - 1 - k : k];
                    // Stops at the first point past 0.9 of the radius and returns the point before
                    // it, levelled to the hall's height.
                    if (Fl(p - h.c).magnitude > h.r * 0.9f) break;
                    prev = p;
                }
                return new Vector3(prev.x, h.c.y, prev.z);
            }

            // pontos a cada 1 m de a até b (sem repetir a junção)
            static void Seg(List<Vector3> to, Vector3 a, Vector3 b)
            {
                // At least one step: a 3.2 m gap gives n = 4, so the points fall 0.8 m apart.
                int n = Mathf.Max(1, Mathf.CeilToInt(Fl(b - a).magnitude));
                // When the list already has points, k = 0 is skipped, so chained segments do not
                // repeat their shared point.
                for (int k = to.Count == 0 ? 0 : 1; k <= n; k++) to.Add(Vector3.Lerp(a, b, k / (float)n));
            }

            // visita as células (dentro da margem) de um quadrado de raio r em volta de c
            void ForDisc(Vector3 c, float r, System.Action<int, int, Vector3> f)
            {
                Vector3 o = GridO;
                // Bounds are clamped to 4..CGrid-5, so the four-cell border is never carved and
                // stays solid rock.
                int x0 = Mathf.Max(4, Mathf.FloorToInt(c.x - o.x - r)), x1 = Mathf.Min(CGrid - 5, Mathf.CeilToInt(c.x - o.x + r));
                int z0 = Mathf.Max(4, Mathf.FloorToInt(c.z - o.z - r)), z1 = Mathf.Min(CGrid - 5, Mathf.CeilToInt(c.z - o.z + r));
                for (int z = z0; z <= z1; z++)
                    for (int x = x0; x <= x1; x++) f(x, z, W(x, z));
            }

            // distância em passos de 4 vizinhos até a fonte mais próxima (0 na fonte, teto 255);
            // lab, se dado, leva junto o rótulo da fonte
            static void Chamfer(byte[] d, System.Func<int, bool> src, int[] lab)
            {
                // Source cells start at 0 and all others at 255, which is also the cap for
                // unreachable cells.
                for (int i = 0; i < d.Length; i++) d[i] = (byte)(src(i) ? 0 : 255);
                for (int pass = 0; pass < 2; pass++)
                    for (int k = 0; k < d.Length; k++)
                    {
                        // Pass 0 walks forward and pulls from the left neighbour and the previous
                        // row; pass 1 walks backward and pulls from the right neighbour and the
                        // next row.
                        int i = pass == 0 ? k : d.Length - 1 - k, x = i % CGrid, s = pass == 0 ? -1 : 1;
                        if (d[i] == 0) continue;
                        int a = i + s, b = i + s * CGrid;
                        // The x test stops the side neighbour from wrapping onto the far end of
                        // the adjacent row.
                        bool aOk = x + s >= 0 && x + s < CGrid, bOk = b >= 0 && b < d.Length;
                        if (aOk && d[a] + 1 < d[i]) { d[i] = (byte)(d[a] + 1); if (lab != null) lab[i] = lab[a]; }
                        if (bOk && d[b] + 1 < d[i]) { d[i] = (byte)(d[b] + 1); if (lab != null) lab[i] = lab[b]; }
                    }
            }

            // ================================================================ chão, paredes e teto
            void BuildBase(int[] lab)
            {
                var w = owner;
                // Rock boxes are grouped by material key rather than by region, so every region of
                // the same theme shares one mesh.
                var geo = new Dictionary<int, List<WorldGen.Box>>();
                var hang = new Dictionary<int, List<WorldGen.Box>>();
                var sinks = new Dictionary<int, CaveKit.Sink>();
                CaveKit.Sink SinkOf(Reg g)
                {
                    int key = MatKey(g);
                    if (!sinks.TryGetValue(key, out var s))
                    {
                        geo[key] = new List<WorldGen.Box>(); hang[key] = new List<WorldGen.Box>();
                        sinks[key] = s = new CaveKit.Sink(geo[key], new List<WorldGen.Box>(), hang[key], cut);
                    }
                    return s;
                }
                Vector3 o = GridO;
                // Pass 0 lays floor slabs, pass 1 wall columns and pass 2 ceiling slabs. In each
                // row, a run of neighbouring cells with the same signature becomes a single box.
                for (int pass = 0; pass < 3; pass++)
                    for (int z = 0; z < CGrid; z++)
                        for (int x = 0; x < CGrid;)
                        {
                            long sg = Sig(pass, I(x, z), x, z, lab);
                            // A negative signature means this pass draws nothing for the cell.
                            if (sg < 0) { x++; continue; }
                            int e = x;
                            while (e + 1 < CGrid && Sig(pass, I(e + 1, z), e + 1, z, lab) == sg) e++;
                            int i = I(x, z);
                            // Walls take the region carried by lab from the nearest floor, while
                            // floors and ceilings use the cell's own region.
                            Reg g = regs[pass == 1 ? lab[i] : reg[i]];
                            var s = SinkOf(g);
                            Vector3 a = new Vector3(o.x + x, 0f, o.z + z), b = new Vector3(o.x + e + 1, 0f, o.z + z + 1);
                            if (pass == 0)
                            {
                                // Recovers the shade value packed into bits 12-13 of the
                                // signature.
                                int sh = (int)(sg >> 12 & 3);
                                // Floor cells next to a wall or chasm use the edge colour; the
                                // rest blend the two floor colours by shade.
                                Color c = fDist[i] <= 1 ? g.pal.floorEdge : Color.Lerp(g.pal.floor, g.pal.floor2, sh / 3f);
                                // Blends toward a fixed colour by 12% at progress 0, rising to 34%
                                // at progress 1.
                                c = Color.Lerp(c, CHex("2a1438"), 0.12f + 0.22f * g.k); c.a = 1f;
                                s.Col(s.geo, new Vector3(a.x, Y - 1f, a.z), new Vector3(b.x, Y, b.z), c, true, false);
                            }
                            else if (pass == 1)
                            {
                                // A ledge cell is drawn at its ledge height, e.g. level 4 gives 2
                                // m; other walls use their full top height.
                                float h = ledge[i] > 0 ? ledge[i] * 0.5f : wTop[i];
                                int tone = (int)(sg >> 12 & 3);
                                Color c = Color.Lerp(g.pal.wall, g.pal.wall2, tone / 3f);
                                if (ledge[i] > 0) c = Dk(c);
                                c.a = 1f;
                                s.Col(s.geo, new Vector3(a.x, Y - 1f, a.z), new Vector3(b.x, Y + h, b.z), c, true, false);
                            }
                            else
                            {
                                // Ceiling colour steps with its height: Repeat(ceil, 3) / 6 gives
                                // a blend between 0 and 0.5.
                                Color c = Color.Lerp(Color.Lerp(g.pal.wall2, Color.black, 0.35f), g.pal.wall, Mathf.Repeat(ceil[i], 3f) / 6f);
                                c.a = 1f;
                                // Ceiling slabs are 3 m thick above the ceiling height and go into
                                // the hang list, not the solid one.
                                s.Col(s.hang, new Vector3(a.x, Y + ceil[i], a.z), new Vector3(b.x, Y + ceil[i] + 3f, b.z), c, false, false);
                            }
                            // Jumps past the run just emitted.
                            x = e + 1;
                        }
                foreach (var kv in geo)
                {
                    Material m = RegMat(kv.Key);
                    WorldGen.BuildBoxMeshChunked(w.dungeonRoot, "CorrupcaoRocha" + kv.Key, kv.Value, m, w.gen.GlowMat, true, 32f, true);
                    // Ceiling meshes go under the upper root when there is one, otherwise under
                    // the dungeon root.
                    Transform up = w.dungeonUpper != null ? w.dungeonUpper.transform : w.dungeonRoot;
                    WorldGen.BuildBoxMeshChunked(up, "CorrupcaoAlto" + kv.Key, hang[kv.Key], m, w.gen.GlowMat, false, 32f, true);
                }
            }

            // assinatura da célula por passe (0 chão, 1 parede, 2 teto); células iguais lado a lado viram um só bloco
            long Sig(int pass, int i, int x, int z, int[] lab)
            {
                if (pass == 0 || pass == 2)
                {
                    // Floor and ceiling passes only consider floor cells that belong to a region.
                    if (kind[i] != 1 || reg[i] < 0) return -1;
                    // Ceilings merge only within one region at one rounded height.
                    if (pass == 2) return ((long)reg[i] << 24) | (long)(int)ceil[i];
                    int sh = Mathf.Clamp((int)(Mathf.PerlinNoise(x * 0.13f + ph, z * 0.13f) * 4f), 0, 3);
                    // Packs region into bits 24 and up, the edge flag into bit 16 and the shade
                    // into bits 12-13, so a run breaks at any change of these.
                    return ((long)reg[i] << 24) | ((long)(fDist[i] <= 1 ? 1 : 0) << 16) | ((long)sh << 12);
                }
                // Walls are built only for rock within 8 steps of floor that has a spread label;
                // deeper rock stays unbuilt.
                if (kind[i] != 0 || wDist[i] > 8 || lab[i] < 0) return -1;
                int tone = Mathf.Clamp((int)(Mathf.PerlinNoise(x * 0.15f - ph, z * 0.15f) * 4f), 0, 3);
                // Low bits hold the even wall height, bits 16-23 the ledge level and bits 12-13
                // the tone, so columns merge only when all of these match.
                return ((long)lab[i] << 24) | ((long)ledge[i] << 16) | ((long)tone << 12) | (long)(int)wTop[i];
            }

            // um material de rocha por tema (o vazio à parte)
            int MatKey(Reg g) => (int)g.th + (g.bio == CVoid ? 100 : 0);
            /// <summary>
            /// Void regions add 100 to their theme key; RegMat undoes this with key % 100 for the
            /// theme and key &gt;= 100 for the void flag.
            /// </summary>
            Material RegMat(int key) => CorruptRockMat((CaveKit.Theme)(key % 100), Y, owner.gen.LitMat, key >= 100);

            // ================================================================ decoração (aos poucos)
            public IEnumerator BuildRest()
            {
                var w = owner;
                Transform root = w.dungeonRoot;
                int last = -1;
                // Finds the hall flagged last; the heart is built first, from that hall's region.
                for (int hi = 0; hi < rooms.Count; hi++) if (rooms[hi].last) last = hi;
                if (last >= 0 && hasHeart) Heart(regs[last]);
                for (int hi = 0; hi < rooms.Count; hi++)
                {
                    CRoom h = rooms[hi]; Reg g = regs[hi];
                    // Each hall runs its decorators in this fixed order with its region's streams;
                    // reordering them changes what each draw places.
                    SetPieces(h, hi, g);
                    ThemeHall(h, hi, g);
                    Pillars(h, hi, g);
                    HallCracks(h, hi, g);
                    HallLights(h, hi, g);
                    HallAir(h, g);
                    FloorScatter(h, g);
                    // One hall per frame spreads the cost over frames.
                    yield return null;
                    // Stops if the dungeon root was destroyed or replaced while waiting, so a
                    // stale build never writes into a new cave.
                    if (root == null || w.dungeonRoot != root) yield break;
                }
                // All corridors and the wall faces are decorated in a single frame.
                for (int ci = 0; ci < cors.Count; ci++) DecorCorridor(ci);
                WallFaces();
                yield return null;
                if (root == null || w.dungeonRoot != root) yield break;

                Material crackMat = CorruptCrackMat(w.gen.GlowMat);
                // Each region's collected boxes, cracks, water and sprites become meshes, one
                // region per frame.
                foreach (Reg g in regs)
                {
                    Transform up = w.dungeonUpper != null ? w.dungeonUpper.transform : root;
                    Material m = RegMat(MatKey(g));
                    string nm = "Regiao" + g.id;
                    // Solid boxes, decoration and hanging pieces become separate meshes, and empty
                    // lists are skipped.
                    if (g.geo.Count > 0) WorldGen.BuildBoxMeshChunked(root, nm + "Solido", g.geo, m, w.gen.GlowMat, true, 32f, false);
                    if (g.deco.Count > 0) WorldGen.BuildBoxMeshChunked(root, nm + "Enfeite", g.deco, m, w.gen.GlowMat, false, 32f, false);
                    if (g.hang.Count > 0) WorldGen.BuildBoxMeshChunked(up, nm + "Alto", g.hang, m, w.gen.GlowMat, false, 32f, true);
                    g.crk.Build(root, nm + "Rachaduras", crackMat);
                    g.crkUp.Build(up, nm + "RachadurasAlto", crackMat);
                    g.s.water.Build(root, nm + "Agua", CaveKit.WaterMat(g.th));
                    g.s.sprLow.Build(root, nm + "Brilho");
                    g.s.sprHigh.Build(up, nm + "BrilhoAlto");
                    yield return null;
                    if (root == null || w.dungeonRoot != root) yield break;
                }
                // cerca invisível das jaulas: só colisão
                if (fence.Count > 0)
                {
                    // The fence boxes are built as a normal mesh and then their renderers are
                    // switched off, so they block movement without being drawn.
                    var fo = WorldGen.BuildBoxMeshChunked(root, "CorrupcaoCerca", fence, w.gen.LitMat, w.gen.GlowMat, true, 32f, false);
                    foreach (var mr in fo.GetComponentsInChildren<MeshRenderer>()) mr.enabled = false;
                }
                // Lights are built last, after every decorator has added its requests.
                BuildLights(root);
            }

            // pilares de sustentação do tema (as peças grandes que tocam o teto) e afloramentos
            void Pillars(CRoom h, int hi, Reg g)
            {
                // Draws from the region's own stream, so pillars never shift the layout or other
                // regions.
                System.Random rg = g.rg;
                // The start hall gets no pillars, side halls 1 and main halls 2 or 3; a failed
                // Spot drops that pillar, so fewer may appear.
                int n = h.start ? 0 : h.side ? 1 : 2 + rg.Next(2);
                for (int i = 0; i < n; i++)
                {
                    float pw = 1f + F(rg) * 0.6f;
                    if (!Spot(h, hi, rg, 0.45f, 0.85f, pw + 1.5f, out Vector3 p)) continue;
                    float top = CeilAt(p);
                    switch (g.th)
                    {
                        // The footprint is marked solid before the piece is built, slightly wider
                        // than the pillar.
                        case CaveKit.Theme.Crystal: MarkSolid(p, pw + 0.8f); CrystalSpire(g, p, pw, top); break;
                        case CaveKit.Theme.Ice: MarkSolid(p, pw + 0.8f); IcePillar(g, p, pw, top); break;
                        case CaveKit.Theme.Volcano: MarkSolid(p, pw + 0.8f); Basalt(g, p, pw, top, true); break;
                        case CaveKit.Theme.Ruins:
                        case CaveKit.Theme.Desert:
                        // Masonry is marked with a wider footprint, 1.4 times the pillar width
                        // plus 0.6.
                        case CaveKit.Theme.Jungle: MarkSolid(p, pw * 1.4f + 0.6f); Masonry(g, p, pw, top, F(rg) < 0.35f); break;
                        case CaveKit.Theme.Forest: break;   // as árvores gigantes já sustentam o salão
                        default: Outcrop(g, p, pw); break;
                    }
                }
                // Outcrops are separate from pillars: 1 in the start hall and 1 to 3 elsewhere.
                int oc = h.start ? 1 : 1 + rg.Next(3);
                for (int i = 0; i < oc; i++)
                    if (Spot(h, hi, rg, 0.6f, 0.95f, 2.6f, out Vector3 p)) Outcrop(g, p, 0.8f + F(rg) * 0.6f);
            }

            // luzes pedidas pela decoração → Light + CorruptCaveMood (como no mapa aberto)
            void BuildLights(Transform root)
            {
                // All lights hang under one child of the root, so they are removed together with
                // it.
                var lr = new GameObject("CorruptLights").transform; lr.SetParent(root, false);
                int n = lights.Count;
                var ls = new Light[n]; var lpos = new Vector3[n]; var baseI = new float[n];
                var range = new float[n]; var phase = new float[n]; var kd = new byte[n];
                for (int i = 0; i < n; i++)
                {
                    LSpec L = lights[i];
                    var go = new GameObject("Luz"); go.transform.SetParent(lr, false);
                    go.transform.position = L.p;
                    var lt = go.AddComponent<Light>();
                    // Lights start disabled at intensity 0; CorruptCaveMood receives them and
                    // their base values in parallel arrays indexed like lights.
                    lt.type = LightType.Point; lt.color = L.c; lt.range = L.range; lt.intensity = 0f;
                    lt.shadows = LightShadows.None; lt.enabled = false;
                    ls[i] = lt; lpos[i] = L.p; baseI[i] = L.inten * 2.5f; range[i] = L.range; kd[i] = L.kind;
                    // The phase is derived from position, so each light keeps the same offset
                    // across rebuilds, wrapped into 0..2π.
                    phase[i] = Mathf.Repeat(L.p.x * 0.37f + L.p.z * 0.11f, 6.2832f);
                }
                var mood = lr.gameObject.AddComponent<CorruptCaveMood>();
                mood.wm = owner; mood.lights = ls; mood.lpos = lpos; mood.baseI = baseI; mood.range = range; mood.phase = phase; mood.kind = kd;
                // open is set to false for this closed cave.
                mood.open = false;
            }
        }
    }
}
