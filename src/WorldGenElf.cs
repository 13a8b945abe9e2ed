/*
 * Builds an elven landscape out of coloured boxes: trees, a scattered forest, vines on gorge lips,
 * houses, towers, pavilions, lanterns and plazas, each placed with calls to Cube. These methods
 * draw no random numbers themselves; every variation comes from an integer hash that is passed in
 * or computed with ElfH. ElfForest scans a jittered grid and drops candidates over water, on
 * slopes or on reserved ground, then picks a tree or shrub by a hash roll within its height band.
 * Builders reserve ground with ElfKeepRect, which ElfForest and ElfHouseAt check through ElfKept,
 * and trees register their radius with ElfTreeAdd. The shared cubeBottoms flag is set around roof
 * and floor plates and then put back.
 */
using UnityEngine;

namespace SelvaNex
{
public partial class WorldGen
{
        /// <summary>
        /// Cherry tree of scale s whose look varies with v: a trunk, three arching branches ending
        /// in blossom tufts, a two-layer crown, hanging lights and five fallen petals, plus a
        /// reserved square and a registered radius.
        /// </summary>
        void ElfCherry(float x, float g, float z, float s, int v)
        {
            Color trunk = C(TC.Trunk);
            float h = 3.2f * s;
            Cube(x, g, z, 0.7f * s, h, 0.7f * s, trunk, col: true);
            // arching branches with pink blossom tufts at their tips
            float rot = v * 1.3f;
            for (int i = 0; i < 3; i++)
            {
                float a = rot + i * 2.1f, cs = Mathf.Cos(a), sn = Mathf.Sin(a);
                // Each branch has two trunk-coloured segments, 0.8s and then 1.6s out from the
                // trunk and rising. The tuft at 2.2s then caps the outer end.
                Cube(x + cs * 0.8f * s, g + h - 0.3f, z + sn * 0.8f * s, 0.45f * s, 1.4f * s, 0.45f * s, trunk);
                Cube(x + cs * 1.6f * s, g + h + 0.9f * s, z + sn * 1.6f * s, 0.4f * s, 1.0f * s, 0.4f * s, trunk);
                Cube(x + cs * 2.2f * s, g + h + 1.6f * s, z + sn * 2.2f * s, 3.4f * s, 1.6f * s, 3.4f * s,
                    Sw(ECherry[(v + i) % ECherry.Length], 0.4f));
            }
            Cube(x, g + h + 2.2f * s, z, 4.4f * s, 1.8f * s, 4.4f * s, Sw(ECherry[(v + 3) % ECherry.Length], 0.35f));
            Cube(x, g + h + 3.8f * s, z, 2.6f * s, 1.2f * s, 2.6f * s, Sw(ECherry[(v + 1) % ECherry.Length], 0.4f));
            ElfHangLights(x, g + h + 1.6f * s, z, 2.6f * s, 3, v * 13 + 7);
            // Petals spiral outward at 1.7-radian steps with radius (1.5 + 0.6p)s. That runs from
            // 1.5s for the first petal to 3.9s for the fifth, inside the ±3s reserve only for the
            // nearer ones. They are thin tiles at ground level.
            for (int p = 0; p < 5; p++)
                Cube(x + Mathf.Cos(rot + p * 1.7f) * (1.5f + p * 0.6f) * s, g + 0.02f,
                    z + Mathf.Sin(rot + p * 1.7f) * (1.5f + p * 0.6f) * s, 0.5f, 0.05f, 0.5f,
                    Sw(ECherry[p % ECherry.Length], 0.05f));
            // Reserves a 6s-by-6s square around the trunk. Later candidates in ElfForest and
            // ElfHouseAt test it with ElfKept.
            ElfKeepRect(x - 3f * s, z - 3f * s, x + 3f * s, z + 3f * s);
            ElfTreeAdd(x, g, z, ElfCherryR(s));
        }

        /// <summary>
        /// Pine: a trunk, six needle layers that narrow as they rise, and a tip. Every height is a
        /// fraction of th.
        /// </summary>
        void ElfPine(float x, float g, float z, float s)
        {
            // For s = 1, th = 12. The trunk is then 6 tall, the layers begin at 2.64 and rise 1.56
            // each, and each layer is 1.92 thick, so neighbouring layers overlap.
            float th = 9f * s + 3f;
            Cube(x, g, z, 0.7f * s, th * 0.5f, 0.7f * s, C(TC.Trunk), col: true);
            int layers = 6;
            for (int i = 0; i < layers; i++)
            {
                float f = i / (float)layers;
                // Layer width falls linearly from 5.2s at i = 0 to about 1.7s at i = 5, since f
                // only reaches 5/6.
                float rad = (5.2f - 4.2f * f) * s;
                // Layers alternate between the two needle colours. The second argument to Sw grows
                // from 0.15 to about 0.32 toward the top.
                Cube(x, g + th * 0.22f + i * th * 0.13f, z, rad, th * 0.16f, rad, Sw(i % 2 == 0 ? C(TC.PineNeedle) : C(TC.PineNeedle2), 0.15f + f * 0.2f));
            }
            // The tip base is th × (0.22 + 6 × 0.13) = th × 1.0, so it starts exactly at g + th.
            Cube(x, g + th * 0.22f + layers * th * 0.13f, z, 0.6f * s, 1.2f * s, 0.6f * s, Sw(C(TC.PineNeedle), 0.4f));
            ElfTreeAdd(x, g, z, ElfPineR(s));
        }

