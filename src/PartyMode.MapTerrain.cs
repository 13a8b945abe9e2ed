/*
 * Builds the party board's 3D map: it sets each board space's height, fills a 72×57 grid of 2-unit
 * terrain columns, then adds sea tiles, shore foam and stone path tiles. Every piece of geometry
 * goes through MapOBox or a direct Quad call into a mesh builder kept in mapMb for each 24×24
 * cell, and FlushMapMeshes turns each filled builder into an object under boardRoot. MapHeights
 * writes the spaces' y values and spBridge, and BuildMapTerrain and BuildMapPath both read them,
 * so heights have to be set before those builders run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Heights come in three stages. Spaces on solid ground are fixed first. Their heights then
        /// spread over the links to the other spaces. Finally, steep links are relaxed.
        /// </summary>
        private void MapHeights()
        {
            int n = spaces.Count;
            spBridge = new bool[n];
            var y = new float[n]; var fix = new bool[n];
            for (int i = 0; i < n; i++)
            {
                var p = spaces[i].pos;
                // A space counts as ground only if its centre and the four points 0.8 away along x
                // and z are all walkable. For example, a space at x=10 also tests x=10.8 and
                // x=9.2. Any space that fails is flagged as a bridge space and gets its height
                // from its neighbours.
                if (Walkable(p.x, p.z) && Walkable(p.x + 0.8f, p.z) && Walkable(p.x - 0.8f, p.z)
                    && Walkable(p.x, p.z + 0.8f) && Walkable(p.x, p.z - 0.8f))
                { var ly = LandH(p.x, p.z); if (WaterAt(p.x, p.z) == 1) ly = Mathf.Max(0f, ly); y[i] = Q(ly, 0.5f); fix[i] = true; }
                else spBridge[i] = true;
            }
            // rev lists the spaces that link into each space, so a height can spread backwards
            // along a link as well as forwards.
            var rev = new List<int>[n];
            for (int i = 0; i < n; i++) rev[i] = new List<int>(2);
            for (int i = 0; i < n; i++) { if (spaces[i].next0 >= 0) rev[spaces[i].next0].Add(i); if (spaces[i].next1 >= 0) rev[spaces[i].next1].Add(i); }
            var np = new bool[n];
            // Each pass sets every unfixed space with at least one fixed neighbour to the average
            // of those neighbours. A bridge space between fixed spaces at heights 1 and 2 gets
            // 1.5. The new spaces are only marked fixed after the pass, so each pass spreads one
            // link further. Spaces that no pass reaches keep height 0.
            for (int it = 0; it < 40; it++)
            {
                bool ch = false;
                for (int i = 0; i < n; i++)
                {
                    np[i] = false;
                    if (fix[i]) continue;
                    float s = 0f; int c = 0;
                    if (spaces[i].next0 >= 0 && fix[spaces[i].next0]) { s += y[spaces[i].next0]; c++; }
                    if (spaces[i].next1 >= 0 && fix[spaces[i].next1]) { s += y[spaces[i].next1]; c++; }
                    foreach (int j in rev[i]) if (fix[j]) { s += y[j]; c++; }
                    if (c > 0) { y[i] = s / c; np[i] = true; ch = true; }
                }
                for (int i = 0; i < n; i++) if (np[i]) fix[i] = true;
                if (!ch) break;
            }
            // On maps that are not sky maps, bridge spaces are lifted to at least 0.25.
            for (int i = 0; i < n; i++)
                if (spBridge[i] && !mapDef.sky) y[i] = Mathf.Max(y[i], 0.25f);
            // When a link's ends differ by more than 1.5, both ends move toward each other by half
            // the excess. For y[i]=0 and y[j]=4, d=4 and adjust=1.25, giving 1.25 and 2.75. One
            // fix can steepen another link, so passes repeat until nothing changes or 30 passes
            // have run.
            for (int it = 0; it < 30; it++)
            {
                bool ch = false;
                for (int i = 0; i < n; i++)
                    for (int k = 0; k < 2; k++)
                    {
                        int j = k == 0 ? spaces[i].next0 : spaces[i].next1;
                        if (j < 0) continue;
                        float d = y[j] - y[i];
                        if (Mathf.Abs(d) > 1.5f)
                        {
                            float adjust = (Mathf.Abs(d) - 1.5f) * 0.5f * Mathf.Sign(d);
                            y[i] += adjust;
                            y[j] -= adjust;
                            ch = true;
                        }
                    }
                if (!ch) break;
            }
            for (int i = 0; i < n; i++)
            {
                var p = spaces[i].pos;
                // Only y is replaced, snapped to 0.25 steps. x and z stay as they were.
                spaces[i].pos = new Vector3(p.x, Q(y[i], 0.25f), p.z);
            }
        }

        /// <summary>
        /// Returns the index of the space closest to 'at' on the x/z plane, comparing squared
        /// distances and reading at.y as z. Only spaces with no second exit, that are not a join of
        /// any mapBrs entry and are not taken are considered. Index 0 is never picked. The result
        /// is -1 when no space qualifies, and on a tie the lower index wins.
        /// </summary>
        private int NearestPlainSpace(Vector2 at, bool[] taken)
        {
            int best = -1; float bd = 1e9f;
            for (int i = 1; i < spaces.Count; i++)
            {
                var s = spaces[i];
                if (s.next1 >= 0 || IsJoin(i)) continue;
                if (taken != null && taken[i]) continue;
                float dx = s.pos.x - at.x, dz = s.pos.z - at.y;
                float d = dx * dx + dz * dz;
                if (d < bd) { bd = d; best = i; }
            }
            return best;
        }
        private bool IsJoin(int i) { for (int k = 0; k < mapBrs.Count; k++) if (mapBrs[k].join == i) return true; return false; }

        // ----- constructor de mapa (mallas por celda de 24×24) -----
        private WorldGen.MB MbAt(Vector3 c)
        {
            // floor(x/24) goes into the upper 32 bits and floor(z/24) into the lower 32 bits as
            // uint, so a negative z does not sign-extend over the x bits. For x=30 and z=-5 the
            // cell is (1,-1), and the key is (1<<32) ^ 0xFFFFFFFF.
            long key = ((long)Mathf.FloorToInt(c.x / 24f) << 32) ^ (uint)Mathf.FloorToInt(c.z / 24f);
            if (!mapMb.TryGetValue(key, out var m)) mapMb[key] = m = new WorldGen.MB();
            return m;
        }
        /// <summary>
        /// Writes an oriented box as five quads: the top and the four sides, with no bottom face.
        /// Each side is darkened by its own fixed factor to suggest lighting. The whole box goes
        /// into the cell that holds its centre, even if it reaches into the next cell.
        /// </summary>
        private void MapOBox(Vector3 c, Vector3 size, Quaternion rot, Color col, bool glow = false, float sway = 1f)
        {
            var mb = MbAt(c); var h = size * 0.5f;
            var rx = rot * new Vector3(h.x, 0, 0); var ry = rot * new Vector3(0, h.y, 0); var rz = rot * new Vector3(0, 0, h.z);
            var v0 = c - rx - ry - rz; var v1 = c + rx - ry - rz; var v2 = c - rx + ry - rz; var v3 = c + rx + ry - rz;
            var v4 = c - rx - ry + rz; var v5 = c + rx - ry + rz; var v6 = c - rx + ry + rz; var v7 = c + rx + ry + rz;
            // Alpha carries the sway value capped at 1. MapLeaf passes 0.3, and plain boxes keep
            // 1.
            col.a = sway < 1f ? sway : 1f;
            var nx = rot * Vector3.right; var ny = rot * Vector3.up; var nz = rot * Vector3.forward;
            mb.Quad(v2, v6, v7, v3, ny, col, glow);
            mb.Quad(v1, v3, v7, v5, nx, Shade(col, 0.9f), glow);
            mb.Quad(v4, v6, v2, v0, -nx, Shade(col, 0.86f), glow);
            mb.Quad(v5, v7, v6, v4, nz, Shade(col, 0.82f), glow);
            mb.Quad(v0, v2, v3, v1, -nz, Shade(col, 0.94f), glow);
        }
        private static Color Shade(Color c, float k)
        {
            return new Color(c.r * k, c.g * k, c.b * k, c.a);
        }
        private void MapBox(Vector3 c, Vector3 size, Color col, bool glow = false) => MapOBox(c, size, Quaternion.identity, col, glow);
        private void MapLeaf(Vector3 c, Vector3 size, Color col, float sway = 0.3f) => MapOBox(c, size, Quaternion.identity, col, sway: sway);

        /// <summary>
        /// Makes one object for each cell builder that has vertices, named with a running counter
        /// and given an empty second builder. Light and reflection probes are turned off on each
        /// object. Clearing mapMb afterwards means the next build starts with fresh cells.
        /// </summary>
        private void FlushMapMeshes()
        {
            int n = 0;
            foreach (var kv in mapMb)
                if (kv.Value.v.Count > 0)
                {
                    var m = WorldGen.MakeObject(boardRoot, "Mapa_" + (n++), kv.Value, new WorldGen.MB(), pLit, pGlow, false).GetComponent<MeshRenderer>();
                    if (m != null) { m.lightProbeUsage = LightProbeUsage.Off; m.reflectionProbeUsage = ReflectionProbeUsage.Off; }
                }
            mapMb.Clear();
        }

        /// <summary>
        /// Grid cell (cx,cz) covers world x from (cx+GX0)*2 to +2, with its centre at +1, and the
        /// same for z with GZ0. The passes run in order: distance to the path, column tops,
        /// lowering for obstacle branches, then the top and wall geometry.
        /// </summary>
        private void BuildMapTerrain(System.Random r)
        {
            int CW = 72, CH = 57;
            var colt = new float[CW, CH]; var kind = new sbyte[CW, CH];
            var dmin = new float[CW, CH]; var dyatt = new float[CW, CH];
            float seed0 = (float)(r.NextDouble() * 100);
            // A distance of 99 means the cell is far from every path link.
            for (int x = 0; x < CW; x++) for (int z = 0; z < CH; z++) { dmin[x, z] = 99f; dyatt[x, z] = 0f; }
            for (int i = 0; i < spaces.Count; i++)
                for (int k = 0; k < 2; k++)
                {
                    int j = k == 0 ? spaces[i].next0 : spaces[i].next1;
                    if (j < 0) continue;
                    var A = spaces[i].pos; var B = spaces[j].pos;
                    // Only cells inside each link's bounding box padded by 3 units are tested.
                    // Each cell keeps its distance to the nearest link and the path height at the
                    // closest point, interpolated by u.
                    int cxa = Mathf.FloorToInt((Mathf.Min(A.x, B.x) - 3f) / 2f) - GX0, cxb = Mathf.CeilToInt((Mathf.Max(A.x, B.x) + 3f) / 2f) - GX0;
                    int cza = Mathf.FloorToInt((Mathf.Min(A.z, B.z) - 3f) / 2f) - GZ0, czb = Mathf.CeilToInt((Mathf.Max(A.z, B.z) + 3f) / 2f) - GZ0;
                    for (int cx = Mathf.Max(0, cxa); cx <= Mathf.Min(CW - 1, cxb); cx++)
                        for (int cz = Mathf.Max(0, cza); cz <= Mathf.Min(CH - 1, czb); cz++)
                        {
                            float lx = (cx + GX0) * 2f + 1f, lz = (cz + GZ0) * 2f + 1f;
                            float d = SegDist(lx, lz, new Vector2(A.x, A.z), new Vector2(B.x, B.z), out float u);
                            if (d < dmin[cx, cz]) { dmin[cx, cz] = d; dyatt[cx, cz] = Mathf.Lerp(A.y, B.y, u); }
                        }
                }
            for (int cx = 0; cx < CW; cx++)
                for (int cz = 0; cz < CH; cz++)
                {
                    float lx = (cx + GX0) * 2f + 1f, lz = (cz + GZ0) * 2f + 1f;
                    float yh = LandH(lx, lz);
                    // A LandH value below -500 marks void. Kind -2 gets no geometry and is treated
                    // as missing by its neighbours.
                    if (yh < -500f) { kind[cx, cz] = -2; colt[cx, cz] = -99f; continue; }
                    int wk = WaterAt(lx, lz); kind[cx, cz] = (sbyte)wk;
                    float top;
                    // Water kinds other than 1 are sunk below the snapped land height, by 0.7 for
                    // kind 3 and by 0.55 for the others.
                    if (wk >= 0 && wk != 1) top = Q(yh, 0.5f) - (wk == 3 ? 0.7f : 0.55f);
                    else
                    {
                        float nz = Mathf.PerlinNoise(lx * 0.07f + seed0, lz * 0.07f + seed0 * 0.5f);
                        // prox grows from 0 at distance 3.5 to 1 at distance 8.5, so noise hills
                        // appear only away from the path.
                        float prox = Mathf.Clamp01((dmin[cx, cz] - 3.5f) / 5f);
                        top = Q(yh, 0.5f) + Q(Mathf.Max(0, nz - 0.45f) * 2.2f * prox, 0.25f);
                        // The order matters because later lines override earlier ones. Kind 1 sits
                        // just below max(0, land). Cells within 2.2 of a link take the path
                        // height. Goal-reserved cells and the fixed rectangle with |x|<7 and
                        // 14<z<22 end up at 0.
                        if (wk == 1) top = Mathf.Max(0, Q(yh, 0.5f)) - 0.1f;
                        if (dmin[cx, cz] < 2.2f) top = Q(dyatt[cx, cz], 0.25f);
                        if (GoalReserved(lx, lz, 0) || (Mathf.Abs(lx) < 7f && lz > 14f && lz < 22f)) top = 0f;
                    }
                    colt[cx, cz] = top;
                }
            // For obstacle branches with obst 2, cells within 2.6 of the middle half of the
            // fork-to-first segment (u between 0.24 and 0.76) drop to 3 below the lower end. Dry
            // cells there become kind 9 so they take the theme colour.
            for (int bi = 0; bi < mapBrs.Count; bi++)
            {
                if (mapBrs[bi].obst != 2) continue;
                var fp = spaces[mapBrs[bi].fork].pos; var fc = spaces[mapBrs[bi].first].pos;
                float brt = Q(Mathf.Min(fp.y, fc.y) - 3f, 0.5f);
                for (int cx = 0; cx < CW; cx++)
                    for (int cz = 0; cz < CH; cz++)
                    {
                        if (kind[cx, cz] == -2) continue;
                        float lx = (cx + GX0) * 2f + 1f, lz = (cz + GZ0) * 2f + 1f;
                        float d = SegDist(lx, lz, new Vector2(fp.x, fp.z), new Vector2(fc.x, fc.z), out float u);
                        if (d < 2.6f && u > 0.24f && u < 0.76f)
                        {
                            colt[cx, cz] = Mathf.Min(colt[cx, cz], brt);
                            if (kind[cx, cz] == -1) kind[cx, cz] = 9;
                        }
                    }
            }
            var g0 = TGrass(0); var g1 = TGrass(1); var g2 = TGrass(2);
            for (int cx = 0; cx < CW; cx++)
                for (int cz = 0; cz < CH; cz++)
                {
                    int k = kind[cx, cz];
                    if (k == -2) continue;
                    float x0 = (cx + GX0) * 2f, z0 = (cz + GZ0) * 2f, x1 = x0 + 2f, z1 = z0 + 2f;
                    float cxc = x0 + 1f, czc = z0 + 1f;
                    float top = colt[cx, cz]; var mb = MbAt(new Vector3(cxc, 0f, czc));
                    Color tc; bool glow = false;
                    if (k == 0) tc = Jit(r, TWater(((cx + cz) & 1) == 0), 0.03f);
                    else if (k == 3) { float lav = Mathf.PerlinNoise(cxc * 0.13f + 7f, czc * 0.13f), lav2 = Mathf.PerlinNoise(cxc * 0.5f, czc * 0.5f + 3f); float lv = Mathf.Clamp01(lav * 0.7f + lav2 * 0.5f - 0.1f); tc = lv < 0.5f ? Color.Lerp(Hex("c8280c"), Hex("ff6a14"), lv * 2f) : Color.Lerp(Hex("ff6a14"), Hex("ffd04a"), (lv - 0.5f) * 2f); tc = Jit(r, tc, 0.04f); glow = true; if (r.NextDouble() < 0.42 && lv < 0.62f) MapLavaCrust(new Vector3(cxc, top, czc), r); }
                    else if (k == 2) { tc = Jit(r, Hex("8a3ad8"), 0.08f); glow = true; top = -16f; }
                    else if (k == 1) tc = Jit(r, ((cx * 7 + cz * 3) % 5 == 0) ? Hex("e8f6ff") : Hex("bfe4f8"), 0.03f);
                    else if (k == 9) { tc = boardTheme == 5 ? Hex("ff7a1a") : boardTheme == 3 ? Hex("8a3ad8") : boardTheme == 1 ? Hex("dff2ff") : Jit(r, TWater(false), 0.04f); glow = (boardTheme == 5 || boardTheme == 3); }
                    else
                    {
                        float nz = Mathf.PerlinNoise(cxc * 0.11f + seed0, czc * 0.11f);
                        // The grass shade comes from noise bands. Cells within 2.6 of the path are
                        // tinted slightly toward stone.
                        tc = nz < TileTop ? g0 : (nz < 0.6f ? g1 : g2);
                        if (dmin[cx, cz] < 2.6f) tc = Color.Lerp(tc, TStone, 0.18f);
                        tc = Jit(r, tc, 0.035f);
                    }
                    mb.Quad(new Vector3(x0, top, z0), new Vector3(x0, top, z1), new Vector3(x1, top, z1), new Vector3(x1, top, z0), Vector3.up, tc, glow);
                    // Each wall faces one neighbour and runs from the higher of this column's
                    // bottom and the neighbour's top up to this top. Void or off-grid neighbours
                    // leave the wall running down to the bottom.
                    float bot = MapColumnBottom(cxc, czc, top);
                    for (int sdd = 0; sdd < 4; sdd++)
                    {
                        int nx = cx + (sdd == 0 ? 1 : (sdd == 1 ? -1 : 0));
                        int nz = cz + (sdd == 2 ? 1 : (sdd == 3 ? -1 : 0));
                        float nb = bot;
                        if (nx >= 0 && nz >= 0 && nx < CW && nz < CH && kind[nx, nz] != -2)
                        {
                            nb = Mathf.Max(bot, kind[nx, nz] == 2 ? -16f : colt[nx, nz]);
                            // On sky maps, an extra underside wall covers the drop when the
                            // neighbour's bottom is higher than this one.
                            if (mapDef.sky)
                            {
                                float nrb = MapColumnBottom((nx + GX0) * 2f + 1f, (nz + GZ0) * 2f + 1f, colt[nx, nz]);
                                if (nrb > bot + 0.01f) MapSide(mb, sdd, x0, z0, x1, z1, bot, Mathf.Min(nrb, nb), k, r, true);
                            }
                        }
                        // No wall is drawn where the neighbour is level with or above this top,
                        // because that face would be hidden.
                        if (nb >= top - 0.01f) continue;
                        MapSide(mb, sdd, x0, z0, x1, z1, nb, top, k, r);
                    }
                }
        }
        /// <summary>
        /// Stacks rotated slabs at a random spot near 'at': a glowing rim, a dark crust, a glowing
        /// crack turned a little further, and a 40% chance of a lump.
        /// </summary>
        private void MapLavaCrust(Vector3 at, System.Random r)
        {
            var rot = Quaternion.Euler(0f, Rf(r, 0f, 90f), 0f); float sx = Rf(r, 0.8f, 1.5f), sz = Rf(r, 0.7f, 1.3f);
            var c = at + new Vector3(Rf(r, -0.4f, 0.4f), 0.05f, Rf(r, -0.4f, 0.4f));
            MapOBox(c + Vector3.up * 0.02f, new Vector3(sx + 0.16f, 0.06f, sz + 0.16f), rot, Hex("ffb030"), true);
            MapOBox(c + Vector3.up * 0.07f, new Vector3(sx, 0.1f, sz), rot, Jit(r, r.NextDouble() < 0.5 ? Hex("4a3430") : Hex("5a4038"), 0.06f), false, 1f);
            MapOBox(c + Vector3.up * 0.125f, new Vector3(sx * 0.8f, 0.02f, 0.07f), rot * Quaternion.Euler(0f, Rf(r, -30f, 30f), 0f), Hex("ff8a2a"), true, 1f);
            if (r.NextDouble() < 0.4) MapOBox(c + Vector3.up * 0.16f + rot * new Vector3(sx * 0.2f, 0f, 0f), new Vector3(sx * 0.35f, 0.08f, sz * 0.4f), rot, Hex("6a4c40"), false, 1f);
        }
        private float MapColumnBottom(float x, float z, float t)
        {
            // Maps that are not sky maps use a fixed floor. On sky maps, EllD below 1 means inside
            // an isle, and the depth grows toward its centre. With cav=1 and noise 0.5, the bottom
            // is t-(2.2+14+1.5)=t-17.7.
            if (!mapDef.sky) return -2.4f;
            float cav = 0f;
            for (int i = 0; i < mapDef.isles.Length; i++)
            {
                float d = EllD(mapDef.isles[i], x, z);
                if (d < 1f) cav = Mathf.Max(cav, 1f - d);
            }
            float nz = Mathf.PerlinNoise(x * 0.23f, z * 0.23f);
            return t - (2.2f + Mathf.Pow(cav, 0.7f) * 14f + nz * 3f);
        }
        /// <summary>
        /// Draws one column face as horizontal bands from y1 down to y0. The first band is 0.35
        /// tall, the rest are 0.5, and the last is clipped to y0. For y1=0 and y0=-1 the bands are
        /// 0 to -0.35, -0.35 to -0.85 and -0.85 to -1.
        /// </summary>
        private void MapSide(WorldGen.MB mb, int sd, float x0, float z0, float x1, float z1, float y0, float y1, int k, System.Random r, bool under = false)
        {
            var nrm = sd == 0 ? Vector3.right : (sd == 1 ? Vector3.left : (sd == 2 ? Vector3.forward : Vector3.back));
            var rock = TRock(0); var rock2 = TRock(1); float y = y1;
            for (int guard = 0; y > y0 + 0.001f; guard++)
            {
                float y2 = Mathf.Max(y0, y - (guard == 0 ? 0.35f : 0.5f));
                // The first band is a trim coloured by kind unless this is an underside wall.
                // Lower bands alternate between two rocks by half-unit height.
                var tone = (guard == 0 && !under) ? (k == -1 ? Shade(TGrass(1), 0.82f) : (k == 1 ? Hex("dff2ff") : TRock(1))) : (((int)(y2 * 2)) & 1) == 0 ? rock : rock2;
                if (k == 3 && guard == 0) tone = Hex("ff7a1a"); else if (k == 3 && guard == 1) tone = Hex("5a3a30");
                if (mapDef.sky && y < y1 - 3f) tone = Color.Lerp(tone, Hex("6a6070"), 0.35f);
                tone = Jit(r, tone, 0.03f);
                bool emi = k == 3 && guard == 0;
                // The purple tint deepens from y=-9 down to y=-15 and is emissive below -12.
                if (k == 2 || (mapDef.riverKind == 2 && y2 < -9f)) { tone = Color.Lerp(tone, Hex("6a2ab0"), Mathf.Clamp01((-y2 - 9f) / 6f)); emi = y2 < -12f; }
                switch (sd)
                {
                    case 0: // +X
                        mb.Quad(new Vector3(x1, y2, z0), new Vector3(x1, y, z0), new Vector3(x1, y, z1), new Vector3(x1, y2, z1), nrm, tone, emi);
                        break;
                    case 1: // -X
                        mb.Quad(new Vector3(x0, y2, z1), new Vector3(x0, y, z1), new Vector3(x0, y, z0), new Vector3(x0, y2, z0), nrm, tone, emi);
                        break;
                    case 2: // +Z
                        mb.Quad(new Vector3(x1, y2, z1), new Vector3(x1, y, z1), new Vector3(x0, y, z1), new Vector3(x0, y2, z1), nrm, tone, emi);
                        break;
                    default: // -Z
                        mb.Quad(new Vector3(x0, y2, z0), new Vector3(x0, y, z0), new Vector3(x1, y, z0), new Vector3(x1, y2, z0), nrm, tone, emi);
                        break;
                }
                // The guard stops the loop after 61 bands.
                y = y2; if (guard >= 60) break;
            }
        }
        /// <summary>
        /// Sky maps get no sea. Each 12-unit tile is drawn as water if its centre or any corner is
        /// not land, with colours in a checker pattern.
        /// </summary>
        private void BuildMapSea(System.Random r)
        {
            if (mapDef.sky) return;
            var water = TWater(false); var water2 = TWater(true);
            for (float x = -156f; x < 156f; x += 12f)
                for (float z = -150f; z < 100f; z += 12f)
                {
                    float cx = x + 6, cz = z + 6;
                    if (!IsLand(cx, cz) || !IsLand(x, z) || !IsLand(x + 12, z + 12) || !IsLand(x + 12, z) || !IsLand(x, z + 12))
                        MapBox(new Vector3(cx, -1.25f, cz), new Vector3(12f, 1.1f, 12f), Jit(r, (((int)(x / 12) + (int)(z / 12)) % 2 == 0 ? water : water2), 0.02f));
                }
            var foam = mapDef.riverKind == 3 ? Hex("ffb070") : Hex("f4fbff");
            // Foam strips sit on land cells beside non-land cells, only in rows with z below 19.
            // Each strip is placed 0.62 of the step toward the water and lies along that edge.
            for (int x = GX0; x < GX1; x++)
                for (int z = GZ0; z < 19; z++)
                {
                    float lx = x * 2f + 1f, lz = z * 2f + 1f;
                    if (!IsLand(lx, lz)) continue;
                    for (int dir = 0; dir < 4; dir++)
                    {
                        float ox = dir == 0 ? 2f : (dir == 1 ? -2f : 0f), oz = dir == 2 ? 2f : (dir == 3 ? -2f : 0f);
                        if (IsLand(lx + ox, lz + oz)) continue;
                        var hm = new Vector3(lx + ox * 0.62f, -0.66f, lz + oz * 0.62f);
                        var sz2 = ox != 0 ? new Vector3(0.5f, 0.06f, Rf(r, 1.4f, 2.1f)) : new Vector3(Rf(r, 1.4f, 2.1f), 0.06f, 0.5f);
                        MapBox(hm, sz2, foam, mapDef.riverKind == 3);
                    }
                }
        }
        /// <summary>
        /// Each link is tiled between margins at both ends: 1.8 for type-0 spaces and BlockFall for
        /// the others. Obstacle bridge segments are skipped. If any sample every 0.5 units along
        /// the link is not walkable, a bridge span is built instead.
        /// </summary>
        private void BuildMapPath(System.Random r)
        {
            var stone = TStone;
            for (int i = 0; i < spaces.Count; i++)
            {
                var a = spaces[i];
                for (int k = 0; k < 2; k++)
                {
                    int j = k == 0 ? a.next0 : a.next1;
                    if (j < 0) continue;
                    var b = spaces[j];
                    var d = b.pos - a.pos; d.y = 0; float l = d.magnitude; if (l < 0.01f) continue;
                    var dir = d / l; var rgt = new Vector3(dir.z, 0, -dir.x);
                    var fwd = dir; var rot = Quaternion.LookRotation(fwd, Vector3.up);
                    var f0 = a.type == 0 ? 1.8f : BlockFall;
                    var f1 = l - (b.type == 0 ? 1.8f : BlockFall);
                    if (IsObBridgeSeg(i, j)) continue;
                    bool gap = false;
                    for (float u = f0; u <= f1; u += 0.5f)
                    {
                        var cp = a.pos + dir * u; if (!Walkable(cp.x, cp.z)) { gap = true; break; }
                    }
                    if (gap) { MapBridgeSpan(a.pos, b.pos, f0, f1, dir, rgt, rot, r); continue; }
                    for (float u = f0; u <= f1; u += 0.55f)
                    {
                        // Tiles every 0.55 units with small random offsets. Their height is
                        // interpolated between the two spaces so the path follows slopes.
                        float t = u / l;
                        var p = a.pos + dir * u + new Vector3(Rf(r, -0.06f, 0.06f), 0, Rf(r, -0.06f, 0.06f));
                        p.y = Mathf.Lerp(a.pos.y, b.pos.y, t);
                        float big = Rf(r, 0.3f, TileTop);
                        MapOBox(p + new Vector3(0, 0.05f, 0), new Vector3(big, 0.1f, big), Quaternion.Euler(0, Rf(r, -20f, 20f), 0), Jit(r, stone, 0.05f));
                    }
                }
                // Spaces flagged as bridges by MapHeights get a deck underneath.
                if (spBridge != null && i < spBridge.Length && spBridge[i])
                    MapDeckUnderSpace(a, r);
            }
        }
    }
}
