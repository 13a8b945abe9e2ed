/*
 * Builds the props, houses and decorations of two kinds of settlement: villages (BuildVillage) and
 * camps (BuildCamp). Each builder takes a Settlement and places pieces on rings around its centre
 * s.c, using s.front for the entrance side and a hash of the rounded centre for per-house
 * variation. The helpers are Crate, Tent, StepRoof, DoorAndWindows and the house types, and each
 * one stacks Cube calls. DoorAndWindows and Tent call FrontAxis to turn a facing vector into one
 * axis and sign. StepRoof and Tent change the shared cubeBottoms flag while they draw, then put
 * its old value back.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        void BuildVillage(Settlement s)
        {
            // Swamp villages use a fixed g of 2 instead of s.g. StiltHut also uses 2 as the height
            // where its walkway ends.
            float g = s.style == SettleStyle.Swamp ? 2f : s.g;
            Vector2 c = s.c;
            // rt is s.front turned a quarter turn, so moving along rt goes sideways past the
            // entrance.
            Vector2 rt = new Vector2(-s.front.y, s.front.x);   // 入口の向きの直交軸
            // Every per-house choice below comes from bits of rs, and rs depends only on the
            // rounded centre and this constant. Each bit and two-bit field read from it is taken
            // from this single value.
            uint rs = Hash(Mathf.RoundToInt(c.x), Mathf.RoundToInt(c.y), 91);

            // 中央広場
            Color pl, pl2;
            // Picks the two alternating plaza tile colours for each style. Forest's second tile is
            // plain white, and Swamp falls to the default pair.
            switch (s.style)
            {
                case SettleStyle.Desert: pl = C("e0c89a"); pl2 = C("d4b884"); break;
                case SettleStyle.Ice: pl = C("a8aeb8"); pl2 = C("98a0aa"); break;
                case SettleStyle.Ruins: pl = C("341626"); pl2 = C("28111f"); break;
                case SettleStyle.Forest: pl = C("8a7860"); pl2 = Color.white; break;
                default: pl = C("cfc8b2"); pl2 = C("bab3a0"); break;
            }
            // pr is the plaza radius, and the lamps, stalls and crates below are all placed from
            // it.
            float pr = s.style == SettleStyle.Swamp ? 12f : 13f;
            // Tiles sit on a 3-unit grid starting at -pr, so with pr = 13 the coordinates run -13,
            // -10, … 11. The grid is not symmetric about the centre.
            for (float x = -pr; x <= pr; x += 3f)
                for (float z = -pr; z <= pr; z += 3f)
                {
                    // Keeps only the grid points inside the plaza circle.
                    if (x * x + z * z > pr * pr) continue;
                    // Makes a checkerboard from the rounded grid indices. C# % gives -1 for
                    // negative odd sums, but even sums still give 0, so the pattern holds on both
                    // sides of the centre.
                    bool alt = ((int)Mathf.Round(x / 3f) + (int)Mathf.Round(z / 3f)) % 2 == 0;
                    Cube(c.x + x, g - 0.02f, c.y + z, 3f, 0.08f, 3f, alt ? pl : pl2, false, false, false);
                }

            // 広場の中心の飾り
            VillageCenterpiece(s, c, g);

            // 外灯
            for (int i = 0; i < 6; i++)
            {
                // Six lamps, 60° apart, offset by 0.4 rad, placed on a ring 1.5 beyond the plaza
                // edge.
                float da = i * Mathf.PI / 3f + 0.4f;
                Vector2 lp = c + new Vector2(Mathf.Cos(da), Mathf.Sin(da)) * (pr + 1.5f);
                // Skips a lamp whose direction lies within about 32° of s.front (dot > 0.85, if
                // s.front is a unit vector), so the entrance stays clear.
                if (Vector2.Dot((lp - c).normalized, s.front) > 0.85f) continue;   // 入口は空ける
                Lamp(lp.x, g, lp.y);
            }

            // 住人の家（広場を囲んで様式ごとに）
            int n = s.style == SettleStyle.Swamp ? 8 : 9;
            // Houses sit at radius fr, or 4 further out when bit i of rs is set. For a non-swamp
            // village that gives 25 or 29.
            float fr = s.style == SettleStyle.Swamp ? 26f : 25f;
            float a0 = Mathf.Atan2(s.front.y, s.front.x);
            for (int i = 0; i < n; i++)
            {
                // Divides the circle into n+1 slots and starts at slot 1, so slot 0, which points
                // along s.front, stays empty as the entrance. For n = 9 the houses sit at 36°,
                // 72°, … 324° from the front.
                float da = a0 + Mathf.PI * 2f * (i + 1) / (n + 1);
                Vector2 hp = c + new Vector2(Mathf.Cos(da), Mathf.Sin(da)) * (fr + (float)((rs >> i) & 1u) * 4f);
                // The desert market ring is centred 22 along rt. Any house within 16 of that point
                // is dropped, so a desert village can have fewer than nine houses.
                if (s.style == SettleStyle.Desert && Vector2.Distance(hp, c + rt * 22f) < 16f) continue; // 市場の場所は空ける
                Vector2 face = (c - hp).normalized;
                // v takes two bits of rs (0–3), and each house type uses it to pick colour or
                // shape. House i reads bits 2i and 2i+1.
                int v = (int)((rs >> (i * 2)) & 3u);
                switch (s.style)
                {
                    // Stilt huts also get the plaza centre, because they build a walkway back to
                    // it.
                    case SettleStyle.Swamp: StiltHut(hp, face, v, c); break;
                    case SettleStyle.Desert: AdobeHouse(hp.x, g, hp.y, face, v); break;
                    case SettleStyle.Ice: Chalet(hp.x, g, hp.y, face, v); break;
                    case SettleStyle.Forest: LogCabin(hp.x, g, hp.y, face, v); break;
                    case SettleStyle.Ruins: RuinHouse(hp.x, g, hp.y, face, v); break;
                }
            }

            // 入口脇の露店
            Color[] aw = s.style == SettleStyle.Desert
                ? new[] { C("d8442a"), C("f2e6d0"), C("e0a020") }
                : s.style == SettleStyle.Ice ? new[] { C("d2122e"), C("2f7fb5"), C("f2e6d0") }
                : s.style == SettleStyle.Ruins ? new[] { C("30314a"), C("341626"), C("2f7fb5") }
                : new[] { C("30314a"), C("8a1630"), C("5a2a6a") };
            // Two stalls flank the entrance, pr+5 out along s.front and 8 to each side. i = -1
            // uses aw[0] and i = 1 uses aw[1]. Swamp villages get none.
            if (s.style != SettleStyle.Swamp)
                for (int i = -1; i <= 1; i += 2)
                {
                    Vector2 sp = c + s.front * (pr + 5f) + rt * i * 8f;
                    Stall(sp.x, g, sp.y, aw[(i + 1) / 2]);
                }

            // 様式ならではの装飾
            switch (s.style)
            {
                // The desert market is a ring of seven palms (radius 11) and ten sacks (radius
                // 9.5) around pc, the same point the house loop keeps clear.
                case SettleStyle.Desert:
                    Vector2 pc = c + rt * 22f;     // 市場のヤシの輪
                    for (int i = 0; i < 7; i++)
                    {
                        float a = i * Mathf.PI * 2f / 7f;
                        Vector2 tp = pc + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 11f;
                        // Scales cycle 0.9, 1.05, 1.2. Heights outside the plaza come from SettleG
                        // at each point instead of the flat g.
                        Palm(tp.x, SettleG(tp.x, tp.y), tp.y, 0.9f + i % 3 * 0.15f);
                    }
                    for (int i = 0; i < 10; i++)   // 日陰に置いた交易の麻袋
                    {
                        float a = i * Mathf.PI / 5f;
                        Vector2 bp = pc + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 9.5f;
                        Cube(bp.x, SettleG(bp.x, bp.y) - 0.1f, bp.y, 1f, 0.3f, 1f, C("a2806a"), false, false, false);
                    }
                    break;
                // Ten pines on a ring 2 inside s.r. Any pine within the 0.8 dot cone around
                // s.front is skipped to keep the entrance open.
                case SettleStyle.Ice:
                    for (int i = 0; i < 10; i++)   // 外周の雪をかぶった針葉樹（入口は空ける）
                    {
                        float da = i * Mathf.PI / 5f + 0.2f;
                        Vector2 ip = c + new Vector2(Mathf.Cos(da), Mathf.Sin(da)) * (s.r - 2f);
                        if (Vector2.Dot((ip - c).normalized, s.front) > 0.8f) continue;
                        Pine(ip.x, SettleG(ip.x, ip.y), ip.y, 0.9f, C("d6e4f0"), C("f4f9ff"), true);
                    }
                    break;
                // Same ring scheme as the Ice case, 1 inside s.r.
                case SettleStyle.Forest:
                    for (int i = 0; i < 10; i++)   // 外周の大樹（入口は空ける）
                    {
                        float da = i * Mathf.PI / 5f + 0.3f;
                        Vector2 tp = c + new Vector2(Mathf.Cos(da), Mathf.Sin(da)) * (s.r - 1f);
                        if (Vector2.Dot((tp - c).normalized, s.front) > 0.8f) continue;
                        Oak(tp.x, SettleG(tp.x, tp.y), tp.y, 1.1f, C("2c7a47"), C("9affae"));
                    }
                    break;
                // Eight columns 3 inside s.r. Heights cycle 3, 5.2 and 7.4 by i % 3.
                case SettleStyle.Ruins:
                    for (int i = 0; i < 8; i++)    // 外周に折れた柱
                    {
                        float da = i * Mathf.PI / 4f + 0.2f;
                        Vector2 rp = c + new Vector2(Mathf.Cos(da), Mathf.Sin(da)) * (s.r - 3f);
                        if (Vector2.Dot((rp - c).normalized, s.front) > 0.8f) continue;
                        BrokenColumn(rp.x, SettleG(rp.x, rp.y), rp.y, 3f + i % 3 * 2.2f);
                    }
                    break;
                // Willows stand 4 outside s.r and are not skipped at the entrance, so all eight
                // are always placed.
                case SettleStyle.Swamp:
                    for (int i = 0; i < 8; i++)    // 外周を取り巻く柳
                    {
                        float da = i * Mathf.PI / 4f + 0.35f;
                        Vector2 wp = c + new Vector2(Mathf.Cos(da), Mathf.Sin(da)) * (s.r + 4f);
                        Willow(wp.x, SettleG(wp.x, wp.y), wp.y, 0.9f, C("3d6b29"), C("a6d13a"));
                    }
                    break;
            }

            // 広場まわりの樽と木箱
            for (int i = 0; i < 6; i++)
            {
                // Steps of 1.05 rad put six barrels and crates about 60° apart, 3.5 beyond the
                // plaza edge. They alternate barrel and crate.
                float da = i * 1.05f + 0.7f;
                Vector2 hp = c + new Vector2(Mathf.Cos(da), Mathf.Sin(da)) * (pr + 3.5f);
                if (s.style == SettleStyle.Swamp) continue;   // 沼地には置かない
                Crate(hp.x, g, hp.y, (i % 2) == 0);
            }
        }

        // 集落の中心だけが持つもの
        void VillageCenterpiece(Settlement s, Vector2 c, float g)
        {
            // Each style gets its own centrepiece, and Ice and the remaining styles share the
            // default branch.
            switch (s.style)
            {
                case SettleStyle.Desert:   // 石の輪＋水場＋日除けの帆
                    // Twelve stones 30° apart on a 1.8 ring surround the central water block.
                    for (int i = 0; i < 12; i++)
                    {
                        float a = i * Mathf.PI / 6f;
                        Cube(c.x + Mathf.Cos(a) * 1.8f, g, c.y + Mathf.Sin(a) * 1.8f, 0.9f, 1f, 0.9f, C("d8b886"), true, false, false);
                    }
                    Cube(c.x, g, c.y, 2.6f, 0.5f, 2.6f, C("a8c6d8"), false, false, false);
                    // The two posts stand on opposite diagonal corners, and they are 3.2 tall so
                    // the canopy rests on their tops at g + 3.2.
                    foreach (Vector2 l in new[] { new Vector2(-1.9f, -1.9f), new Vector2(1.9f, 1.9f) })
                        Cube(c.x + l.x, g, c.y + l.y, 0.25f, 3.2f, 0.25f, C("8a6040"), true, false, false);
                    Cube(c.x, g + 3.2f, c.y, 4.6f, 0.15f, 4.6f, C("d8442a"), false, false, false);
                    break;
                case SettleStyle.Ruins:    // 石碑と青く光る紋
                    // The plinth is 0.6 tall, so the 5-tall pillar starts at g + 0.6 and the cap
                    // sits at its top, g + 5.6.
                    Cube(c.x, g, c.y, 2.4f, 0.6f, 2.4f, C("30314a"), true, false, false);
                    Cube(c.x, g + 0.6f, c.y, 1.2f, 5f, 1.2f, C("341626"), true, false, false);
                    Cube(c.x, g + 5.6f, c.y, 0.8f, 0.8f, 0.8f, C("30314a"), true, false, false);
                    // The glowing marks sit at z ± 0.62, just past the pillar's half-depth of 0.6,
                    // so they show on both faces.
                    Cube(c.x, g + 2.5f, c.y - 0.62f, 0.5f, 0.9f, 0.05f, C("63e6ff"), false, true, false);
                    Cube(c.x, g + 2.5f, c.y + 0.62f, 0.5f, 0.9f, 0.05f, C("63e6ff"), false, true, false);
                    break;
                case SettleStyle.Swamp:    // 光る実をつけた古木
                    // The trunk is 4.5 tall, and the crown rests on top of it. Four glowing fruits
                    // hang 0.9 out on each axis at g + 3.4.
                    Cube(c.x, g, c.y, 1f, 4.5f, 1f, C("5a4030"), true, false, false);
                    Cube(c.x, g + 4.5f, c.y, 1.6f, 0.5f, 1.6f, C("4a3424"), true, false, false);
                    foreach (Vector2 o in new[] { new Vector2(0.9f, 0f), new Vector2(-0.9f, 0f), new Vector2(0f, 0.9f), new Vector2(0f, -0.9f) })
                        Cube(c.x + o.x, g + 3.4f, c.y + o.y, 0.4f, 0.5f, 0.4f, C("9aff7a"), false, true, true);
                    break;
                default:   // 石の輪と屋根付きの台（石 / 氷）
                    // Ice uses a paler stone. Odd-numbered stones of the ten-stone ring are shaded
                    // 10% toward black.
                    Color cc = s.style == SettleStyle.Ice ? C("9aa0aa") : C("8a8478");
                    for (int i = 0; i < 10; i++)
                    {
                        float a = i * Mathf.PI / 5f;
                        Cube(c.x + Mathf.Cos(a) * 1.4f, g, c.y + Mathf.Sin(a) * 1.4f, 0.75f, 0.9f, 0.75f,
                             i % 2 == 0 ? cc : Color.Lerp(cc, Color.black, 0.1f), true, false, false);
                    }
                    Cube(c.x, g, c.y, 2f, 0.4f, 2f, C("c4cad4"), false, false, false);
                    // The posts start at g + 0.9 and are 2 tall, so their tops meet the roof slab
                    // at g + 2.9.
                    foreach (Vector2 l in new[] { new Vector2(-1.4f, 0f), new Vector2(1.4f, 0f) })
                        Cube(c.x + l.x, g + 0.9f, c.y + l.y, 0.22f, 2f, 0.22f, C("d6dae0"), true, false, false);
                    Cube(c.x, g + 2.9f, c.y, 3.6f, 0.3f, 2f, s.style == SettleStyle.Ice ? C("f2f6fa") : C("c4cad4"), false, false, false);
                    Cube(c.x, g + 2.2f, c.y, 2.6f, 0.15f, 0.15f, C("f0c020"), false, false, false);
                    break;
            }
        }

        // 樽と木箱
        void Crate(float x, float g, float z, bool barrel)
        {
            // A barrel is a 1.1-tall body with two wider hoops at 0.25 and 0.8. A crate is a box
            // with a smaller offset box stacked on its top at g + 1.
            if (barrel)
            {
                Cube(x, g, z, 0.9f, 1.1f, 0.9f, C("5a3818"), true, false, false);
                Cube(x, g + 0.25f, z, 0.95f, 0.08f, 0.95f, C("8a6040"), false, false, false);
                Cube(x, g + 0.8f, z, 0.95f, 0.08f, 0.95f, C("8a6040"), false, false, false);
            }
            else
            {
                Cube(x, g, z, 1.1f, 1f, 1.1f, C("a87a50"), true, false, false);
                Cube(x + 0.3f, g + 1f, z - 0.2f, 0.7f, 0.65f, 0.7f, C("b08458"), true, false, false);
            }
        }

        // 折れた柱
        void BrokenColumn(float x, float g, float z, float h)
        {
            // Pieces stack as a 0.4 base, then a shaft of height h, then a broken cap at g + 0.4 +
            // h. A fallen chunk lies beside on the ground.
            Cube(x, g, z, 1.6f, 0.4f, 1.6f, C("30314a"), true, false, false);
            Cube(x, g + 0.4f, z, 1.1f, h, 1.1f, C("3a2a4a"), true, false, false);
            Cube(x + 0.2f, g + 0.4f + h, z - 0.1f, 0.8f, 0.5f, 0.6f, C("5a3478"), true, false, false);
            Cube(x + 1.2f, g, z + 0.6f, 0.9f, 0.6f, 0.7f, C("454068"), true, false, false);
        }

        // 広場へ向く面の軸と向き
        static void FrontAxis(Vector2 toC, out bool alongX, out float sgn)
        {
            // Chooses the axis where toC has the larger component, and an exact tie goes to the z
            // axis. For example, toC = (-0.6, 0.8) gives alongX false and sgn +1.
            alongX = Mathf.Abs(toC.x) > Mathf.Abs(toC.y);
            // Unity's Mathf.Sign returns 1 for zero, so sgn is never 0.
            sgn = alongX ? Mathf.Sign(toC.x) : Mathf.Sign(toC.y);
        }

        // 広場側の面に戸口と左右の光る窓
        void DoorAndWindows(float x, float g, float z, float w, float d, Vector2 toC, Color door, Color win, float winY)
        {
            // The door goes on the wall face that points most toward the plaza. When toC is
            // diagonal, that face may not look exactly at the plaza centre.
            bool along; float sgn; FrontAxis(toC, out along, out sgn);
            if (along)
            {
                // The face plane is half the wall width plus 0.05 out, so the door and windows sit
                // just proud of the wall. The windows are 1.8 to either side along the wall.
                float fx = x + sgn * (w / 2f + 0.05f);
                Cube(fx, g, z, 0.2f, 2.1f, 1.2f, door, false, false, false); // 戸口
                Cube(fx, g + winY, z - 1.8f, 0.15f, 0.8f, 0.8f, win, false, true, true); // 窓
                Cube(fx, g + winY, z + 1.8f, 0.15f, 0.8f, 0.8f, win, false, true, true);
            }
            else
            {
                // Same layout on the z face, using the depth d in place of w.
                float fz = z + sgn * (d / 2f + 0.05f);
                Cube(x, g, fz, 1.2f, 2.1f, 0.2f, door, false, false, false);
                Cube(x - 1.8f, g + winY, fz, 0.8f, 0.8f, 0.15f, win, false, true, true);
                Cube(x + 1.8f, g + winY, fz, 0.8f, 0.8f, 0.15f, win, false, true, true);
            }
        }

        // 段葺きの屋根（段ごとに細らせて重ね、縁は少し張り出させる）
        void StepRoof(float x, float y, float z, float w, float d, int steps, float stepH, Color roof, Color top, float over = 0.8f)
        {
            // 段の隙間が出ないように底面も足す
            bool sb = cubeBottoms;
            cubeBottoms = true;
            // The roof keeps the longer side at full length and narrows only the shorter one,
            // giving a ridge along the long side.
            bool along = w >= d;
            float w0 = w + over * 2f, d0 = d + over * 2f;
            for (int i = 0; i < steps; i++)
            {
                // Each step scales the narrowing side by 1 - i/steps, with a floor of 0.6.
                // Example: w = 6, d = 5, over = 0.8, steps = 3 gives d0 = 6.6, then depths 6.6,
                // 4.4, 2.2, while the width stays 7.6.
                float f = 1f - (float)i / steps;
                float wi = along ? w0 : Mathf.Max(0.6f, w0 * f);
                float di = along ? Mathf.Max(0.6f, d0 * f) : d0;
                // Only the last step gets the top colour. If steps is 0, nothing is drawn.
                Cube(x, y + i * stepH, z, wi, stepH, di, i == steps - 1 ? top : roof, true, false, false);
            }
            cubeBottoms = sb;
        }

        void StiltHut(Vector2 hp, Vector2 toC, int v, Vector2 plaza)
        {
            // h is the floor height. The posts run from -1.8 up to h, the floor slab lies just
            // below h, and the 2.6-tall walls put the roof base at h + 2.6.
            float h = 2.4f;
            float w = 6f, d = 5f;
            Color post = C("3a2a1b"), dark = C("2a1d12"), t = C("5c4426");
            // 高脚
            foreach (var q in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(1, 1), new Vector2(0, -1), new Vector2(0, 1) })
                Cube(hp.x + q.x * (w / 2 + 0.6f), -1.8f, hp.y + q.y * (d / 2 + 0.6f), 0.4f, h + 1.8f, 0.4f, post, true, false, false);
            // 張り出した床と壁
            Cube(hp.x, h - 0.3f, hp.y, w + 1.8f, 0.3f, d + 1.8f, dark, true, false, false);
            // Even v gets the first wall colour and odd v the second.
            Cube(hp.x, h, hp.y, w, 2.6f, d, v % 2 == 0 ? t : C("6a5038"), true, false, false);
            DoorAndWindows(hp.x, h, hp.y, w, d, toC, C("2e2218"), C("8cf0d0"), 1.3f); // 戸口と小窓
            // 段葺きの屋根
            StepRoof(hp.x, h + 2.6f, hp.y, w, d, 3, 0.55f, v % 2 == 0 ? C("254487") : C("34700f"), C("9affae"));
            // 壁に掛けた灯り
            Cube(hp.x + w * 0.35f, h + 2.4f, hp.y, 0.5f, 0.5f, 0.5f, C("9aff7a"), false, true, true);
            // 広場へ渡る歩板
            Vector2 g0 = hp + toC * (d / 2 + 1.2f), g1 = plaza - toC * 11.5f;
            // g0 starts 3.7 out from the hut toward the plaza, and g1 stops 11.5 from the plaza
            // centre. Example: a hut at 26 gives gh = 22.3 − 11.5 = 10.8.
            float gh = Vector2.Distance(g0, g1);
            // Roughly one board every 2 units, and at least one. For gh = 10.8, steps = 6, which
            // gives 7 boards from i = 0 to 6.
            int steps = Mathf.Max(1, Mathf.CeilToInt(gh / 2f));
            for (int i = 0; i <= steps; i++)
            {
                Vector2 p = Vector2.Lerp(g0, g1, (float)i / steps);
                // Board height runs from the hut floor h down to 2, the height swamp villages use
                // for their plaza.
                float gy = Mathf.Lerp(h, 2f, (float)i / steps);
                Cube(p.x, gy - 0.25f, p.y, 2f, 0.25f, 2f, i % 2 == 0 ? dark : t, true, false, false);
                // A pile under every other board reaches from -1.6 up to gy - 0.25, the underside
                // of that board.
                if (i % 2 == 0)   // 歩板を支える杭
                    Cube(p.x, -1.6f, p.y, 0.3f, gy + 1.35f, 0.3f, post, false, false, false);
            }
        }

        /// <summary>
        /// Walls are 3.4 tall and a slightly wider, lighter parapet caps them. Even v uses the
        /// first wall colour.
        /// </summary>
        void AdobeHouse(float x, float g, float z, Vector2 toC, int v)
        {
            float w = 6.5f, d = 5.5f, wall = 3.4f;
            Color c = v % 2 == 0 ? C("e2c896") : C("d6b884");
            Cube(x, g, z, w, wall, d, c, true, false, false);
            Cube(x, g + wall, z, w + 0.3f, 0.35f, d + 0.3f, Color.Lerp(c, Color.white, 0.1f), true, false, false);
            // 屋上の設え
            if (v == 1 || v == 3)   // 段になった屋上の飾り
            {
                // v 1 and v 3 get a three-tier stack on the roof, and the top tier's colour
                // differs between them.
                Cube(x, g + wall + 0.35f, z, 3.4f, 0.6f, 3.4f, C("a8c6d8"), true, false, false);
                Cube(x, g + wall + 0.95f, z, 2.4f, 0.55f, 2.4f, C("eed8a8"), true, false, false);
                Cube(x, g + wall + 1.5f, z, 1.2f, 0.45f, 1.2f, v == 1 ? C("9aff7a") : C("d8a020"), true, false, false);
            }
            else                     // 屋上の小部屋
            {
                // v 0 and v 2 get a small rooftop room set toward the -x/-z corner, with its own
                // lighter lid.
                Cube(x - 1.4f, g + wall + 0.35f, z - 1f, 3f, 2.2f, 2.8f, c, true, false, false);
                Cube(x - 1.4f, g + wall + 2.55f, z - 1f, 3.3f, 0.25f, 3.1f, Color.Lerp(c, Color.white, 0.1f), true, false, false);
            }
            DoorAndWindows(x, g, z, w, d, toC, C("2a1d12"), C("ffc870"), 1.6f);  // 戸口と暖窓
            // 軒の幕
            bool along; float sgn; FrontAxis(toC, out along, out sgn);
            // v 0 and v 2 each have their own awning colour, and v 1 and v 3 share a third.
            Color awn = v == 0 ? C("d8442a") : v == 2 ? C("e0a020") : C("f2e6d0");
            // The awning sticks out 0.9 past the front face at height 2.3, just above the 2.1-tall
            // door. It is placed on whichever face FrontAxis chose.
            if (along) Cube(x + sgn * (w / 2 + 0.9f), g + 2.3f, z, 1.8f, 0.12f, 2.4f, awn, false, false, false);
            else Cube(x, g + 2.3f, z + sgn * (d / 2 + 0.9f), 2.4f, 0.12f, 1.8f, awn, false, false, false);
        }

        void Chalet(float x, float g, float z, Vector2 toC, int v)
        {
            // Built bottom up: a 1-tall snow plinth, log walls from g + 1 to g + 3.6, then the
            // roof at g + 3.6.
            float w = 6.5f, d = 5.6f;
            Color log = v % 2 == 0 ? C("6e4a2a") : C("5e3e22"), beam = C("4a321c");
            Cube(x, g, z, w + 0.4f, 1f, d + 0.4f, C("dde6f0"), true, false, false);   // 雪基台
            Cube(x, g + 1f, z, w, 2.6f, d, log, true, false, false);
            // Four thin beams ring the walls at 0.6 intervals starting at g + 1.4.
            for (int i = 0; i < 4; i++)
                Cube(x, g + 1.4f + i * 0.6f, z, w + 0.05f, 0.08f, d + 0.05f, beam, false, false, false);
            DoorAndWindows(x, g + 0.2f, z, w, d, toC, C("3a2416"), C("ffd890"), 1.6f);  // 戸口と暖窓
            // 雪の積もった屋根と軒
            StepRoof(x, g + 3.6f, z, w, d, 5, 0.5f, C("dbeefb"), C("fdfeff"), 1.0f);
            // A thin eave slab at the roof base sticks out 1.05 on each side, a little past the
            // roof's own 1.0 overhang.
            Cube(x, g + 3.6f, z, w + 2.1f, 0.12f, d + 2.1f, C("eef4fa"), false, false, false);
            // 煙突
            Cube(x + w * 0.3f, g + 4.6f, z + 1f, 0.8f, 2.6f, 0.8f, C("8a7268"), true, false, false);
            // The chimney runs from g + 4.6 up 2.6, so its cap sits at g + 7.2.
            Cube(x + w * 0.3f, g + 7.2f, z + 1f, 0.9f, 0.15f, 0.9f, C("eef4fa"), false, false, false);
            // 薪小屋
            Cube(x - w / 2 - 0.8f, g, z, 0.9f, 1.4f, 2.4f, C("6a4228"), true, false, false);
        }

        /// <summary>
        /// Six 0.5-tall log courses make a 3-tall wall, so the roof starts at g + 3.
        /// </summary>
        void LogCabin(float x, float g, float z, Vector2 toC, int v)
        {
            float w = 6.4f, d = 5.4f;
            // 丸太組みの壁
            Color l1 = C("6a4228"), l2 = C("5a3820");
            // Odd courses are 0.2 wider and even courses 0.2 deeper, so courses stick out on
            // alternate sides.
            for (int i = 0; i < 6; i++)
                Cube(x, g + i * 0.5f, z, w + (i % 2) * 0.2f, 0.5f, d + ((i + 1) % 2) * 0.2f, i % 2 == 0 ? l1 : l2, true, false, false);
            foreach (var q in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(1, 1) })
                Cube(x + q.x * (w / 2 + 0.1f), g, z + q.y * (d / 2 + 0.1f), 0.55f, 3.2f, 0.55f, C("2a1c10"), true, false, false);
            DoorAndWindows(x, g, z, w, d, toC, C("3a2416"), C("ffd070"), 1.5f);  // 戸口と暖窓
            StepRoof(x, g + 3, z, w, d, 4, 0.55f, v % 2 == 0 ? C("5a3018") : C("6a3a1a"), C("8a5530"), 0.9f);
            // 石積みの煙突と薪山
            Cube(x - w * 0.3f, g + 3.6f, z - 0.8f, 0.7f, 2f, 0.7f, C("6a6a74"), true, false, false);
            // The woodpile is always on the +x side and the chimney toward -x, whichever way the
            // cabin faces.
            Cube(x + w / 2 + 0.7f, g, z + 1.4f, 1f, 0.8f, 1.8f, C("5a3818"), true, false, false);
        }

        void RuinHouse(float x, float g, float z, Vector2 toC, int v)
        {
            // Walls are 3.2 tall. The two rubble blocks and the floor slab all start at g + 3.2.
            float w = 6.6f, d = 5.6f;
            Color stone = C("341626"), dark = C("2f0f21");
            // 崩れた石の壁
            Cube(x, g, z, w, 3.2f, d, v % 2 == 0 ? stone : dark, true, false, false);
            Cube(x + w / 2 - 0.8f, g + 3.2f, z + d / 2 - 0.8f, 1.6f, 1.2f, 1.6f, dark, true, false, false); // 崩れた一隅
            Cube(x - w / 2 + 0.6f, g + 3.2f, z - d / 2 + 0.6f, 1.2f, 0.6f, 1.2f, stone, true, false, false);
            DoorAndWindows(x, g, z, w, d, toC, C("14060e"), C("8af0ff"), 1.6f);  // 暗い戸口と青い窓
            // 上の床
            Cube(x, g + 3.2f, z, w + 0.6f, 0.25f, d + 0.6f, C("341626"), true, false, false);
            // 屋根
            Cube(x, g + 3.45f, z, w - 0.4f, 0.5f, d - 1.6f, v < 2 ? C("341626") : C("28111f"), true, false, false);
            // 入口脇の灯り石
            bool along; float sgn; FrontAxis(toC, out along, out sgn);
            // The light stone stands 1.4 beyond the front face and 2.2 off to one side along the
            // other axis. The side is always the positive one.
            float sx = along ? x + sgn * (w / 2 + 1.4f) : x + 2.2f;
            float sz = along ? z + 2.2f : z + sgn * (d / 2 + 1.4f);
            Cube(sx, g, sz, 0.6f, 0.9f, 0.6f, C("3d2228"), true, false, false);
            Cube(sx, g + 0.9f, sz, 0.5f, 0.35f, 0.5f, C("7fefff"), false, true, false);
        }

        void BuildCamp(Settlement s)
        {
            Vector2 c = s.c;
            float g = s.g;
            Vector2 rt = new Vector2(-s.front.y, s.front.x);
            // Uses the same hashing as villages with a different constant. Only bits 0–15 are
            // read, for crate types and fence heights.
            uint rs = Hash(Mathf.RoundToInt(c.x), Mathf.RoundToInt(c.y), 77);
            // 地域ごとの天幕の布と旗の色
            Color la, lb, ac;
            // Camp colours follow s.zone, while village colours follow s.style.
            switch (s.zone)
            {
                case Zone.Desert: la = C("e0a020"); lb = C("d8442a"); ac = C("e0a020"); break;
                case Zone.Ice: la = C("ecf2f6"); lb = C("2f9fd0"); ac = C("ffd070"); break;
                case Zone.Swamp: la = C("4a7a2a"); lb = C("7a522e"); ac = C("9aff7a"); break;
                case Zone.Ruins: la = C("30314a"); lb = C("28111f"); ac = C("8af0ff"); break;
                default: la = C("c8b890"); lb = C("8a1630"); ac = C("b8322f"); break;
            }
            // 焚き火と石の輪
            Campfire(c.x, g, c.y);
            // 焚き火を囲む丸太の腰掛け
            float a0 = Mathf.Atan2(s.front.y, s.front.x);
            for (int i = 0; i < 3; i++)
            {
                // Benches sit at a0 + 0.66π, π and 1.34π, which is behind the fire as seen from
                // the entrance, on a 2.8 ring.
                float da = a0 + Mathf.PI * (0.66f + i * 0.34f);
                Vector2 tp = c + new Vector2(Mathf.Cos(da), Mathf.Sin(da)) * 2.8f;
                // When the direction to a bench is mostly along z (|cos| < 0.5), its long side
                // runs along x, and otherwise along z, so the logs lie roughly across the line to
                // the fire.
                bool along = Mathf.Abs(Mathf.Cos(da)) < 0.5f;
                Cube(tp.x, g, tp.y, along ? 2f : 0.6f, 0.5f, along ? 0.6f : 2f, C("6a4228"), true, false, false);
            }
            // 天幕（入口を焚き火へ向けて放射状に）
            for (int i = 0; i < 4; i++)
            {
                // Four tents at a0 + 0.45π, 0.82π, 1.19π and 1.56π on an 8.5 ring, all behind and
                // beside the fire. Each is turned toward the fire.
                float da = a0 + Mathf.PI * (0.45f + i * 0.37f);
                Vector2 tp = c + new Vector2(Mathf.Cos(da), Mathf.Sin(da)) * 8.5f;
                Tent(tp.x, g, tp.y, (c - tp).normalized, i % 2 == 0 ? la : lb);
            }
            // 旗竿（入口の通路脇に）
            Vector2 fp = c + s.front * 10.5f + rt * 5f;
            // The pole is 6 tall, and the lit knob sits at its top. The flag hangs from g + 3.6,
            // offset 0.75 in x.
            Cube(fp.x, g, fp.y, 0.25f, 6f, 0.25f, C("6a4228"), true, false, false);
            Cube(fp.x + 0.75f, g + 3.6f, fp.y, 1.4f, 2.2f, 0.08f, ac, false, false, false);
            Cube(fp.x, g + 6f, fp.y, 0.4f, 0.4f, 0.4f, C("f0d040"), false, true, false);
            // 入口の外灯
            foreach (int i in new[] { -1, 1 })
            {
                // The two lamps flank the path 9 out along s.front and 4.5 to each side.
                Vector2 lp = c + s.front * 9f + rt * i * 4.5f;
                Lamp(lp.x, g, lp.y);
            }
            // 樽と木箱（入口の反対側に4つ）
            for (int i = 0; i < 4; i++)
            {
                // Offsets of −0.525, −0.175, 0.175 and 0.525 rad around a0 + π group four items on
                // the far side, 12 from the centre. Bit i of rs makes it a barrel.
                float da = a0 + Mathf.PI + (i - 1.5f) * 0.35f;
                Vector2 bp = c + new Vector2(Mathf.Cos(da), Mathf.Sin(da)) * 12f;
                Crate(bp.x, g, bp.y, ((rs >> i) & 1u) == 1u);
            }
            // 木の柵（入口を開けて外周に）
            for (int i = 0; i < 18; i++)
            {
                // Eighteen posts cover a0 + 0.55π to a0 + 1.45π in 17 equal gaps. The arc of 1.1π
                // around the front has no fence.
                float da = a0 + Mathf.PI * 0.55f + i * Mathf.PI * 0.9f / 17f;
                Vector2 rp = c + new Vector2(Mathf.Cos(da), Mathf.Sin(da)) * (s.r - 1f);
                // Post height is 2.2 or 2.7 from bit i % 16, so posts 16 and 17 reuse bits 0 and
                // 1.
                float rh = 2.2f + ((rs >> (i % 16)) & 1u) * 0.5f;
                Cube(rp.x, SettleG(rp.x, rp.y), rp.y, 0.55f, rh, 0.55f, C("6a4228"), true, false, false);
                Cube(rp.x, SettleG(rp.x, rp.y) + rh, rp.y, 0.35f, 0.35f, 0.35f, C("8a92a8"), false, false, false);
            }
        }

        // 焚き火（石の輪と薪と炎）
        void Campfire(float x, float g, float z)
        {
            // Eight stones 45° apart on a ring of radius 1, around two crossed logs and two
            // stacked flame blocks.
            for (int i = 0; i < 8; i++)
            {
                float a = i * Mathf.PI / 4f;
                Cube(x + Mathf.Cos(a) * 1f, g, z + Mathf.Sin(a) * 1f, 0.5f, 0.35f, 0.5f, C("5a6078"), true, false, false);
            }
            Cube(x, g, z, 1.4f, 0.2f, 0.3f, C("241810"), false, false, false);
            Cube(x, g, z, 0.3f, 0.2f, 1.4f, C("241810"), false, false, false);
            Cube(x, g + 0.2f, z, 0.7f, 0.6f, 0.7f, C("ff7a3a"), false, true, false);
            Cube(x, g + 0.7f, z, 0.4f, 0.5f, 0.4f, C("ffc040"), false, true, false);
            // Records a light position just above the flames. Adding it under lock(lampSpots)
            // serializes it with any other code that locks the same list.
            lock (lampSpots)
            {
                lampSpots.Add(new Vector3(x, g + 1.2f, z));
            }
        }

        // 天幕（布を段ごとに細らせて重ね、入口を焚き火へ向ける）
        void Tent(float x, float g, float z, Vector2 toC, Color canvas)
        {
            bool along; float sgn; FrontAxis(toC, out along, out sgn);
            float len = 4.6f;
            // Alternate canvas layers are the canvas colour mixed 18% toward black.
            Color shade = Color.Lerp(canvas, Color.black, 0.18f);
            bool sb = cubeBottoms;
            cubeBottoms = true;
            for (int i = 0; i < 4; i++)
            {
                // Four 0.62-tall layers narrow from 4 to 3.05, 2.1 and 1.15. Their length stays
                // 4.6 along the facing axis, so the tent has a ridge running toward the fire.
                float wi = 4f - i * 0.95f;
                Color col = i % 2 == 0 ? canvas : shade;
                if (along) Cube(x, g + i * 0.62f, z, len, 0.62f, wi, col, true, false, false);
                else Cube(x, g + i * 0.62f, z, wi, 0.62f, len, col, true, false, false);
            }
            // Restores the caller's cubeBottoms value, as StepRoof does.
            cubeBottoms = sb;
            // 入口の幕
            if (along) Cube(x + sgn * (len / 2f + 0.03f), g, z, 0.1f, 1.6f, 1.2f, C("2a2018"), false, false, false);
            else Cube(x, g, z + sgn * (len / 2f + 0.03f), 1.2f, 1.6f, 0.1f, C("2a2018"), false, false, false);
            // 頂の棒
            Cube(x, g + 2.5f, z, 0.2f, 0.6f, 0.2f, C(""), false, false, false);
        }
    }
}