        /// <summary>
        /// Scatters vegetation over an 11-unit grid spanning x −570..470 and z −470..470. Each cell
        /// gets one hashed candidate, and after the water, slope, reservation and free-space tests
        /// it may produce nothing.
        /// </summary>
        void ElfForest()
        {
            for (float fz = -470f; fz <= 470f; fz += 11f)
                for (float fx = -570f; fx <= 470f; fx += 11f)
                {
                    // h drives everything below: the jitter, the type roll, the scale and the
                    // look. Different bit ranges are read through shifts, so these choices vary
                    // separately.
                    int h = ElfH(fx * 5 + 3, fz * 9 + 1, 71);
                    // For non-negative h the jitter is −4..+4 on each axis. The candidate then
                    // passes through ElfP, and every later test and placement uses w, not x and z.
                    float x = fx + h % 9 - 4f, z = fz + (h >> 4) % 9 - 4f;
                    Vector2 w = ElfP(x, z);
                    if (ElfKept(w.x, w.y)) continue;
                    float g = Ground(w.x, w.y);
                    if (g < 1.8f) continue;                       // over water
                    // roll is 0..99 for non-negative h. Each band below takes a slice of it, and
                    // any roll left over places nothing.
                    int roll = (h >> 9) % 100;
                    // free-space test: actual radius (clamped, for the fatter magic fruits) plus ground roughness
                    bool Room(float rad)
                    {
                        return ElfTreeFree(w.x, g, w.y, rad) && ElfSolidFree(w.x, w.y, Mathf.Max(1.5f, rad * 0.9f));
                    }
                    bool Shrub()
                    {
                        return ElfSolidFree(w.x, w.y, 1.2f);
                    }
                    // Samples the ground 3 units away in the four axis directions. A rise or fall
                    // of 1.2 or more in any of them rejects the spot as too steep.
                    if (Mathf.Abs(Ground(w.x + 3, w.y) - g) >= 1.2f || Mathf.Abs(Ground(w.x, w.y + 3) - g) >= 1.2f
                        || Mathf.Abs(Ground(w.x - 3, w.y) - g) >= 1.2f || Mathf.Abs(Ground(w.x, w.y - 3) - g) >= 1.2f) continue;
                    // Tree scale ts is 0.85, 0.95 … up to 1.35 in steps of 0.1.
                    float ts = 0.85f + ((h >> 16) % 6) * 0.1f;
                    // Within 1.5 of either plateau height. The shares are 24% cherry, then 12/8/8%
                    // gold trees (autumn, default, larger green), 8% pine, 7% magic, 13% bush and
                    // 10% wildflowers. The last 10% stays empty.
                    if (Mathf.Abs(g - ElfTop) < 1.5f || Mathf.Abs(g - ElfHigh) < 1.5f)
                    {   // on-plateau trees
                        if (roll < 24) { if (Room(ElfCherryR(ts))) ElfCherry(w.x, g, w.y, ts, h); }
                        else if (roll < 36) { if (Room(ElfGoldR(ts))) ElfGoldTree(w.x, g, w.y, ts, h, EAutumn); }
                        else if (roll < 44) { if (Room(ElfGoldR(ts))) ElfGoldTree(w.x, g, w.y, ts, h, null); }
                        else if (roll < 52) { if (Room(ElfGoldR(ts * 1.1f))) ElfGoldTree(w.x, g, w.y, ts * 1.1f, h, EGreenLeaf); }
                        else if (roll < 60)
                        {
                            if (Room(ElfPineR(ts))) ElfPine(w.x, g, w.y, ts);
                        }
                        else if (roll < 67)
                        {
                            // Magic tree scale is 1.3 to 2.3 in 0.25 steps. Its cap argument, ((h
                            // >> 13) & 255) / 256, lies in [0, 1).
                            float s = 1.3f + ((h >> 20) % 5) * 0.25f;
                            if (Room(ElfMagicR(s))) ElfMagicTree(w.x, g, w.y, s, ForestCap(((h >> 13) & 255) / 256f), h);
                        }
                        else if (roll < 80) { if (Shrub()) ElfBush(w.x, g, w.y, 0.8f + ((h >> 20) % 4) * 0.2f, h); }
                        else if (roll < 90)
                        {
                            // Six flower cubes scattered within ±2 of the spot, cycling through
                            // three colours. No Room, Shrub or reservation check guards them.
                            for (int f = 0; f < 6; f++) // wildflowers
                                Cube(w.x + ((h >> f) % 5) - 2, g, w.y + ((h >> (f + 3)) % 5) - 2, 0.45f, 0.5f, 0.45f,
                                    Sw(f % 3 == 0 ? C(TC.Yellow) : f % 3 == 1 ? C(TC.Magenta) : C(TC.DandUp), 0.3f));
                        }
                    }
                    else if (g < 40f)
                    {   // forest floor
                        // Below 40 and off the plateaus: 45% pine at 1.1×, 15% green and 10%
                        // autumn gold trees, 20% bush, 10% nothing.
                        if (roll < 45) { if (Room(ElfPineR(ts * 1.1f))) ElfPine(w.x, g, w.y, ts * 1.1f); }
                        else if (roll < 60) { if (Room(ElfGoldR(ts))) ElfGoldTree(w.x, g, w.y, ts, h, EGreenLeaf); }
                        else if (roll < 70) { if (Room(ElfGoldR(ts))) ElfGoldTree(w.x, g, w.y, ts, h, EAutumn); }
                        else if (roll < 90) { if (Shrub()) ElfBush(w.x, g, w.y, 1f, h); }
                    }
                    else if (roll < 40) { if (Room(ElfPineR(ts * 1.2f))) ElfPine(w.x, g, w.y, ts * 1.2f); }
                    else if (roll < 60) { if (Shrub()) ElfBush(w.x, g, w.y, 1.1f, h); }
                }
        }

