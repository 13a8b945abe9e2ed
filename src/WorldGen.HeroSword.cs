/*
 * Places and builds sword and bone landmarks out of axis-aligned cubes. PlaceLandmarks gives each
 * 190-unit grid cell one hashed candidate point and, using zone-based weights, raises a GiantSword
 * or a GiantSkeleton there. PlaceHeroSword chooses one meadow spot in realm 0, stores it in
 * HeroSword and hasHeroSword, and flattens the ground around it. BuildHeroSword must run after
 * that: it reads the stored spot, takes the ground height and stacks the large sword, then calls
 * HeroCracks and HeroCrater, and HeroCrater calls HeroSmallSword. Each hero builder draws from its
 * own fixed-seed System.Random, so the scattered details repeat exactly from one build to the
 * next.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        /// <summary>
        /// Walks every grid cell whose origin lies from the aligned start up to X0+256 and Z0+256.
        /// It keeps a cell's point only if this tile contains it. Because every choice hashes the
        /// cell origin, a cell that spans two tiles gives the same result for both, and only the
        /// tile holding the point places it.
        /// </summary>
        void PlaceLandmarks(Tile t)
        {
            int gS = 190;
            // The start is the grid line at or below Z0. For example, Z0 = 300 gives FloorMod 110
            // and a start of 190, so cells 190 and 380 are visited and the loop stops before 556.
            for (int tz = t.Z0 - FloorMod(t.Z0, gS); tz < t.Z0 + 256; tz += gS)
                for (int tx = t.X0 - FloorMod(t.X0, gS); tx < t.X0 + 256; tx += gS)
                {
                    // The offset is 30 plus a hash mod 130, which puts the point 30 to 159 units
                    // into its cell. Points of neighbouring cells are therefore at least 61 apart
                    // along the axis where the cells differ. Salts 51 and 52 keep x and z
                    // independent.
                    int olx = tx + 30 + (int)(Hash(tx, tz, 51) % (uint)(gS - 60));
                    int olz = tz + 30 + (int)(Hash(tx, tz, 52) % (uint)(gS - 60));
                    if (!t.Contains(olx, olz)) continue;
                    int li = t.Local(olx, olz);
                    // The spot is rejected if any bit of mask 47 is set in the cell's flags.
                    if ((t.fl[li] & 47) != 0) continue;
                    // The settlement test applies only in realm 0 and only when settlements exist.
                    // It uses the cell centre.
                    if (realm == 0 && settlements.Count > 0 && InSettlement(olx + 0.5f, olz + 0.5f, FKWallH)) continue;
                    Zone z = t.zn[li];
                    float[] H = t.h;
                    float wSword, wSkel;
                    // Both weights are tested against one shared roll. A sword is placed when roll
                    // < wSword, and a skeleton when wSword <= roll < wSword+wSkel. Desert, for
                    // example, gives 12% sword, 42% skeleton and 46% nothing.
                    switch (z)
                    {
                        case Zone.Desert: wSword = 0.12f; wSkel = 0.42f; break;
                        case Zone.Ruins: wSword = 0.30f; wSkel = 0.20f; break;
                        case Zone.Volcano: wSword = 0.25f; wSkel = 0.30f; break;
                        case Zone.Swamp: wSword = 0.12f; wSkel = 0.25f; break;
                        case Zone.Ice: wSword = 0.18f; wSkel = 0.20f; break;
                        case Zone.Meadow: case Zone.Forest: case Zone.Jungle: wSword = 0.08f; wSkel = 0.03f; break;
                        case Zone.Forgotten: wSword = 0.12f; wSkel = 0.32f; break;
                        // Zones not listed get zero weights, so nothing is ever placed in them.
                        default: wSword = 0f; wSkel = 0f; break;
                    }
                    // In realm 1, every zone except Meadow gets both weights raised by 0.10.
                    // Ruins, for example, becomes 0.40 and 0.30, for a 70% chance of a landmark.
                    if (realm == 1 && z != Zone.Meadow) { wSword += 0.10f; wSkel += 0.10f; }
                    if (realm == 0 && InElfValley(olx, olz))
                    {
                        // This draws the same hash (salt 53) as the roll below. Spots that would
                        // have rolled a sword are skipped, and a skeleton then needs old wSword <=
                        // roll < wSkel. In Desert that is 0.12 to 0.42, or 30%. In Meadow (0.08
                        // and 0.03) the range is empty, so nothing appears.
                        if (H01(tx, tz, 53) < wSword) continue;
                        wSword = 0f;
                    }
                    float roll = H01(tx, tz, 53);
                    if (roll >= wSword + wSkel) continue;
                    // These terrain and neighbourhood checks run only for spots that have already
                    // won the roll.
                    if (!FlatAround(olx, olz, 3) || NearSpecial(olx, olz) || FractureKeep(olx, olz)) continue;
                    float bx = olx + 0.5f, bz = olz + 0.5f;
                    float bg = H[li];
                    // The orientation is a coin flip, and the scale gs ranges from 0.85 to 1.35.
                    bool alongX = H01(tx, tz, 54) < 0.5f;
                    float gs = 0.85f + H01(tx, tz, 55) * 0.5f;
                    // Salt 56 picks the sword's lean sign. A skeleton in a Desert cell gets the
                    // desert flag.
                    if (roll < wSword)
                        GiantSword(bx, bg, bz, gs, alongX, H01(tx, tz, 56) < 0.5f ? 1f : -1f);
                    else GiantSkeleton(bx, bg, bz, gs, alongX, z == Zone.Desert);
                }
        }
        /// <summary>
        /// Tries 48 candidates from Polar, with a first argument of 15, 22.5, up to 367.5 and a
        /// second fixed at 100. It keeps the first one that is in a Meadow zone, at least 70 from
        /// every world boss and at least 45 from every non-city shrine. If none qualifies,
        /// hasHeroSword keeps its earlier value.
        /// </summary>
        void PlaceHeroSword()
        {
            if (realm != 0) return;
            for (int a = 0; a < 48; a++)
            {
                Vector2 w = ToWorld(Polar(15f + a * 7.5f, 100f));
                if (ComputeZone(w.x, w.y) != Zone.Meadow) continue;
                bool clr = true;
                foreach (WorldBoss b in worldBosses)
                    if (Vector2.Distance(w, new Vector2(b.pos.x, b.pos.z)) < 70f) clr = false;
                for (int s = 0; s < shrineList.Count; s++)
                    if (!IsCityShrine(s) && Vector2.Distance(w, new Vector2(shrineList[s].x, shrineList[s].z)) < 45f) clr = false;
                if (!clr) continue;
                // The height stays 0 here. BuildHeroSword overwrites it with the ground height.
                HeroSword = new Vector3(w.x, 0, w.y); hasHeroSword = true;
                // The flatten level is the quantized raw height, but never below 2.
                Flatten(w.x, w.y, Mathf.Max(2f, Quantize(RawHeight(w.x, w.y))), 30f, 42f, false);
                return;
            }
        }
        /// <summary>
        /// Does nothing unless PlaceHeroSword has set hasHeroSword. Every piece is placed relative
        /// to the stored x,z and to the ground height gy2 read at build time.
        /// </summary>
        void BuildHeroSword()
        {
            if (!hasHeroSword) return;
            float cx = HeroSword.x, cz = HeroSword.z;
            float gy2 = Ground(cx, cz);
            HeroSword.y = gy2;
            heroC = new Vector3(cx, gy2, cz);
            // heroK stays at 1.85 while the main sword is stacked and is set back to 1 before the
            // cracks and crater are built.
            heroK = 1.85f;
            Color blade = C("eef3fa");
            Color blade2 = C("ffffff"), bevel = C("d8e0ec");
            Color steel = C("7c879c");
            Color gold = C("d9a92e"), gold2 = C("a87a1c");
            Color wood = C("4a3424"), wood2 = C("6b4430");
            Color gem = C("63e6ff");
            Color petal = C("ffd84a"), petal2 = C("ff9ab8"), petal3 = C("c8a0ff");
            Color stone1 = C("8a8478"), stone2 = C("6e685e");
            // Seed 911 gives the same Rr sequence on every build. Adding or moving any Rr call
            // shifts every random value drawn after it.
            var rng2 = new System.Random(911);
            float Rr() { return (float)rng2.NextDouble(); }
            // 大空洞: 剣を受け止めた核を中心に、浅いすり鉢の縁へ土や小石が
            // こぼれ落ち、割れ目と花が放射状に走る
            for (int i = 0; i < 22; i++)
            {
                // Places 22 rubble blocks on a ring of radius 6.5 to 8.7, each angle jittered by
                // up to 0.15 rad. Every third block uses the darker stone, and every fourth gets a
                // pebble 1.2 further out.
                float a = i / 22f * 2f * Mathf.PI + Rr() * 0.15f;
                float rr = 6.5f + Rr() * 2.2f;
                float hh = 0.6f + Rr() * 1.6f;
                Cube(cx + Mathf.Cos(a) * rr, gy2 - 0.3f, cz + Mathf.Sin(a) * rr, 1.2f + Rr() * 1.2f, hh, 1.1f + Rr() * 1.1f, i % 3 == 0 ? stone2 : stone1, true, false, false);
                if (i % 4 == 0) Cube(cx + Mathf.Cos(a) * (rr + 1.2f), gy2, cz + Mathf.Sin(a) * (rr + 1.2f), 0.6f, 0.35f, 0.6f, stone2, false, false, false);
            }
            for (int s2 = 0; s2 < 8; s2++)
            {
                // Builds eight rays of five flat tiles each. The angle drifts 0.08 rad per tile
                // and the radius runs from 2.7 to 6.3, so each ray curves slightly. The tiles sit
                // 0.01 above the ground.
                float a = s2 / 8f * 2f * Mathf.PI + 0.2f;
                for (int k = 1; k < 6; k++)
                    Cube(cx + Mathf.Cos(a + k * 0.08f) * (1.8f + k * 0.9f), gy2 + 0.01f, cz + Mathf.Sin(a + k * 0.08f) * (1.8f + k * 0.9f), 0.35f, 0.04f, 0.35f, gem, false, true, false);
            }
            string[] flowers = { "ffffff", "ffd84a", "ff9ab8", "c8a0ff" };
            // Places 28 flowers on a ring of radius 10 to 12, cycling through the four colours in
            // order.
            for (int i = 0; i < 28; i++)
            {
                float a = i / 28f * 2f * Mathf.PI;
                float rr = 10f + Rr() * 2f;
                Cube(cx + Mathf.Cos(a) * rr, gy2, cz + Mathf.Sin(a) * rr, 0.22f, 0.30f, 0.22f, C(flowers[i % flowers.Length]), false, false, false);
            }
            for (int k = 0; k < 4; k++)
            {
                // Builds four posts at quarter turns offset by 0.6 rad, at radius 4.4. Each post
                // has a base, a cap and a top piece.
                float a = k * Mathf.PI / 2f + 0.6f;
                float rx = cx + Mathf.Cos(a) * 4.4f;
                float rz = cz + Mathf.Sin(a) * 4.4f;
                Cube(rx, gy2, rz, 0.9f, 0.7f, 0.9f, stone1, true, false, false);
                Cube(rx, gy2 + 0.7f, rz, 0.35f, 0.5f, 0.35f, C("e3b73a"), false, false, false);
                Cube(rx, gy2 + 1.2f, rz, 0.2f, 0.25f, 0.2f, C("63e6ff"), false, true, false);
            }
            // 剣身: 結晶の核が反射代わりに淡く燐光する幅広の刀身
            float rootW = 4.4f, bladeT = 1.1f;
            // The blade runs from one unit below ground to 22 above, a total of 23 units.
            float bladeTop = gy2 + 22f, tipY = gy2 - 1f;
            {
                int n = 0;
                // y advances by hh each pass, and hh is at most 1. A shorter final slice makes the
                // stack end exactly at bladeTop. With a 23-unit span this gives slices n = 0 to
                // 22.
                for (float y = tipY; y < bladeTop; )
                {
                    float hh = Mathf.Min(1f, bladeTop - y);
                    // InverseLerp clamps, so yt is 0 for the slice below ground. The width grows
                    // from 0.92 × 4.4 = 4.048 up to 4.4 at the guard.
                    float yt = Mathf.InverseLerp(gy2, bladeTop, y);
                    float Wl = rootW * (0.92f + 0.08f * yt);
                    Cube(cx, y, cz, Wl, hh, bladeT, n % 2 == 0 ? blade : C("e4ebf5"), true, false, false);
                    Cube(cx - Wl / 2f + 0.15f, y, cz, 0.3f, hh, bladeT * 0.55f, bevel, false, false, false);
                    Cube(cx + Wl / 2f - 0.15f, y, cz, 0.3f, hh, bladeT * 0.55f, bevel, false, false, false);
                    // 中心の鏡骨
                    Cube(cx, y, cz, 0.55f, hh, bladeT + 0.06f, steel, false, false, false);
                    // Gems appear at n = 3, 6, up to 21. The side gem goes to +0.9 for even n (6,
                    // 12, 18) and to -0.9 for odd n.
                    if (n >= 3 && n % 3 == 0)
                    {
                        Cube(cx, y + 0.3f, cz, 0.32f, 0.4f, bladeT + 0.16f, gem, false, true, false);
                        Cube(cx + ((n % 2 == 0) ? 0.9f : -0.9f), y + 0.5f, cz, 0.25f, 0.25f, bladeT + 0.12f, gem, false, true, false);
                    }
                    // Only slices starting below gy2+3.5 get ground cracks on both faces: y =
                    // gy2-1 up to gy2+3, which is n = 0 to 4. Each of these slices draws two Rr
                    // values.
                    if (y < gy2 + 3.5f)
                    {
                        // 地表の割れ目
                        float cr = (n % 2 == 0 ? -1f : 1f) * (0.6f + Rr());
                        Cube(cx + cr, y, cz + bladeT / 2f + 0.02f, 0.9f + Rr(), hh * 0.8f, 0.12f, n % 2 == 0 ? petal : petal2, false, false, false);
                        Cube(cx - cr * 0.7f, y, cz - bladeT / 2f - 0.02f, 0.8f, hh * 0.7f, 0.12f, stone2, false, false, false);
                    }
                    y += hh; n++;
                }
            }
            // 刀身に巻きつく螺旋の蔓と花
            for (int i = 0; i < 26; i++)
            {
                // Places 26 vine pieces rising 12 units over one and a half turns (3π). They
                // follow an ellipse with radius 2.35 across the blade's width and 0.7 across its
                // thickness.
                float t = i / 26f;
                float y = gy2 + t * 12f;
                float ang = t * Mathf.PI * 3f;
                float ox = Mathf.Cos(ang) * (rootW / 2f + 0.15f);
                float oz = Mathf.Sin(ang) * (bladeT / 2f + 0.15f);
                Cube(cx + ox, y, cz + oz, 0.32f, 0.55f, 0.32f, petal3, false, false, false);
                if (i % 4 == 1) Cube(cx + ox * 1.1f, y + 0.3f, cz + oz * 1.6f, 0.45f, 0.18f, 0.35f, petal, false, false, false);
                if (i % 7 == 3) Cube(cx + ox * 1.15f, y + 0.5f, cz + oz * 1.8f, 0.2f, 0.2f, 0.2f, C("ff9ab8"), false, false, false);
            }
            // つば（十字の大鍔）
            float gcX = cx, gcZ = cz;
            // The guard sits directly on the top of the blade stack.
            float cwoodY = bladeTop;
            {
                Cube(gcX, cwoodY, gcZ, 5.2f, 1.6f, 2.0f, gold, true, false, false);
                Cube(gcX, cwoodY + 0.2f, gcZ, 5.4f, 0.3f, 2.1f, gold2, false, false, false);
                Cube(gcX, cwoodY + 0.4f, gcZ, 1.4f, 1.2f, 2.3f, gem, false, true, false);
                Cube(gcX, cwoodY + 0.55f, gcZ, 0.8f, 0.8f, 2.45f, Color.white, false, true, false);
                for (int sgn = -1; sgn <= 1; sgn += 2)
                {
                    // Each arm has six blocks, running from 2.6 to 7.85 out. Each rises t² × 0.12,
                    // up to 3.0 at t = 5, so the arms curve upward toward the end gem at 8.9.
                    for (int t = 0; t < 6; t++)
                    {
                        float bx = gcX + sgn * (2.6f + t * 1.05f), by = cwoodY + 0.2f + t * t * 0.12f;
                        Cube(bx, by, gcZ, 1.15f, 1.2f - t * 0.08f, 1.5f - t * 0.08f, t % 2 == 0 ? gold : C("e3b73a"), true, false, false);
                        Cube(bx, by + 1.1f - t * 0.08f, gcZ, 1.15f, 0.18f, 1.6f - t * 0.08f, gold2, false, false, false);
                    }
                    Cube(gcX + sgn * 8.9f, cwoodY + 4.2f, gcZ, 0.9f, 0.9f, 0.9f, gem, false, true, false);
                    // 鎖
                    float a0x = gcX + sgn * 4.2f, a0y = cwoodY;
                    float b0x = gcX + sgn * 7.5f, b0y = gy2 + 0.2f;
                    for (int i = 0; i < 18; i++)
                    {
                        // i/17 makes t run from 0 to 1 inclusive, so the first and last links sit
                        // exactly on the anchors.
                        float t = i / 17f;
                        float sag = Mathf.Sin(t * Mathf.PI) * 2.2f;
                        float x = Mathf.Lerp(a0x, b0x, t);
                        // The droop equals 0.88·sin(πt)·(1-t). It is zero at both anchors and is
                        // deepest in the upper half of the chain.
                        float y = Mathf.Lerp(a0y, b0y, t) - sag * (1 - t) * 0.4f;
                        // The links alternate which axis is long, so neighbouring links read as
                        // crossed.
                        Cube(x, y, gcZ + sgn * 0.3f, i % 2 == 0 ? 0.42f : 0.18f, 0.42f, i % 2 == 0 ? 0.18f : 0.42f, C("5a5868"), false, false, false);
                    }
                }
            }
            // 鍔から垂れる赤い飾り布
            for (int i = 0; i < 7; i++)
            {
                // Places seven cloth strips. The first five are 1.9 wide, then widths narrow to
                // 1.5 and 1.1.
                float w = 1.9f - (i > 4 ? (i - 4) * 0.4f : 0);
                Cube(cx + 1.6f, cwoodY - 0.9f - i * 0.9f, cz + 1.05f, w, 0.9f, 0.08f, i % 3 == 2 ? C("a8323a") : C("c0453c"), false, false, false);
            }
            Cube(cx + 1.6f, cwoodY - 2.6f, cz + 1.1f, 0.7f, 0.7f, 0.08f, gold, false, false, false);
            // The grip starts 1.6 above the guard base, which is the guard block's height. After
            // seven 1-unit segments, gy sits at cwoodY+8.6, where the pommel is built.
            float gy = cwoodY + 1.6f;
            for (int i = 0; i < 7; i++, gy += 1f)
            {
                Cube(gcX, gy, gcZ, 1.25f, 1.0f, 1.25f, i % 2 == 0 ? wood : wood2, true, false, false);
                Cube(gcX, gy + 0.35f, gcZ, 1.32f, 0.22f, 1.32f, i % 2 == 0 ? wood2 : wood, false, false, false);
                // Gold bands go on grip segments 0, 3 and 6.
                if (i == 0 || i == 3 || i == 6) Cube(gcX, gy + 0.1f, gcZ, 1.45f, 0.3f, 1.45f, gold, false, false, false);
            }
            Cube(gcX, gy, gcZ, 2.4f, 2.0f, 2.4f, gold, true, false, false);
            Cube(gcX, gy + 0.25f, gcZ, 2.55f, 0.35f, 2.55f, gold2, false, false, false);
            // Two crossed bars form the pommel gem.
            Cube(gcX, gy + 0.6f, gcZ, 2.62f, 1f, 1f, gem, false, true, false);
            Cube(gcX, gy + 0.6f, gcZ, 1f, 1f, 2.62f, gem, false, true, false);
            Cube(gcX, gy + 2f, gcZ, 1.2f, 0.6f, 1.2f, gold, false, false, false);
            Cube(gcX, gy + 2.6f, gcZ, 0.5f, 0.7f, 0.5f, gold2, false, false, false);
            heroK = 1f;
            HeroCracks(cx, gy2, cz);
            HeroCrater(cx, gy2, cz);
        }
        void HeroCrater(float x, float g, float z)
        {
            // 剣の衝撃で生まれたすり鉢: 土の縁と、斜めに刺さった小剣が散らばる
            var rnd = new System.Random(7771);
            // Seed 7771 is used here. The same R is also passed into HeroSmallSword, so changing
            // how many values it draws shifts every later sword.
            float R() { return (float)rnd.NextDouble(); }
            Color bowl = C("6b5338");
            Color rimDark = C("5a5868");
            Color gold = C("d9a92e"), gold2 = C("a87a1c");
            Color soil = C("2e2822"), soil2 = C("3c342c");
            Color rock = C("8a8478"), rock2 = C("6e685e");
            // すり鉢の底に散る土
            for (int i = 0; i < 70; i++)
            {
                float a = R() * Mathf.PI * 2;
                // The square root pushes samples outward across radius 3 to 17, so the soil
                // patches do not bunch near the centre.
                float rr = 3f + Mathf.Sqrt(R()) * 14f;
                float wdth = 1.2f + R() * 2.4f;
                Cube(x + Mathf.Cos(a) * rr, g + 0.01f, z + Mathf.Sin(a) * rr, wdth, 0.05f, wdth * (0.6f + R() * 0.8f), R() < 0.5f ? soil : soil2, false, false, false);
            }
            // Builds rim rings from radius 17 out toward 23 in steps of 1.2. depth follows a sine
            // of the ring's position, so the rim is lowest at 17 and highest near 20.
            for (float rr = 17f; rr <= 23f; rr += 1.2f)
            {
                float depth = Mathf.Sin((rr - 17f) / 6f * Mathf.PI);
                // Block count is the circumference divided by 1.25, rounded up, so the 1.5-wide
                // blocks overlap. At radius 17 this gives 2π·17/1.25 = 85.45, rounded up to 86.
                int nn = Mathf.CeilToInt(2 * Mathf.PI * rr / 1.25f);
                for (int i = 0; i < nn; i++)
                {
                    // Each ring is rotated by rr × 0.37 so block seams do not line up between
                    // rings.
                    float a = i / (float)nn * Mathf.PI * 2 + rr * 0.37f;
                    float h = (0.35f + 1.5f * depth) * (0.75f + R() * 0.5f);
                    float fx = x + Mathf.Cos(a) * rr, fz = z + Mathf.Sin(a) * rr;
                    Cube(fx, g - 0.2f, fz, 1.5f, h, 1.5f, i % 3 == 0 ? rimDark : bowl, false, false, false);
                    Cube(fx, g - 0.2f + h, fz, 1.5f, 0.22f, 1.5f, i % 2 == 0 ? gold : gold2, false, false, false);
                }
            }
            // 土塊
            for (int i = 0; i < 26; i++)
            {
                float a = R() * Mathf.PI * 2;
                // The clods are placed 0.6 above ground, at radius 17 to 26, spreading over and
                // beyond the rim.
                float rr = 17f + R() * 9f;
                float hh = 0.6f + R() * 1.1f;
                Cube(x + Mathf.Cos(a) * rr, g + 0.6f, z + Mathf.Sin(a) * rr, hh, hh * 0.8f, hh, R() < 0.4f ? rock2 : rock, false, false, false);
            }
            // 小剣×18: 斜めに土へ刺さる
            for (int i = 0; i < 18; i++)
            {
                // Spreads 18 small swords evenly around the circle, with ±0.15 rad jitter, at
                // radius 7 to 17.
                float a = i / 18f * 2f * Mathf.PI + (R() - 0.5f) * 0.3f;
                float rr = 7f + R() * 10f;
                float bx = x + Mathf.Cos(a) * rr, bz = z + Mathf.Sin(a) * rr;
                HeroSmallSword(bx, g, bz, R, i);
            }
        }
        /// <summary>
        /// The blade colour follows k mod 4, and the guard colour follows (k/2) mod 4, so
        /// consecutive pairs share a guard. R is drawn in a fixed order: length, tilt, angle, axis,
        /// width, then one draw for the guard width.
        /// </summary>
        void HeroSmallSword(float bx, float g, float bz, System.Func<float> R, int k)
        {
            Color[] blades = { C("e8eefa"), C("fff4c8"), C("ffffff"), C("c9a0ff") };
            Color[] guards = { C("d9a92e"), C("5a5868"), C("a87a1c"), C("6b4430") };
            Color bl = blades[k % blades.Length], gr = guards[(k / 2) % guards.Length];
            float length = 2.4f + R() * 1.8f;
            float tilt = 0.12f + R() * 0.35f;
            float a = R() * Mathf.PI * 2;
            // Every unit of rise moves the sword tilt units sideways. Tilt runs from 0.12 to 0.47,
            // so the lean is roughly 7 to 25 degrees from vertical.
            float cosA = Mathf.Cos(a) * tilt, sinA = Mathf.Sin(a) * tilt;
            bool alongX0 = R() < 0.5f;
            float bw = 0.34f + R() * 0.12f, bth = 0.12f;
            // The segment count is length/0.24 rounded up. A length of 3.0, for example, gives
            // 12.5, rounded up to 13. The first two segments are narrower and form the tip.
            int segs = Mathf.CeilToInt(length / 0.24f);
            for (int n = 0; n < segs; n++)
            {
                float t = n * 0.24f;
                float w = n < 2 ? bw * 0.6f : bw;
                Cube(bx + cosA * t, g - 0.15f + t, bz + sinA * t, alongX0 ? w : bth, 0.26f, alongX0 ? bth : w,
                    (n % 2 == 0) ? bl : Color.Lerp(bl, Color.white, 0.12f), false, false, false);
            }
            // つば
            float toff = length;
            float tx = bx + cosA * toff, tz = bz + sinA * toff;
            float ty = g - 0.15f + toff;
            // The guard's long side lies on the same axis as the blade's width.
            Cube(tx, ty, tz, alongX0 ? 1.0f + R() * 0.3f : 0.2f, 0.18f, alongX0 ? 0.2f : 1.0f + R() * 0.3f,
                gr, false, false, false);
            // 柄
            for (int i = 0; i < 3; i++)
            {
                // The three grip pieces and the pommel continue along the same tilted line above
                // the guard.
                Cube(tx + cosA * (0.18f + i * 0.2f), ty + 0.18f + i * 0.2f, tz + sinA * (0.18f + i * 0.2f),
                    0.16f, 0.21f, 0.16f, i % 2 == 0 ? C("4a3424") : C("6b4430"), false, false, false);
            }
            Cube(tx + cosA * 0.8f, ty + 0.78f, tz + sinA * 0.8f, 0.26f, 0.24f, 0.26f, gr, false, false, false);
            // たまに小さく光る
            if (k % 3 == 0) Cube(tx, ty + 0.02f, tz, 0.14f, 0.14f, 0.14f, C("63e6ff"), false, true, false);
            // 根元の土
            Cube(bx, g - 0.1f, bz, 0.9f, 0.22f, 0.9f, C("5a4630"), false, false, false);
        }
        void HeroCracks(float x, float g, float z)
        {
            // 剣の衝突で割れた地面の亀裂: 11本が核から外へジグザグに伸び、
            // 途中で一度だけ弱まる分岐を出す。亀裂の底は淡く光る
            var rnd = new System.Random(4321);
            float R() { return (float)rnd.NextDouble(); }
            Color crack = C("2a2420"), crack2 = C("3a332c"), ener = C("63e6ff"), grow = C("ffd84a");
            for (int b = 0; b < 11; b++)
            {
                // 核から放射方向へ──周辺へ広がっていく割れ目
                float a = b / 11f * Mathf.PI * 2 + R() * 0.3f;
                float rr = 5.5f;
                float w = 1f;
                float cx0 = x + Mathf.Cos(a) * rr, cz0 = z + Mathf.Sin(a) * rr;
                bool branched = false;
                // The limit is drawn again on every test, so a crack stops somewhere between 24
                // and 30. rr is recomputed from the centre after each step.
                while (rr < 24 + R() * 6)
                {
                    // Each 1.1 step turns by up to ±0.175 rad. Each piece is centred between the
                    // old point and the new one.
                    a += (R() - 0.5f) * 0.35f;
                    float step = 1.1f;
                    float nx = cx0 + Mathf.Cos(a) * step, nz = cz0 + Mathf.Sin(a) * step;
                    float midx = (cx0 + nx) * 0.5f, midz = (cz0 + nz) * 0.5f;
                    Cube(midx, g - 0.05f, midz, w + 0.25f, 0.12f, w + 0.25f, (b % 2 == 0) ? crack : crack2, false, false, false);
                    Cube(midx, g - 0.04f, midz, w * 0.45f, 0.13f, w * 0.45f, R() < 0.5f ? ener : grow, false, true, false);
                    cx0 = nx; cz0 = nz;
                    rr = Vector2.Distance(new Vector2(cx0, cz0), new Vector2(x, z));
                    // Width shrinks by 0.035 per step, with a floor of 0.3. Starting from 1, it
                    // reaches the floor after 20 steps.
                    w = Mathf.Max(0.3f, w - 0.035f);
                    // A crack branches at most once, only beyond radius 12, with a 25% chance per
                    // step. The branch turns ±0.7 rad and runs six one-unit steps, narrowing as it
                    // goes.
                    if (!branched && rr > 12f && R() < 0.25f)
                    {
                        branched = true;
                        float ba = a + (R() < 0.5f ? 0.7f : -0.7f);
                        float bx = cx0, bz = cz0; float bw = w * 0.8f;
                        for (int k = 0; k < 6; k++)
                        {
                            ba += (R() - 0.5f) * 0.4f;
                            float bnx = bx + Mathf.Cos(ba) * 1.0f, bnz = bz + Mathf.Sin(ba) * 1.0f;
                            Cube((bx + bnx) * 0.5f, g - 0.05f, (bz + bnz) * 0.5f, bw + 0.2f, 0.12f, bw + 0.2f, crack2, false, false, false);
                            Cube((bx + bnx) * 0.5f, g - 0.04f, (bz + bnz) * 0.5f, bw * 0.4f, 0.13f, bw * 0.4f, ener, false, true, false);
                            bx = bnx; bz = bnz; bw = Mathf.Max(0.25f, bw - 0.05f);
                        }
                    }
                }
            }
            // 外周に輪状に散ったエネルギーの粒
            for (int k = 0; k < 96; k++)
            {
                // Places 96 glow tiles on a ring of radius 19. Every other angle adds one at 21.5,
                // and every twelfth adds a white tile at 20.25, eight in all.
                float a = k / 96f * Mathf.PI * 2;
                Cube(x + Mathf.Cos(a) * 19, g - 0.04f, z + Mathf.Sin(a) * 19, 0.9f, 0.12f, 0.9f, ener, false, true, false);
                if (k % 2 == 0) Cube(x + Mathf.Cos(a) * 21.5f, g - 0.04f, z + Mathf.Sin(a) * 21.5f, 0.6f, 0.12f, 0.6f, grow, false, true, false);
                if (k % 12 == 0) Cube(x + Mathf.Cos(a) * 20.25f, g - 0.03f, z + Mathf.Sin(a) * 20.25f, 1.4f, 0.14f, 1.4f, Color.white, false, true, false);
            }
            // 宙に浮かぶ岩塊: 底面が淡く光る
            for (int k = 0; k < 14; k++)
            {
                // Places 14 floating rocks at radius 9 to 18 and 2.5 to 9.5 above ground. Each has
                // a glowing underside and a top slab.
                float a = k / 14f * Mathf.PI * 2 + R();
                float rr = 9f + R() * 9f;
                float eh = 2.5f + R() * 7f;
                float eb = 0.8f + R() * 1.6f;
                float ex = x + Mathf.Cos(a) * rr, ez = z + Mathf.Sin(a) * rr;
                Cube(ex, g + eh, ez, eb, eb * 0.7f, eb * 0.9f, k % 2 == 0 ? C("8a8478") : C("6e685e"), false, false, false);
                Cube(ex, g + eh - 0.12f, ez, eb * 0.6f, 0.12f, eb * 0.6f, ener, false, true, false);
                Cube(ex, g + eh + eb * 0.7f, ez, eb * 0.8f, 0.15f, eb * 0.7f, C("ffffff"), false, false, false);
            }
        }
        // ---- 巨剣: 大地に斜めに突き立つ長剣 ----
        void GiantSword(float x, float g, float z, float s, bool alongX, float lean)
        {
            // lean の符号で傾く向きが反転する
            float tan = Mathf.Tan(16f * Mathf.Deg2Rad) * lean;
            Color blade = C("dde4ee"), bev = C("eef3fa"), steel = C("7c879c");
            Color gold = C("d4a72c"), gold2 = C("a87a1c"), wood = C("4a3424"), gem = C("63e6ff");
            // When alongX is false, Part swaps the local x and z offsets and sizes. The lean is
            // therefore always applied along the local x axis.
            void Part(float lx, float ly, float lz, float sx, float sy, float sz, Color col, bool solid, bool glow)
            {
                float off = (ly - g) * tan;
                if (alongX) Cube(x + lx + off, ly, z + lz, sx, sy, sz, col, solid, glow, false);
                else Cube(x + lz, ly, z + lx + off, sz, sy, sx, col, solid, glow, false);
            }
            float bw = 1.0f * s, bh = 3.2f * s, bevP = 0.9f * s;
            // The blade has 24 segments, each bw = s tall, starting 1.5 below ground. With s = 1
            // it spans g-1.5 to g+22.5.
            int span = Mathf.RoundToInt(24f);
            float oy = g - 1.5f;
            // 根元を囲む岩
            for (int i = 0; i < 7; i++)
            {
                // The ring rocks call Cube directly, so they neither lean nor rotate with alongX.
                float aa = i / 7f * 2f * Mathf.PI;
                Cube(x + Mathf.Cos(aa) * 3.2f * s, g, z + Mathf.Sin(aa) * 3.2f * s, 1.2f * s, 0.5f + (i % 3) * 0.3f, 1.1f * s, C("7a7268"), false, false, false);
            }
            // 刀身の各区画（先端は地中）
            for (int t = 0; t < span; t++)
            {
                // Tip segments 0 to 2 use 0.55, 0.70 and 0.85 of the full width, and the first
                // four fade from gold2 toward the blade colour. Only segments below 10 pass true
                // for the flag Part calls solid.
                float H = (t < 3) ? bh * (0.55f + t * 0.15f) : bh;
                Color c1 = (t < 4) ? Color.Lerp(gold2, blade, t / 4f) : blade;
                Part(0, oy, 0, bevP, bw, H, c1, t < 10, false);
                Part(0, oy, H / 2f - 0.12f, bevP * 0.6f, bw, 0.25f, bev, false, false);
                Part(0, oy, -H / 2f + 0.12f, bevP * 0.6f, bw, 0.25f, bev, false, false);
                // 鏡骨
                if (t > 2) Part(0, oy, 0, bevP + 0.08f, bw, 0.35f * s, steel, false, false);
                // 青い宝珠
                if (t > 4 && t % 5 == 0)
                {
                    // Gems appear at t = 5, 10, 15 and 20.
                    Part(0, oy + 0.3f, 0, bevP + 0.12f, 0.35f, 0.5f * s, gem, false, true);
                }
                oy += bw;
            }
            // つば
            Part(0, oy, 0, 1.6f * s, 1.3f * s, 11f * s, gold, true, false);
            Part(0, oy + 0.2f, 5.6f * s, 1.8f * s, 1.8f * s, 1.2f * s, gold, false, false);
            Part(0, oy + 0.2f, -5.6f * s, 1.8f * s, 1.8f * s, 1.2f * s, gold, false, false);
            Part(0, oy + 0.3f, 0, 1.7f * s, 0.7f * s, 0.8f * s, gem, false, true);
            oy += 1.3f * s;
            // 柄
            for (int t = 0; t < 5; t++)
            {
                Part(0, oy, 0, 1.1f * s, bw, 1.1f * s, t % 2 == 0 ? wood : C("7a5236"), false, false);
                oy += bw;
            }
            Part(0, oy, 0, 2.0f * s, 1.8f * s, 2.0f * s, gold, false, false);
            Part(0, oy + 0.5f * s, 0, 2.1f * s, 0.8f * s, 0.8f * s, gem, false, true);
        }
        void GiantSkeleton(float x, float g, float z, float s, bool alongX, bool desert)
        {
            // 大地に横たわる巨大な骨格。背骨はゆるく弧を描き、肋骨が両側に立ち上がる。
            Color bone = C("efe6cf"), bone2 = C("d9cdb0"), dark = C("2a2228");
            // Bone maps local axes the same way as GiantSword's Part, but without any lean.
            void Bone(float lx, float ly, float lz, float sx, float sy, float sz, Color col, bool solid)
            {
                if (alongX) Cube(x + lx, ly, z + lz, sx, sy, sz, col, solid, false, false);
                else Cube(x + lz, ly, z + lx, sz, sy, sx, col, solid, false, false);
            }
            int spine = 15;
            float seg = 2.3f * s;
            // The 15 vertebrae, spaced 2.3s apart, start at o = -17.25s. The last one is at
            // 14.95s. A sine arch lifts the middle ones by up to 1.4s.
            float o = -spine * seg / 2f;
            for (int i = 0; i < spine; i++)
            {
                float px = o + i * seg;
                float py = g + 0.6f + Mathf.Sin(i / (float)(spine - 1) * Mathf.PI) * 1.4f * s;
                Bone(px, py, 0, 1.6f * s, 1.3f * s, 1.3f * s, i % 2 == 0 ? bone : bone2, true);
                Bone(px, py + 1.2f * s, 0, 0.5f * s, 1.0f * s, 0.5f * s, bone2, false);
                if (i >= 3 && i <= 10)
                {
                    // 畝状に立ち上がる肋骨
                    float r = (5.2f - Mathf.Abs(i - 6.5f) * 0.45f) * s;
                    for (int sd = -1; sd <= 1; sd += 2)
                    {
                        for (int j = 0; j < 7; j++)
                        {
                            float q = j / 6f;
                            float rr = sd * (0.9f + Mathf.Sin(q * Mathf.PI * 0.6f) * r);
                            // The rib rises and then falls: at q = 1, h = 4.2s × 0.454 - 5.5s ≈
                            // -3.59s. The Max keeps rib pieces no lower than 0.3 below ground.
                            float h = 4.2f * s * Mathf.Sin(q * Mathf.PI * 0.85f) - q * q * 5.5f * s;
                            float hh = Mathf.Max(g - 0.3f, py + 0.6f + h);
                            Bone(px, hh, rr, 0.55f * s, 0.9f * s, 0.75f * s, j % 2 == 0 ? bone : bone2, j < 2);
                        }
                    }
                }
            }
            // 頭蓋
            float hx = o + spine * seg + 3.2f * s;
            Bone(hx, g, 0, 6f * s, 4.2f * s, 5f * s, bone, true);
            Bone(hx + 3.6f * s, g, 0, 3.4f * s, 2.4f * s, 3.6f * s, bone2, true);
            Bone(hx + 3.2f * s, g - 0.2f, 0, 4f * s, 0.9f * s, 3.4f * s, bone2, true);
            // 眼窩
            for (int sd = -1; sd <= 1; sd += 2)
            {
                Bone(hx + 1.6f * s, g + 2.2f * s, sd * 1.4f * s, 1.3f * s, 1.3f * s, 1.2f * s, dark, false);
                Bone(hx + 4.6f * s, g + 1.7f * s, sd * 0.8f * s, 0.6f * s, 0.6f * s, 0.6f * s, dark, false);
                // 歯
                for (int j = 0; j < 4; j++)
                    Bone(hx + 4.4f * s - j * 0.9f * s, g + 0.7f * s, sd * 1.5f * s, 0.4f * s, 0.7f * s, 0.4f * s, Color.white, false);
                // 頭蓋から上へ反る骨の列
                for (int j = 0; j < 6; j++)
                    Bone(hx - 1.6f * s - j * 0.9f * s, g + 4f * s + j * 0.9f * s - j * j * 0.12f * s, sd * (2f + j * 0.5f) * s, 0.9f * s, 0.9f * s, 0.9f * s, j % 2 == 0 ? bone2 : bone, false);
            }
            // 尾椎（ゆるい弧）
            for (int i = 0; i < 9; i++)
            {
                // The tail runs backward from o in steps of 1.9s. It shrinks with each bone and
                // wiggles sideways by sin(0.6i) × 1.6s.
                float px = o - (i + 1) * 1.9f * s;
                float pz = Mathf.Sin(i * 0.6f) * 1.6f * s;
                Bone(px, g + 0.1f, pz, 1.3f * s - i * 0.1f * s, 1.1f * s - i * 0.08f * s, 1.1f * s - i * 0.08f * s, i % 2 == 0 ? bone : bone2, i < 3);
            }
            // 大腿骨
            Bone(o + 4f * s, g, 7.5f * s, 7f * s, 1f * s, 1.1f * s, bone2, true);
            Bone(o + 12f * s, g, -7f * s, 1.1f * s, 1f * s, 6.5f * s, bone2, true);
            if (desert)
            {
                // 砂丘に半ば埋もれる
                for (int i = 0; i < 6; i++)
                    Bone(o + i * 5f * s, g, (i % 2 == 0 ? 2.5f : -2.8f) * s, 3f * s, 0.6f, 2.4f * s, C("e2c08f"), false);
            }
        }
    }
}
