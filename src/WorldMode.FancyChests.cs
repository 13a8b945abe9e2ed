/*
 * Builds voxel treasure containers and sizes quest rewards for the partial WorldMode class.
 * BuildFancyChest and BuildFancyBarrel each create a named pivot under the parent and stack many
 * VoxelFactory cubes on it, with every offset and size multiplied by the scale s. Both add a
 * "ChestFx" pivot holding a light beam and an Orb that gets a Spinner. The chest also returns its
 * hinged lid so callers can animate it. ChXp and ChGold turn a level and a size factor into
 * rounded rewards, which CT, CP and CK write into new ChStep records.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Style 1 has its own palette and every other value uses the second one. The beam colour
        /// has three cases: style 2, style 1, and anything else. When opened is true, the lid is
        /// posed open and the effects are hidden.
        /// </summary>
        private static Transform BuildFancyChest(Transform parent, Vector3 localPos, float s, int style, bool opened, out Transform lid)
        {
            Transform root = VoxelFactory.Pivot(parent, localPos, "FancyChest");

            // 各风格的专属配色。
            Color bodyA = C(style == 1 ? "6e3f22" : "8a5228");
            Color bodyB = C(style == 1 ? "4e2a16" : "64391b");
            Color plank = C(style == 1 ? "8a5530" : "a8693a");
            Color gold = C(style == 1 ? "e8c25a" : "e0b040");
            Color gild = C(style == 1 ? "a8802a" : "9c7826");
            Color glow = C(style == 1 ? "7ef0ff" : "ffd34d");
            Color glowL = C(style == 1 ? "d8fbff" : "fff1a8");

            // w, d and bh are the body width, depth and height. At s = 1 they are 1.5, 1.0 and
            // 0.78.
            float w = 1.5f * s, d = 1.0f * s, bh = 0.78f * s;

            // 箱底四角支撑。
            for (int i = 0; i < 4; i++)
            {
                // Bit 0 of i picks the sign of x and i < 2 picks the sign of z, so i = 0..3
                // reaches all four corners. Each foot is inset 0.1·s; at s = 1 the feet sit at x =
                // ±0.65 and z = ±0.4.
                float sxoff = (i % 2 == 0 ? -1 : 1) * (w * 0.5f - 0.1f * s);
                float szoff = (i < 2 ? -1 : 1) * (d * 0.5f - 0.1f * s);
                VoxelFactory.Cube(root, new Vector3(sxoff, 0.05f * s, szoff), new Vector3(0.22f, 0.1f, 0.22f) * s, gild, false, false, true);
            }
            VoxelFactory.Cube(root, new Vector3(0, 0.15f * s, 0), new Vector3(w + 0.06f * s, 0.12f * s, d + 0.06f * s), bodyB, false, false, true);

            // 箱体木板分层。
            for (int b = 0; b < 3; b++)
            {
                // Three 0.19·s bands stack edge to edge with centres at 0.36, 0.55 and 0.74 (s =
                // 1). Their colours alternate bodyA, plank, bodyA.
                VoxelFactory.Cube(root, new Vector3(0, (0.27f + b * 0.19f) * s + 0.09f * s, 0), new Vector3(w, 0.19f * s, d),
                    b % 2 == 0 ? bodyA : plank, false, false, true);
            }
            // 两侧窄条立柱。
            foreach (float narrX in new[] { -w * NarrOut, w * NarrOut })
            {
                VoxelFactory.Cube(root, new Vector3(narrX, bh * 0.5f + 0.1f * s, 0), new Vector3(0.12f * s, bh - 0.02f * s, d + 0.05f * s), gold, false, false, true);
            }
            // 顶端镶金。
            VoxelFactory.Cube(root, new Vector3(0, bh + 0.06f * s, 0), new Vector3(w + 0.05f * s, 0.07f * s, d + 0.05f * s), gold, false, false, true);

            // 四角立柱。
            for (int i = 0; i < 4; i++)
            {
                // The height term is divided by s and then multiplied by s again, so posts are
                // bh·0.95 tall at any scale. Unlike the feet, the posts sit exactly on the body
                // corners with no inset.
                VoxelFactory.Cube(root, new Vector3((i % 2 == 0 ? -1 : 1) * (w * 0.5f), bh * 0.5f + 0.1f * s, (i < 2 ? -1 : 1) * (d * 0.5f)), new Vector3(0.1f, bh * 0.95f / s, 0.1f) * s, gild, false, false, true);
            }

            // 箱面装饰钉。
            for (int b = 0; b < 3; b++)
            {
                foreach (float vtX in new[] { -w * NarrOut, w * NarrOut })
                {
                    VoxelFactory.Cube(root, new Vector3(vtX, (NarrOut + b * 0.2f) * s, d * 0.5f + 0.035f * s), new Vector3(0.05f, 0.05f, 0.03f) * s, glowL, false, false, false);
                }
            }

            // 两侧金属拉环 + 正面锁扣。
            foreach (float handleX in new[] { -1f, 1f })
            {
                VoxelFactory.Cube(root, new Vector3(handleX * (w * 0.5f + 0.05f * s), bh * 0.6f, 0), new Vector3(0.06f, 0.08f, GlBallR) * s, gild, false, false, true);
                VoxelFactory.Cube(root, new Vector3(handleX * (w * 0.5f + 0.1f * s), bh * 0.6f - 0.08f * s, 0), new Vector3(0.05f, 0.16f, 0.06f) * s, gold, false, false, true);
            }

            VoxelFactory.Cube(root, new Vector3(0, bh * 0.72f, d * 0.5f + 0.04f * s), new Vector3(NarrOut, HouseFloorY, 0.05f) * s, gold, false, false, true);
            VoxelFactory.Cube(root, new Vector3(0, bh * 0.74f, d * 0.5f + 0.07f * s), new Vector3(0.13f, 0.13f, 0.04f) * s, glow, true, false, true);
            VoxelFactory.Cube(root, new Vector3(0, bh * 0.58f, d * 0.5f + 0.07f * s), new Vector3(0.05f, 0.08f, 0.03f) * s, C(""), false, false, false);

            // 带铰链的掀盖，分三层逐层收窄。
            lid = VoxelFactory.Pivot(root, new Vector3(0, bh + 0.1f * s, -d * 0.5f), "Lid");

            {
                float[] zs = { 1.0f, 0.82f, 0.56f };
                for (int li = 0; li < 3; li++)
                {
                    // Layers rise by 0.13·s (0.09, 0.22, 0.35 at s = 1). Each layer is 0.14·s tall
                    // and its depth shrinks to 100%, 82% and 56% of d, centred on the body, which
                    // gives the lid a stepped top.
                    float fz = (0.09f + li * 0.13f) * s;
                    float lzs = d * zs[li];
                    VoxelFactory.Cube(lid, new Vector3(0, fz, d * 0.5f), new Vector3(w + 0.04f * s, 0.14f * s, lzs + 0.04f * s), li == 1 ? plank : bodyA, false, false, true);
                    foreach (float sideX in new[] { -w * NarrOut, w * NarrOut })
                    {
                        VoxelFactory.Cube(lid, new Vector3(sideX, fz, d * 0.5f), new Vector3(0.13f * s, 0.15f * s, lzs + 0.06f * s), gold, false, false, true);
                    }
                    foreach (float sideFz in new[] { -1f, 1f })
                    {
                        VoxelFactory.Cube(lid, new Vector3(sideFz * (w * 0.5f + 0.02f * s), fz, d * 0.5f), new Vector3(0.06f * s, 0.15f * s, lzs + 0.06f * s), gild, false, false, true);
                    }
                }
                // In lid space z = d + 0.03·s, which maps to d/2 + 0.03·s in root space. That puts
                // this plate just in front of the body's front face while the lid is closed.
                VoxelFactory.Cube(lid, new Vector3(0, 0.1f * s, d + 0.03f * s), new Vector3(0.24f, 0.2f, 0.05f) * s, gold, false, false, true);
                VoxelFactory.Cube(lid, new Vector3(0, 0.33f * s, d * 0.5f), new Vector3(0.2f * s, 0.06f * s, d * NarrOut), glowL, true, false, false);
            }
            // Under Unity's Euler convention, −110° about X turns the lid's +z direction to
            // roughly (0, 0.94, −0.34). The lid therefore stands just past vertical, leaning
            // backward. A closed chest keeps the identity rotation.
            if (opened) lid.localRotation = Quaternion.Euler(-110f, 0f, 0f);

            VoxelFactory.Cube(root, new Vector3(0, bh + 0.02f * s, 0), new Vector3(w - 0.12f * s, 0.04f * s, d - 0.12f * s),
                C(style == 1 ? "bff6ff" : "ffe08a"), true, false, false);

            // ---- 未开启时的光柱与内容核心特效（颜色随风格）。
            Transform fx = VoxelFactory.Pivot(root, Vector3.zero, "ChestFx");
            Color beamC = style == 2 ? C("aef2ff") : style == 1 ? C("c58bff") : C("ffd34d");
            VoxelFactory.Cube(fx, new Vector3(0, bh + GalHoldY * s, 0), new Vector3(0.1f * s, 6f * s, 0.1f * s), beamC, true, false, false);
            // The outer beam is wider and shorter than the inner one, and its colour is blended
            // 35% of the way toward white.
            VoxelFactory.Cube(fx, new Vector3(0, bh + 1.9f * s, 0), new Vector3(0.22f * s, 3f * s, 0.22f * s), Color.Lerp(beamC, Color.white, 0.35f), true, false, false);

            Transform orb = VoxelFactory.Pivot(fx, new Vector3(0, bh + 1.15f * s, 0), "Orb");
            // The 45° yaw makes the core show diamond-shaped sides. The two glowL bars that follow
            // cross it along x and z.
            VoxelFactory.Cube(orb, Vector3.zero, new Vector3(0.26f, 0.38f, 0.26f) * s, glow, true, false, false).transform.localRotation = Quaternion.Euler(0, 45, 0);
            VoxelFactory.Cube(orb, Vector3.zero, new Vector3(0.4f, 0.14f, 0.14f) * s, glowL, true, false, false);
            VoxelFactory.Cube(orb, Vector3.zero, new Vector3(0.14f, 0.14f, 0.4f) * s, glowL, true, false, false);

            {
                Spinner spin = orb.gameObject.AddComponent<Spinner>();
                // The Orb spins about Y at ExploreRadius and bobs by 0.14·s.
                spin.speed = new Vector3(0, ExploreRadius, 0); spin.bobAmount = 0.14f * s; spin.bobSpeed = 2f;
            }
            Transform sparks = VoxelFactory.Pivot(fx, new Vector3(0, bh * 0.75f, 0), "Sparks");
            for (int ei = 0; ei < 4; ei++)
            {
                float spAng = ei * Mathf.PI * 0.5f;
                // The four sparks are spaced 90° apart on a ring of radius 0.75·w (1.125 at s =
                // 1). Odd-numbered sparks are raised by NarrOut·s so the heights alternate.
                VoxelFactory.Cube(sparks, new Vector3(Mathf.Cos(spAng) * w * 0.75f, ei % 2 * NarrOut * s, Mathf.Sin(spAng) * w * 0.75f), new Vector3(0.09f, 0.09f, 0.09f) * s, glowL, true, false, false);
            }
            // The sparks pivot spins at −45 about Y, the opposite direction to the Orb's positive
            // speed.
            sparks.gameObject.AddComponent<Spinner>().speed = new Vector3(0, -45f, 0);

            // Turning off fx hides the beams, the Orb and the sparks together, because all of them
            // are children of fx.
            fx.gameObject.SetActive(!opened);
            return root;
        }

        /// <summary>木桶款宝箱：分段桶身 + 纵向桶板 + 三道箍 + 桶盖，上方光柱与旋转核心。</summary>
        private static Transform BuildFancyBarrel(Transform parent, Vector3 localPos, float s)
        {
            Transform root = VoxelFactory.Pivot(parent, localPos, "FancyBarrel");
            Color dark = C("6e1f1f"), red = C("b07a44"), steel = C("3a3440"), hot = C("6a6270"), sil = C("cfe2ee");
            // The five segment widths peak at the middle, which gives the barrel its bulge. At
            // 0.21·s spacing, 0.22·s tall segments overlap by 0.01·s.
            float[] fr = { 0.82f, 0.94f, 1.0f, 0.94f, 0.82f };
            for (int f = 0; f < 5; f++)
                VoxelFactory.Cube(root, new Vector3(0f, (0.1f + f * 0.21f) * s, 0f), new Vector3(fr[f], 0.22f, fr[f]) * s, f % 2 == 0 ? dark : red, false, false, true);
            for (int d = 0; d < 4; d++)
            {
                // Adding π/4 puts the four staves on the diagonals at 45°, 135°, 225° and 315°, at
                // radius 0.46·s.
                float dAng = d * Mathf.PI * 0.5f + 0.7853982f;
                VoxelFactory.Cube(root, new Vector3(Mathf.Cos(dAng) * 0.46f * s, 0.52f * s, Mathf.Sin(dAng) * 0.46f * s), new Vector3(0.05f, 0.95f, 0.05f) * s, C("6a4424"), false, false, false);
            }
            foreach (float fy in new[] { 0.14f, 0.52f, 0.9f })
                VoxelFactory.Cube(root, new Vector3(0f, fy * s, 0f), new Vector3(1.04f, 0.07f, 1.04f) * s * (fy == 0.52f ? 1.02f : 0.9f), fy == 0.52f ? hot : steel, false, false, true);
            VoxelFactory.Cube(root, new Vector3(0f, 1.03f * s, 0f), new Vector3(RollTime, 0.05f, RollTime) * s, C("7a5230"), false, false, true);
            VoxelFactory.Cube(root, new Vector3(0f, 1.07f * s, 0f), new Vector3(0.24f, 0.05f, 0.24f) * s, C("ffd34d"), true, false, false);
            VoxelFactory.Cube(root, new Vector3(0f, 0.7f * s, 0.52f * s), new Vector3(0.6f, 0.06f, 0.06f) * s, C("d8c08a"), false, false, false);
            // The barrel has no opened flag, so its effects are never hidden here.
            Transform fx = VoxelFactory.Pivot(root, Vector3.zero, "ChestFx");
            VoxelFactory.Cube(fx, new Vector3(0f, 4.2f * s, 0f), new Vector3(0.1f, 6f, 0.1f) * s, sil, true, false, false);
            Transform orb = VoxelFactory.Pivot(fx, new Vector3(0f, 1.6f * s, 0f), "Orb");
            VoxelFactory.Cube(orb, Vector3.zero, new Vector3(0.24f, 0.34f, 0.24f) * s, C("7ef0ff"), true, false, false).transform.localRotation = Quaternion.Euler(0, 45, 0);
            Spinner sp = orb.gameObject.AddComponent<Spinner>();
            sp.speed = new Vector3(0f, ExploreRadius, 0f); sp.bobAmount = 0.12f * s; sp.bobSpeed = 2f;
            return root;
        }

        /// <summary>按玩家当下级数 + 规格系数估一箱经验 / 金币。</summary>
        private static int ChXp(int lv, float f) => Mathf.RoundToInt(WorldSave.XpToNext(Mathf.Max(1, lv)) * f / 10f) * 10;
        /// <summary>
        /// Gold grows linearly with level and is rounded to the nearest five. For example, lv 3
        /// with f 0.6 gives 56 × 0.6 = 33.6, then 6.72 rounds to 7, for 35. Level is not clamped,
        /// so lv 0 gives 20·f before rounding.
        /// </summary>
        private static int ChGold(int lv, float f) => Mathf.RoundToInt((20 + 12 * lv) * f / 5f) * 5;

        // 任务链步骤构造：对话步。
        private static ChStep CT(string npc, string title, string goal, int lv, string talk, float f = 0.25f)
        {
            // Talk steps default to f = 0.25, the smallest of the three builders' defaults.
            return new ChStep { kind = ChKind.Talk, npc = npc, title = title, goal = goal, talk = talk, lv = lv, xp = ChXp(lv, f), gold = ChGold(lv, f) };
        }

        /// <summary>
        /// This builds a kill step tied to an area, fixed at radius 170 and 20 kills, with a
        /// default reward factor of 0.5.
        /// </summary>
        private static ChStep CP(string cp, string title, string goal, int lv, string done, float f = 0.5f)
        {
            return new ChStep { kind = ChKind.Kill, areaCp = cp, areaR = 170f, count = 20, title = title, goal = goal, lv = lv, done = done, xp = ChXp(lv, f), gold = ChGold(lv, f) };
        }

        /// <summary>按聚落区域计数的击杀步。</summary>
        private static ChStep CK(string settle, string npc, string title, string goal, int lv, int count, string done, float f = 0.6f)
        {
            // The kill count comes from the caller, and the default reward factor is 0.6.
            return new ChStep { kind = ChKind.Kill, areaSettle = settle, npc = npc, title = title, goal = goal, lv = lv, count = count, done = done, xp = ChXp(lv, f), gold = ChGold(lv, f) };
        }
    }
}