        /// <summary>
        /// Walks each gorge polyline in 9-unit steps on both sides and hangs a vine from the first
        /// plateau-high ground found 15 to 69 units out.
        /// </summary>
        void ElfCliffVines()
        {
            foreach (var gorge in ElfGorges)
                for (int k = 0; k + 1 < gorge.Length; k++)
                {
                    Vector2 a = gorge[k], b = gorge[k + 1];
                    float len = (b - a).magnitude;
                    // nrm is dir turned a quarter turn left, and side flips it to the right bank.
                    // A zero-length segment gives len 0, so the t loop never runs and its
                    // undefined dir is never used.
                    Vector2 dir = (b - a) / len, nrm = new Vector2(-dir.y, dir.x);
                    for (float t = 0f; t < len; t += 9f)
                        foreach (float side in new[] { -1f, 1f })
                        {
                            Vector2 e = a + dir * t;
                            // Skips the stations whose hash is divisible by 3, thinning the vines.
                            if (ElfH(e.x * 3f, e.y + side, 81) % 3 == 0) continue;
                            // Steps outward one unit at a time. The break stops at the first hit,
                            // and a bank that never reaches ElfTop − 2 within 70 units gets no
                            // vine.
                            for (float d = 15f; d < 70f; d++)
                            {
                                Vector2 pos = e + nrm * side * d;
                                Vector2 wgp = ElfP(pos.x, pos.y);
                                if (RawHeight(wgp.x, wgp.y) >= ElfTop - 2f) // first plateau ground out from the gorge: vine on its lip
                                {
                                    // Pulls the vine 0.9 units back toward the gorge so it hangs
                                    // on the face rather than standing on the plateau.
                                    Vector2 lip = ElfP(pos.x - nrm.x * side * 0.9f, pos.y - nrm.y * side * 0.9f);
                                    // Chain length is 8..21 for a non-negative hash. ElfVine grows
                                    // upward from its y, so starting at ElfTop − chain makes the
                                    // vine end at ElfTop.
                                    float chain = 8f + ElfH(pos.x, pos.y, 82) % 14;
                                    ElfVine(lip.x, ElfTop - chain, lip.y, chain);
                                    break;
                                }
                            }
                        }
                }
        }

        /// <summary>
        /// Samples a 3×3 grid at offsets −half, 0 and +half. Returns true when the spread is at
        /// most 1.6 and every sample is above 2. g gets the highest sample. For example, heights
        /// 5.0..6.4 pass with g = 6.4, while a 4.0..6.0 pad fails.
        /// </summary>
        bool ElfPadOk(Vector2 c, float half, out float g)
        {
            float lo = float.MaxValue, hi = float.MinValue;
            for (int ox = -1; ox <= 1; ox++)
                for (int oz = -1; oz <= 1; oz++)
                {
                    float gg = Ground(c.x + ox * half, c.y + oz * half);
                    lo = Mathf.Min(lo, gg); hi = Mathf.Max(hi, gg);
                }
            g = hi;
            return hi - lo <= 1.6f && lo > 2f;                // flat enough, not in a gorge
        }

        /// <summary>
        /// Places one house at w with its front along ±x when |faceX| &gt; 0.5, or nothing if the
        /// ground is reserved or uneven.
        /// </summary>
        void ElfHouseAt(Vector2 w, float faceX, int floors, int hsh)
        {
            // bx is 12, 13.6 or 15.2 from hsh % 3, and bz is LotHalf or LotHalf + 1.6 from bit 3.
            float bx = 12f + hsh % 3 * 1.6f, bz = LotHalf + (hsh >> 3) % 2 * 1.6f;
            float r = Mathf.Max(bx, bz) * 0.5f + 1.5f;
            // Checks the centre and the four diagonal points r away, so a reservation that
            // overlaps only an edge midpoint is not caught.
            if (ElfKept(w.x, w.y) || ElfKept(w.x - r, w.y - r) || ElfKept(w.x + r, w.y + r)
                || ElfKept(w.x - r, w.y + r) || ElfKept(w.x + r, w.y - r)) return;
            float groundY; if (!ElfPadOk(w, Mathf.Max(bx, bz) * 0.5f, out groundY)) return;
            // bz is passed as the x size and bx as the z size. The reservation below spans the
            // same way, extended 3 units on every side.
            ElfHouse(w.x, groundY, w.y, bz, bx, floors, new Vector2(faceX, 0f), hsh);
            ElfKeepRect(w.x - bz * 0.5f - 3f, w.y - bx * 0.5f - 3f, w.x + bz * 0.5f + 3f, w.y + bx * 0.5f + 3f);
        }

        /// <summary>
        /// Builds a stone house with a hollow, furnished ground floor, solid upper floors that
        /// shrink as they rise, windows, a door with steps and a lamp, an optional balcony, a
        /// gabled tiled roof, gold trim and vines.
        /// </summary>
        void ElfHouse(float x, float g, float z, float sx, float sz, int floors, Vector2 face, int hsh)
        {
            // Bit 0 of hsh picks the wall stone, and bits 2 and up pick the roof colour.
            Color wall = (hsh & 1) == 0 ? EStone : EStone2;
            Color roof = ERoofs[(hsh >> 2) % ERoofs.Length];
            float fh = 4.2f;
            Cube(x, g - 3f, z, sx + 1.4f, 3.45f, sz + 1.4f, EStoneD, col: true);   // base pillar, buried
            Cube(x, g + 0.3f, z, sx + 0.8f, 0.15f, sz + 0.8f, ETrim);              // trim, above grade
            ElfMossBase(x, g + 0.45f, z, sx + 0.8f, sz + 0.8f, hsh);
            float y = g + 0.45f;
            // When face.x is small the door goes on a z face. A zero face.y gives Mathf.Sign 1, so
            // the door then faces +z.
            bool xf = Mathf.Abs(face.x) > 0.5f;                                     // front/back axis
            float sgn = xf ? Mathf.Sign(face.x) : Mathf.Sign(face.y);
            for (int f = 0; f < floors; f++)
            {
                // Each floor shrinks by f × SeaFloorY on both axes. The roof code below repeats
                // this with floors − 1 to find the top floor's size.
                float step = f * SeaFloorY;                                         // floors step in slightly
                float bx2 = sx - step, bz2 = sz - step;
                if (f == 0)
                {   // gut the ground floor to a hollow shell so it can be entered
                    // ElfShell and ElfFurnish get the door axis and side so the opening and the
                    // furniture agree with the door placed after the loop.
                    ElfShell(x, y, z, bx2, bz2, fh, wall, xf, sgn, 2.2f, 3.1f);
                    ElfFurnish(x, y, z, bx2, bz2, fh, xf, sgn, hsh);
                }
                else
                    Cube(x, y, z, bx2, fh, bz2, wall, col: true);                    // upper floors stay solid walls
                ElfWallTex(x, y, z, bx2, bz2, fh, wall, hsh + f, f == 0, xf, sgn, 1.4f, 3.3f);
                for (int cx = -1; cx <= 1; cx += 2)
                    for (int cz = -1; cz <= 1; cz += 2)                             // corner posts
                        Cube(x + cx * bx2 * 0.5f, y, z + cz * bz2 * 0.5f, 0.7f, fh, 0.7f, ETrim, col: true);
                Cube(x, y + fh - SeaFloorY, z, bx2 + 0.5f, 0.35f, bz2 + 0.5f, ETrim);          // ledge, above grade
                // doorSide is non-zero only on the ground floor and only on the door's axis, so
                // ElfWindows leaves a gap just where the doorway is.
                ElfWindows(x, y, z, bx2, bz2, fh, true, f == 0 && xf ? sgn : 0f);
                ElfWindows(x, y, z, bx2, bz2, fh, false, f == 0 && !xf ? sgn : 0f);
                y += fh;
            }
            if (xf)
            {   // front: doorway + two steps + lantern
                float fx = x + sgn * (sx * 0.5f + 0.06f);
                ElfNoteDoor(fx, z, new Vector2(sgn, 0f));
                // Two steps, each farther out and lower than the last, by 0.7 along the facing
                // axis and 0.25 down.
                for (int l = 0; l < 2; l++) Cube(fx + sgn * (ChunkFadeTime + l * 0.7f), g - 0.2f - l * 0.25f, z,
                                             0.7f, 0.65f, V, EStoneD, col: true);
                Cube(fx + sgn * 0.3f, g + 2.4f, z + 1.6f, SeaFloorY, 0.5f, SeaFloorY, ELamp, emit: true, light: true);
                // The balcony is built only in the x-facing branch, so houses facing along z have
                // none.
                if (floors >= 2)
                {   // upper floor: a balcony off the front with a gold rail and a leafy planter
                    float by = g + 0.45f + fh, fxo = x + sgn * (sx * 0.5f + 0.8f);
                    // cubeBottoms is a shared field, set only for this plate and put back to its
                    // previous value, so other code keeps whatever setting it had.
                    bool wasCB = cubeBottoms; cubeBottoms = true;
                    Cube(fxo, by - 0.25f, z, 1.6f, 0.25f, sz * ChunkFadeTime, ETrim, col: true);
                    cubeBottoms = wasCB;
                    // Rail posts every FallSteep across the middle 60% of the front. The +0.01
                    // keeps the last post despite float drift in lz.
                    for (float lz = -sz * 0.3f; lz <= sz * 0.3f + 0.01f; lz += FallSteep)
                        Cube(fxo + sgn * 0.7f, by, z + lz, 0.18f, FallSteep, 0.18f, EStone2);
                    Cube(fxo + sgn * 0.7f, by + FallSteep, z, 0.25f, 0.18f, sz * ChunkFadeTime + 0.2f, EGold);
                    Cube(fxo + sgn * 0.75f, by - 0.05f, z, SeaFloorY, 0.3f, sz * 0.5f, C(TC.Fern));
                    Cube(fxo + sgn * 0.75f, by + 0.25f, z, 0.3f, 0.22f, sz * 0.45f, Sw(ELeaf[hsh % 2 == 0 ? 0 : 4], 0.2f));
                    Cube(x + sgn * (sx * 0.5f + 0.06f), by + 0.2f, z, 0.25f, 2.4f, 1.5f, EWoodD);   // balcony door
                }
            }
            else
            {
                float fz = z + sgn * (sz * 0.5f + 0.06f);
                ElfNoteDoor(x, fz, new Vector2(0f, sgn));
                for (int l = 0; l < 2; l++) Cube(x, g - 0.2f - l * 0.25f, fz + sgn * (ChunkFadeTime + l * 0.7f),
                                             V, 0.65f, 0.7f, EStoneD, col: true);
                Cube(x + 1.6f, g + 2.4f, fz + sgn * 0.3f, SeaFloorY, 0.5f, SeaFloorY, ELamp, emit: true, light: true);
            }
            // gabled roof overhang
            float by2 = y, rx = sx - (floors - 1) * SeaFloorY, rz = sz - (floors - 1) * SeaFloorY;
            // The gable ridge runs along the longer side, and x wins ties.
            bool alongX = rx >= rz;
            bool wasCB2 = cubeBottoms; cubeBottoms = true;                          // roof plate/eaves hide their bottoms
            Cube(x, by2, z, rx + 2.4f, SeaFloorY, rz + 2.4f, Color.Lerp(roof, Color.black, 0.12f), col: true);
            for (int i = 0; i < 7; i++)
            {
                float f = (i + 1) / 8f;
                // Across the ridge each row shrinks to (1 − f) of the depth, while along it the
                // row loses only 0.12 per row. With rx = 12, rz = 8 and the ridge along x, row 0
                // is 13.8 × 8.75 and row 6 is 13.08 × 1.25.
                float w = alongX ? rx + 1.8f - i * 0.12f : (rx + 2f) * (1f - f);
                float d = alongX ? (rz + 2f) * (1f - f) : rz + 1.8f - i * 0.12f;
                ElfTileRow(x, (by2 + SeaFloorY + i * 0.7f), z, alongX ? w : d, 0.7f, alongX ? d : w, alongX, roof, i);
            }
            cubeBottoms = wasCB2;
            // gold ridge + eaves post-finials + a gold finial with a leaf-light
            float ridgeY = by2 + SeaFloorY + 4.9f;
            Cube(x, ridgeY, z, alongX ? rx + 1.2f : SeaFloorY, 0.3f, alongX ? SeaFloorY : rz + 1.2f, EGold);
            for (int cx = -1; cx <= 1; cx += 2)
                for (int cz = -1; cz <= 1; cz += 2)
                {
                    float ex = x + cx * (rx * 0.5f + 1.2f), ez = z + cz * (rz * 0.5f + 1.2f);
                    Cube(ex, by2 + 0.3f, ez, 0.5f, 0.45f, 0.5f, roof);
                    Cube(ex + cx * 0.25f, by2 + 0.7f, ez + cz * 0.25f, SeaFloorY, 0.4f, SeaFloorY, EGold);
                }
            Cube(x, ridgeY + 0.3f, z, 0.3f, 2.2f, 0.3f, EGoldD);
            Cube(x, ridgeY + 2.5f, z, 0.45f, 0.45f, 0.45f, ELamp, emit: true, light: true);
            // Three hsh residues out of four get a vine. Bit 3 chooses its side, and its height
            // scales with the number of floors.
            if (hsh % 4 != 3)   // some houses hang flowering vines off the side
                ElfVine(x + (sx * 0.5f + 0.2f) * ((hsh & 8) == 0 ? 1 : -1), g + 0.45f, z + sz * 0.5f + 0.2f,
                    floors * fh * (ChunkFadeTime + (hsh % 3) * 0.2f));
            if (hsh % 3 == 0)  // and some a second vine on the opposite corner
                ElfVine(x - (sx * 0.5f + 0.2f) * ((hsh & 8) == 0 ? 1 : -1), g + 0.45f, z - sz * 0.5f - 0.2f, floors * fh * 0.7f);
        }

        /// <summary>
        /// Places evenly spaced windows on the two walls facing ±x (xFaces) or ±z. Each window is a
        /// glowing pane, an upper pane, a sill and a gold lintel, set 0.04 proud of the wall.
        /// </summary>
        void ElfWindows(float x, float y, float z, float wx, float wz, float fh, bool xFaces, float doorSide = 0f)
        {
            float len = xFaces ? wz : wx;
            // At least one window per wall even on very short walls. Otherwise one per V of wall
            // length after 2 units are set aside.
            int n = Mathf.Max(1, Mathf.FloorToInt((len - 2f) / V));
            for (int k = 0; k < n; k++)
            {
                // Centres the row: with n = 3 the offsets are −V, 0 and +V.
                float off = (k - (n - 1) * 0.5f) * V;
                for (int sgn = -1; sgn <= 1; sgn += 2)
                {
                    // Skips the window on the door's wall within 1.9 of the centre, where ElfShell
                    // cut the doorway.
                    if (doorSide != 0f && sgn == (int)doorSide && Mathf.Abs(off) < 1.9f) continue;  // where the door sits
                    if (xFaces)
                    {
                        float px = x + sgn * (wx * 0.5f + 0.04f);
                        Cube(px, y + 1.0f, z + off, 0.14f, 1.6f, 1.0f, EWin, emit: true, light: true);
                        Cube(px, y + V, z + off, 0.14f, SeaFloorY, ChunkFadeTime, EWin, emit: true, light: true);
                        Cube(px + sgn * 0.05f, y + FallSteep, z + off, 0.12f, 0.12f, 1.3f, ETrim);   // sill
                        Cube(px + sgn * 0.05f, y + 2.95f, z + off, 0.12f, 0.14f, 0.5f, EGold);       // lintel gold
                    }
                    else
                    {
                        float pz = z + sgn * (wz * 0.5f + 0.04f);
                        Cube(x + off, y + 1.0f, pz, 1.0f, 1.6f, 0.14f, EWin, emit: true, light: true);
                        Cube(x + off, y + V, pz, ChunkFadeTime, SeaFloorY, 0.14f, EWin, emit: true, light: true);
                        Cube(x + off, y + FallSteep, pz + sgn * 0.05f, 1.3f, 0.12f, 0.12f, ETrim);   // sill
                        Cube(x + off, y + 2.95f, pz + sgn * 0.05f, 0.5f, 0.14f, 0.12f, EGold);       // lintel gold
                    }
                }
            }
        }

        /// <summary>A vine on the little voxel grid: each cube gently nudged sideways, alternating two tints,
        /// with the odd white blossom studded on.</summary>
        void ElfVine(float x, float y, float z, float h)
        {
            Color a = C(TC.Fern), b = C(TC.BgDark);
            // Nothing is built when h ≤ 0. Each piece is slightly taller than the step so
            // neighbours overlap without gaps.
            for (float dy = 0f; dy < h; dy += ChunkFadeTime)
            {
                // The nudge is only along x. Adding x to the phase keeps vines at different x from
                // swaying in step.
                float nx = Mathf.Sin(dy * 1.7f + x) * SeaFloorY;
                Cube(x + nx, y + dy, z, 0.55f, ChunkFadeTime + 0.05f, 0.4f, Sw((int)(dy * 3f) % 2 == 0 ? a : b, 0.15f));
                // A white blossom goes wherever (int)(5dy + x) is a multiple of 7.
                if ((int)(dy * 5f + x) % 7 == 0) Cube(x + nx + 0.2f, y + dy + 0.2f, z + 0.2f, 0.22f, 0.22f, 0.22f, C(TC.White));
            }
        }

        /// <summary>Round stone tower: crossed-slab drum with trim girdles and slit windows, a gold post ring
        /// and a stepped dome roof with a glowing tip.</summary>
        void ElfTower(float x, float g, float z, float r, float h, Color roof)
        {
            // The tower's drum is a square core with two crossed slabs, 2r by 1.15r, giving an
            // eight-sided outline roughly 2r across.
            Cube(x, g - 3f, z, r * 2f + 1.6f, 3.6f, r * 2f + 1.6f, EStoneD, col: true);   // base pillar, well into it
            float ty = g + ChunkFadeTime;                                                  // body, just off grade
            Cube(x, ty, z, r * 1.66f, h, r * 1.66f, EStone, col: true);
            Cube(x, ty, z, r * 2f, h, r * 1.15f, EStone2, col: true);                      // crossed slabs = round drum
            Cube(x, ty, z, r * 1.15f, h, r * 2f, EStone2, col: true);
            // Girdle and window bands every 6 units from height 5, stopping 2 short of the top.
            for (float by = 5f; by < h - 2f; by += 6f)
            {
                Cube(x, ty + by, z, r * 2f + 0.3f, 0.3f, r * 1.15f + 0.3f, ETrim);          // girdles
                Cube(x, ty + by, z, r * 1.15f + 0.3f, 0.3f, r * 2f + 0.3f, ETrim);
                Cube(x + r + 0.03f, ty + by + 1.2f, z, 0.12f, 2.2f, ChunkFadeTime, EWin, emit: true, light: true);   // slit windows
                Cube(x - r - 0.03f, ty + by + 1.2f, z, 0.12f, 2.2f, ChunkFadeTime, EWin, emit: true, light: true);
                Cube(x, ty + by + 1.2f, z + r + 0.03f, ChunkFadeTime, 2.2f, 0.12f, EWin, emit: true, light: true);
                Cube(x, ty + by + 1.2f, z - r - 0.03f, ChunkFadeTime, 2.2f, 0.12f, EWin, emit: true, light: true);
            }
            float cy = ty + h;                                                              // crown
            bool wasCB = cubeBottoms; cubeBottoms = true;
            Cube(x, cy - 3.2f, z, r * 2f + 2.2f, SeaFloorY, r * 2f + 2.2f, ETrim, col: true);   // string course below the gold ring
            cubeBottoms = wasCB;
            // Posts step by π/6, so twelve of them would close a full circle.
            for (int i = 0; i < ElfSpotRuneTable; i++)
            {
                float an = i * Mathf.PI / 6f;
                Cube(x + Mathf.Cos(an) * (r + 1f), cy - 2.85f, z + Mathf.Sin(an) * (r + 1f),
                    0.2f, 0.9f, 0.2f, EGold);
            }
            wasCB = cubeBottoms; cubeBottoms = true;
            Cube(x, cy, z, r * 2f + 1.4f, 0.4f, r * 2f + 1.4f, roof, col: true);            // tile plate
            cubeBottoms = wasCB;
            int steps = 9;
            for (int i = 0; i < steps; i++)                                                 // stepped dome
            {
                // Step widths fall from 0.9 to 0.1 of 2r + 1, and each step is 3% darker than the
                // one below.
                float s = (r * 2f + 1f) * (1f - (i + 1f) / (steps + 1f));
                Cube(x, cy + 0.4f + i * 0.9f, z, s, 0.9f, s, Color.Lerp(roof, Color.black, i * 0.03f));
            }
            float tip = cy + 0.4f + steps * 0.9f;
            Cube(x, tip, z, 0.25f, 3f, 0.25f, EGold);
            Cube(x, tip + 3f, z, 0.55f, 0.55f, 0.55f, ELamp, emit: true);
        }

        /// <summary>Open pavilion: eight gold-capped columns with draping vines under a stepped tile roof,
        /// a hanging lamp and a bench.</summary>
        void ElfPavilion(float x, float g, float z, float r)
        {
            Cube(x, g - 2.5f, z, r * 2f + 1f, 3.0f, r * 2f + 1f, EStoneD, col: true);   // base pillar
            Cube(x, g + 0.5f, z, r * 2f, 0.2f, r * 2f, EPath);            // floor
            for (int i = 0; i < 8; i++)
            {
                // 0.3926991 is π/8, which turns the eight columns half a step off the axes.
                float an = i * Mathf.PI / 4f + 0.3926991f;
                float px = x + Mathf.Cos(an) * (r - ChunkFadeTime), pz = z + Mathf.Sin(an) * (r - ChunkFadeTime);
                Cube(px, g + 0.5f, pz, ChunkFadeTime, 4.2f, ChunkFadeTime, EStone, col: true);
                Cube(px, g + 4.5f, pz, FallSteep, 0.3f, FallSteep, EGold);
                // Only the even columns get vines, four in all.
                if (i % 2 == 0) ElfVine(px + SeaFloorY, g + 0.5f, pz, 3.6f);           // draping vines
            }
            float ry = g + 4.8f;                                                            // tile roof
            bool wasCB = cubeBottoms; cubeBottoms = true;
            Cube(x, ry, z, r * 2f + 1f, 0.4f, r * 2f + 1f, ERoofs[1], col: true);
            cubeBottoms = wasCB;
            for (int i = 0; i < 6; i++)
            {
                // Six roof steps shrink to 6/7 … 1/7 of 2r and lighten 4% each.
                float s = r * 2f * (1f - (i + 1f) / 7f);
                Cube(x, ry + 0.4f + i * ChunkFadeTime, z, s, ChunkFadeTime, s, Color.Lerp(ERoofs[1], Color.white, i * 0.04f));
            }
            Cube(x, ry + 4f, z, 0.25f, 1.8f, 0.25f, EGold);
            Cube(x, ry - 0.5f, z, ChunkFadeTime, 0.4f, ChunkFadeTime, ELamp, emit: true, light: true);           // hanging lamp inside
            // little bench
            Cube(x, g + 0.7f, z, r, 0.5f, FallSteep, EWood, col: true);
            // Reserves the pavilion plus a 2-unit margin.
            ElfKeepRect(x - r - 2f, z - r - 2f, x + r + 2f, z + r + 2f);
        }

        /// <summary>Wayside lantern: stone plinth, gold post and hanger, a glowing lantern under a gold cap
        /// and finial.</summary>
        void ElfLantern(float x, float g, float z)
        {
            // A fixed-height stack: plinth, post, hanger, lamp, cap and finial, each starting
            // where the one below ends.
            Cube(x, g, z, 0.5f, 0.4f, 0.5f, EStoneD, col: true);                       // plinth
            Cube(x, g + 0.4f, z, 0.22f, 3.1f, 0.22f, EGoldD);                               // post
            Cube(x, g + 3.4f, z, ChunkFadeTime, 0.15f, ChunkFadeTime, EGold);           // gold hanger
            Cube(x, g + 3.55f, z, 0.42f, ChunkFadeTime, 0.42f, ELamp, emit: true, light: true);          // the lantern
            Cube(x, g + 4.15f, z, 0.55f, 0.2f, 0.55f, EGold);                           // gold cap
            Cube(x, g + 4.35f, z, 0.15f, 0.4f, 0.15f, EGold);                           // finial
        }

        /// <summary>Lantern plaza: radial paving with gold rays, a ring of lantern posts and little pools with
        /// gateway gaps, and a stone-rimmed fountain on a dais.</summary>
        void ElfPlaza(float cx, float g, float cz, float r)
        {
            // radial paving out to the rim
            for (float fz = -r; fz <= r; fz += 2f)
                for (float fx = -r; fx <= r; fx += 2f)
                {
                    float d = Mathf.Sqrt(fx * fx + fz * fz);
                    if (d > r) continue;
                    // Paving colour alternates every 4 units of distance from the centre, giving
                    // rings.
                    Color c = (int)(d / 4f) % 2 == 0 ? EPath : EPath2;
                    // |cos 4θ| peaks in eight directions, every π/4. Above 0.85 and within 6 to 6
                    // + ang × ElfFloor of the centre the tile turns gold, so each ray is a narrow
                    // spoke that tapers as ang falls.
                    float ang = Mathf.Abs(Mathf.Cos(Mathf.Atan2(fz, fx) * 4f));         // beam lines every 8 points
                    if (d > 6f && d < 6f + ang * ElfFloor && ang > 0.85f) c = EGold;
                    Cube(cx + fx, g, cz + fz, 2f, 0.2f, 2f, c);
                }
            // ring of lantern posts and little pools, with gateway gaps at the four axes
            for (int i = 0; i < ElfSpotRuneOrb; i++)
            {
                // Positions step by π/8 at radius r − 1.
                float an = i * Mathf.PI / 8f;
                float wx = cx + Mathf.Cos(an) * (r - 1f), wz = cz + Mathf.Sin(an) * (r - 1f);
                // Indices divisible by 4 lie on the x and z axes and stay empty as gateways. The
                // other even indices get lanterns and the odd ones get pools.
                if (i % 4 == 0) continue;                                               // gateway
                if (i % 2 == 0)
                    ElfLantern(wx, g, wz);                                              // hanging lantern posts
                else
                {
                    Cube(wx, g, wz, 2.4f, 0.8f, 2.4f, EStoneD);
                    Cube(wx, g + 0.8f, wz, 2, ChunkFadeTime, 2f, Sw(C(TC.BgCyan), 0.2f));           // star pool
                    for (int k = 0; k < 4; k++)                                         // a few floating diamonds
                        Cube(wx + (k - 1.5f) * 0.45f, g + 1.4f, wz + ((k & 1) - 0.5f) * ChunkFadeTime, 0.3f, 0.3f, 0.3f,
                            k % 2 == 0 ? C(TC.Magenta) : C(TC.Yellow));
                }
            }
            // basin rim: thirty gold-capped stones around the fountain
            for (int i = 0; i < 30; i++)
            {
                float an = i * Mathf.PI * 2f / 30f;
                // Thirty rim stones at radius 5.6 alternate the two stone colours, each capped in
                // gold.
                Cube(cx + Mathf.Cos(an) * 5.6f, g, cz + Mathf.Sin(an) * 5.6f, 1.35f, 0.65f + 0.3f, 1.35f, i % 2 == 0 ? EStone : EStone2, col: true);
                Cube(cx + Mathf.Cos(an) * 5.6f, g + 0.95f, cz + Mathf.Sin(an) * 5.6f, 1.5f, 0.14f, 1.5f, EGold);
            }
            // fountain dais
            for (float dz = -4.8f; dz <= 4.8f; dz += 1.6f)
                for (float dx = -4.8f; dx <= 4.8f; dx += 1.6f)
                    if (dx * dx + dz * dz < 24.01f)
                        Cube(cx + dx, g, cz + dz, 1.6f, 0.32f, 1.6f, ((int)((dx + dz) * LotHalf) % 3 == 0) ? C(TC.BgDark) : C(TC.PathLight));
            for (int i = 0; i < 8; i++)                                                 // eight columns round the fountain
            {
                float an = i * Mathf.PI / 4f;
                Cube(cx + Mathf.Cos(an) * FallSteep, g, cz + Mathf.Sin(an) * FallSteep, FallSteep, 2.4f, FallSteep, EStone2, col: true);
            }
            Cube(cx, g, cz, 1.5f, 2.4f, 1.5f, EStone, col: true);                            // fountain column
            for (int i = 0; i < 18; i++)                                                // trim ring
            {
                float an = i * Mathf.PI * 2f / 18f;
                Cube(cx + Mathf.Cos(an) * 2.3f, g + 2.4f, cz + Mathf.Sin(an) * 2.3f, 0.95f, 0.45f, 0.95f, ETrim);
            }
            Cube(cx, g + 2.4f, cz, 3.8f, 0.3f, 3.8f, EStone2);                              // stone brim
            Cube(cx, g + 2.85f, cz, 0.8f, 1.6f, 0.8f, EStone);                              // spire
            for (int i = 0; i < 4; i++)
            {
                float an = i * Mathf.PI / 2f;
                // The four petals alternate between two heights, 3.6 and 4.0.
                Cube(cx + Mathf.Cos(an) * ChunkFadeTime, g + 3.6f + (i % 2) * 0.4f, cz + Mathf.Sin(an) * ChunkFadeTime, 0.55f, 0.14f, 0.55f,
                    EGold);                                                             // spire petals
            }
            Cube(cx, g + 4.45f, cz, 1.6f, 0.25f, 1.6f, EGold);                              // small gold cap
            Cube(cx, g + 4.7f, cz, ChunkFadeTime, ChunkFadeTime, ChunkFadeTime, ELamp, emit: true);    // glowing orb
            // The fountain is recorded at its base height g.
            elfPlazaFountains.Add(new Vector3(cx, g, cz));
            ElfNotePlaza(cx, cz, r, g);
            ElfKeepRect(cx - r - 3f, cz - r - 3f, cx + r + 3f, cz + r + 3f);
        }
}
}
