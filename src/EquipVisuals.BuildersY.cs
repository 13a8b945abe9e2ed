/*
 * Adds visual pieces for three equipment builders, each switching on it.visual to pick one layout
 * and reading an integer tier from Detail(it) that unlocks extra pieces through >= checks. Most
 * pieces are C calls given a parent transform, two vectors and a color; where a piece needs an
 * angle, the local rotation of the returned transform is set afterwards. HeadY and ChestY attach
 * to the g they receive, ChestY also uses the parents Group returns for m.hips, m.armL and m.armR,
 * and LegsY asks Group for one parent per leg. Colors mix fixed hex values with mt and tr through
 * Color.Lerp and Tone.
 */
using UnityEngine;

namespace SelvaNex
{
    public static partial class EquipVisuals
    {
        static void HeadY(CharacterModel m, Transform g, Item it, Color mt, Color tr)
        {
            // The tier checks use >=, so a tier 3 item also gets every tier 1 and tier 2 extra of
            // its case.
            int tier = Detail(it);
            switch (it.visual)
            {
                case 15: // 王冠/头饰（金属、红宝石）
                    {
                        // Lerp at 0.25 keeps 75% of the fixed base and takes 25% of mt, so the
                        // item tint shifts the palette without replacing it; the same pattern at
                        // 0.2 or 0.3 recurs in other cases below.
                        Color c = Color.Lerp(VoxelFactory.Hex("3a2a5a"), mt, 0.25f);
                        C(g, new Vector3(0f, 0.55f, 0f), new Vector3(0.84f, 0.05f, 0.84f), c); // 皇冠帽檐内缘
                        C(g, new Vector3(0f, 0.6f, 0f), new Vector3(0.56f, 0.06f, 0.56f), tr); // 红色冠帽
                        // For i = 0..4 the center rises 0.1 per layer, drifts -0.03 in x and -0.04
                        // in z, and the square footprint shrinks by 0.09: i = 0 is 0.5 wide at y
                        // 0.68, i = 4 is 0.14 wide at y 1.08.
                        for (int i = 0; i < 5; i++)
                        {
                            // (i & 1) * 0.06 passes 0.06 to Tone for odd layers and 0 for even
                            // ones, so neighbouring layers alternate.
                            C(g, new Vector3(-i * 0.03f, 0.68f + i * 0.1f, -i * 0.04f), new Vector3(0.5f - i * 0.09f, 0.11f, 0.5f - i * 0.09f), Tone(c, (i & 1) * 0.06f));
                        }
                        if (tier >= 1) C(g, new Vector3(0.18f, 0.61f, 0.27f), new Vector3(0.07f, 0.07f, 0.02f), VoxelFactory.Hex("ffd34d"), true); // 金比（低调珠宝点）
                        // Sits at y 1.16, above the i = 4 layer centered at 1.08, and continues
                        // the same -x and -z drift as the stack.
                        if (tier >= 3) C(g, new Vector3(-0.16f, 1.16f, -0.2f), new Vector3(0.05f, 0.05f, 0.05f), VoxelFactory.Hex("ffd34d"), true);
                        break;
                    }
                case 16: // 钢盔 + 面罩
                    {
                        // Lerp at 0.2 keeps this base at 80%, and the brim and ridge derive from
                        // it through Tone, so a change in mt moves all three together.
                        Color c = Color.Lerp(VoxelFactory.Hex("e8b83a"), mt, 0.2f);
                        C(g, new Vector3(0f, 0.52f, 0f), new Vector3(0.58f, 0.2f, 0.58f), c); // 头盔主体
                        C(g, new Vector3(0f, 0.43f, 0f), new Vector3(0.66f, 0.04f, 0.66f), Tone(c, -0.15f)); // 帽沿
                        C(g, new Vector3(0f, 0.62f, 0f), new Vector3(0.06f, 0.06f, 0.5f), Tone(c, -0.2f)); // 中脊
                        C(g, new Vector3(0f, 0.52f, 0.3f), new Vector3(0.12f, 0.1f, 0.06f), VoxelFactory.Hex("5a5a5a")); // 面窗
                        C(g, new Vector3(0f, 0.52f, 0.335f), new Vector3(0.08f, 0.07f, 0.01f), VoxelFactory.Hex("fff4c0"), true); // 发光眼
                        break;
                    }
                case 17: // 毛皮帽
                    // Uses mt directly with no Lerp toward a base color, so this hat takes the
                    // full item tint.
                    C(g, new Vector3(0f, 0.52f, -0.02f), new Vector3(0.6f, 0.22f, 0.58f), mt);
                    C(g, new Vector3(0f, 0.66f, -0.02f), new Vector3(0.4f, 0.08f, 0.38f), mt);
                    C(g, new Vector3(0f, 0.42f, -0.02f), new Vector3(0.62f, 0.05f, 0.6f), Leather);
                    C(g, new Vector3(0f, 0.32f, 0.29f), new Vector3(0.07f, 0.2f, 0.03f), mt); // 后垂带
                    // Runs once for sx = -1 and once for 1; each side gets three pieces stepping
                    // outward and up, x 0.33, 0.40, 0.47 and y 0.56, 0.64, 0.72, shrinking by
                    // 0.015 in x and z per step.
                    foreach (float sx in new[] { -1f, 1f })
                    {
                        // The z angle sx * (-50 + j * 22) gives -50, -28 and -6 degrees on the +x
                        // side and the negated angles on the -x side, so both sides mirror.
                        for (int j = 0; j < 3; j++)
                            C(g, new Vector3(sx * (0.33f + j * 0.07f), 0.56f + j * 0.08f, 0f), new Vector3(0.08f - j * 0.015f, 0.12f, 0.08f - j * 0.015f), VoxelFactory.Hex("efe4cc")).transform.localRotation = Quaternion.Euler(0, 0, sx * (-50f + j * 22f));
                    }
                    // A start x of -0.24 with step 0.12 and count 5 is symmetric about x = 0,
                    // since -0.24 + 4 × 0.12 = 0.24.
                    if (tier >= 2) Rivets(g, new Vector3(-0.24f, 0.52f, 0.295f), new Vector3(0.12f, 0, 0), 5, tr, 0.03f);
                    break;
                case 18: // 斗篷（后 + 两侧）
                    {
                        // Every body piece of this case shares c; only the clasp strip varies it
                        // through Tone, and the tier extras use tr or a fixed color.
                        Color c = Color.Lerp(VoxelFactory.Hex("2a2a34"), mt, 0.25f);
                        C(g, new Vector3(0f, 0.56f, -0.04f), new Vector3(0.62f, 0.2f, 0.62f), c); // 贴头后披
                        C(g, new Vector3(0f, 0.3f, -0.29f), new Vector3(0.62f, 0.5f, 0.08f), c); // 后垂片
                        // Both side panels use sx * 0.3 with one shared size, so they mirror about
                        // x = 0.
                        foreach (float sx in new[] { -1f, 1f })
                            C(g, new Vector3(sx * 0.3f, 0.3f, 0f), new Vector3(0.05f, 0.5f, 0.56f), c); // 两侧
                        // The rotation goes on the transform of the value C returns, tilting this
                        // pad 20 degrees about x.
                        C(g, new Vector3(0f, 0.66f, 0.2f), new Vector3(0.22f, 0.08f, 0.2f), c).transform.localRotation = Quaternion.Euler(20, 0, 0); // 颈饰搭扣垫
                        C(g, new Vector3(0f, 0.18f, 0.27f), new Vector3(0.46f, 0.16f, 0.04f), Tone(c, 0.1f)); // 扣口
                        if (tier >= 1) C(g, new Vector3(0f, 0.27f, 0.29f), new Vector3(0.46f, 0.02f, 0.01f), tr);
                        if (tier >= 3) C(g, new Vector3(0.16f, 0.18f, 0.295f), new Vector3(0.05f, 0.05f, 0.01f), VoxelFactory.Hex("ff3a5a"), true); // 主题红宝石扣
                        break;
                    }
                case 19: // 羽饰头带
                    {
                        // Lerps toward tr rather than mt, so the feathers follow the trim color
                        // while the band below follows mt.
                        Color feather = Color.Lerp(VoxelFactory.Hex("b8f0ff"), tr, 0.3f);
                        C(g, new Vector3(0f, 0.5f, 0.02f), new Vector3(0.52f, 0.04f, 0.52f), Tone(mt, 0.2f)); // 头带片
                        // Five feathers for i = -2..2; h is 0.2 at the middle, 0.13 next to it and
                        // 0.08 at both ends.
                        for (int i = -2; i <= 2; i++)
                        {
                            float h = i == 0 ? 0.2f : (Mathf.Abs(i) == 1 ? 0.13f : 0.08f);
                            // The y of 0.52 + h / 2 raises each center by half its own h, the same
                            // h used as its y size; z steps back 0.02 per step outward, and the z
                            // angle -i * 8 fans them, e.g. i = 2 at -16 degrees. Only i == 0
                            // passes true as the last argument.
                            C(g, new Vector3(i * 0.09f, 0.52f + h / 2f, 0.27f - Mathf.Abs(i) * 0.02f), new Vector3(0.05f, h, 0.04f), feather, i == 0).transform.localRotation = Quaternion.Euler(0, 0, -i * 8f);
                        }
                        // At tier 2 and above, two more pieces in the feather color are added at x
                        // ±0.27, both with the true flag.
                        if (tier >= 2)
                            foreach (float sx in new[] { -1f, 1f })
                                C(g, new Vector3(sx * 0.27f, 0.5f, 0.1f), new Vector3(0.03f, 0.06f, 0.06f), feather, true); // 侧羽
                        break;
                    }
                case 20: // 颅骨面罩
                    {
                        // b takes 20% of mt, while hi is fixed, so the spikes and the top piece
                        // ignore the item tint.
                        Color b = Color.Lerp(VoxelFactory.Hex("d8a03a"), mt, 0.2f);
                        Color hi = VoxelFactory.Hex("b8702a");
                        C(g, new Vector3(0f, 0.44f, 0f), new Vector3(0.6f, 0.36f, 0.58f), b); // 颅顶
                        C(g, new Vector3(0f, 0.3f, 0.29f), new Vector3(0.44f, 0.12f, 0.03f), Tone(b, -0.2f)); // 颚
                        foreach (float sx in new[] { -1f, 1f })
                            C(g, new Vector3(sx * 0.12f, 0.46f, 0.295f), new Vector3(0.1f, 0.04f, 0.01f), VoxelFactory.Hex("2a1a0a")); // 眼眶
                        // Nine angles from -150 to 150 degrees in 37.5 degree steps. i = 4 (a = 0)
                        // lands at x 0, y 0.5, z -0.1; i = 0 (a = -150) at x -0.19, y about 0.35,
                        // z about -0.007. With 0.38 in x but only 0.05 in z, the pieces form a
                        // flat arc that is highest at the middle.
                        for (int i = 0; i < 9; i++)
                        {
                            float a = Mathf.Lerp(-150f, 150f, i / 8f) * Mathf.Deg2Rad;
                            // Heights alternate 0.3 and 0.24 by i % 2; even i use hi and odd i use
                            // Tone(hi, 0.15).
                            C(g, new Vector3(Mathf.Sin(a) * 0.38f, 0.42f + Mathf.Cos(a) * 0.08f, -0.05f + Mathf.Cos(a) * -0.05f), new Vector3(0.14f, 0.3f - (i % 2) * 0.06f, 0.14f), (i & 1) == 0 ? hi : Tone(hi, 0.15f));
                        }
                        C(g, new Vector3(0f, 0.72f, -0.05f), new Vector3(0.4f, 0.12f, 0.4f), hi); // 头骨
                        // Reuses the eye socket x of ±0.12 and y 0.46, at z 0.30 just past the
                        // sockets' 0.295.
                        if (tier >= 3)
                            foreach (float sx in new[] { -1f, 1f })
                                C(g, new Vector3(sx * 0.12f, 0.46f, 0.30f), new Vector3(0.04f, 0.03f, 0.01f), VoxelFactory.Hex("ffd34d"), true); // 金牙
                        break;
                    }
                case 21: // 冰霜冠
                    // IceA, IceB and IceGlow are shared fields, not derived from mt or tr, so this
                    // case looks the same for any tint; the ice chest and leg cases use them too.
                    C(g, new Vector3(0f, 0.52f, 0f), new Vector3(0.56f, 0.07f, 0.56f), IceB);
                    // Eight spikes at 45 degree steps on radius 0.26; even i are 0.24 tall in
                    // IceA, odd i 0.14 tall in IceB. i = 0 sits at angle 0, i.e. x 0 and z 0.26,
                    // and is the only one flagged true.
                    for (int i = 0; i < 8; i++)
                    {
                        float a = i / 8f * Mathf.PI * 2f;
                        float h = i % 2 == 0 ? 0.24f : 0.14f;
                        C(g, new Vector3(Mathf.Sin(a) * 0.26f, 0.56f + h / 2f, Mathf.Cos(a) * 0.26f), new Vector3(0.07f, h, 0.07f), i % 2 == 0 ? IceA : IceB, i == 0);
                    }
                    Gem(g, new Vector3(0f, 0.54f, 0.29f), 0.08f, IceGlow, true);
                    break;
                // Any it.visual outside 15 to 21 lands here, including values no case names, so a
                // new head visual needs its own case or it builds this set.
                default: // 无限头盔 = 饥饿之眼面罩 + 黑金发光
                    C(g, new Vector3(0f, 0.42f, 0f), new Vector3(0.62f, 0.42f, 0.6f), InfA); // 头部暗红基色
                    C(g, new Vector3(0f, 0.36f, 0.3f), new Vector3(0.48f, 0.04f, 0.02f), InfGlow, true); // 眼面罩发光横条
                    C(g, new Vector3(0f, 0.24f, 0.3f), new Vector3(0.04f, 0.1f, 0.02f), InfGlow, true);
                    Band(g, new Vector3(0f, 0.6f, 0.305f), 0.5f, 0.06f, 0.02f, 6, InfB, InfA); // 前额饰带
                    foreach (float sx in new[] { -1f, 1f })
                    {
                        // The returned value is kept in h so the tip below can use h.transform as
                        // its parent.
                        var h = C(g, new Vector3(sx * 0.26f, 0.76f, -0.04f), new Vector3(0.08f, 0.38f, 0.08f), VoxelFactory.Hex("1a0a0a"));
                        h.transform.localRotation = Quaternion.Euler(-15, 0, sx * -18f);
                        // Parented to the horn instead of g, so these vectors are in the horn's
                        // local space and the tip follows the -15 degree x tilt and ±18 degree z
                        // tilt set above.
                        C(h.transform, new Vector3(0f, 0.45f, 0f), new Vector3(0.9f, 0.15f, 0.9f), InfGlow, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// tw and td enter the x and z values of the pieces that wrap around g, each layer adding
        /// its own margin; front details sit at td / 2f plus a small offset along +z.
        /// </summary>
        static void ChestY(CharacterModel m, Transform g, Item it, Color mt, Color tr, float tw, float td)
        {
            int tier = Detail(it);
            switch (it.visual)
            {
                case 12: // 皮甲：染色皮片 + 腰带 + 裙摆
                    {
                        Color d = Color.Lerp(VoxelFactory.Hex("5a7a4a"), mt, 0.2f);
                        // Wrapping layers add growing margins to tw and td, 0.01 here and 0.03 for
                        // the belt, e.g. tw 0.5 gives 0.51 then 0.53.
                        C(g, new Vector3(0f, 0.32f, 0f), new Vector3(tw + 0.01f, 0.56f, td + 0.01f), d); // 染色片
                        C(g, new Vector3(0f, 0.56f, td / 2f + 0.01f), new Vector3(0.22f, 0.08f, 0.01f), Tone(d, -0.15f)); // 内襟
                        C(g, new Vector3(0f, 0.08f, 0f), new Vector3(tw + 0.03f, 0.07f, td + 0.03f), Leather); // 腰带
                        if (tier >= 1)
                            foreach (float sx in new[] { -0.2f, 0.18f })
                                C(g, new Vector3(sx, 0.04f, td / 2f + 0.04f), new Vector3(0.10f, 0.10f, 0.05f), LeatherD); // 兽皮穗带
                        // The skirt's parent is what Group returns for m.hips, so its offsets are
                        // in that space rather than g's.
                        var hips = Group(m.hips);
                        C(hips, new Vector3(0f, -0.1f, 0f), new Vector3(tw + 0.03f, 0.2f, td + 0.03f), Tone(d, -0.06f)); // 裙摆
                        break;
                    }
                case 13: // 熊皮甲：铜护胸 + 皮带
                    {
                        C(g, new Vector3(0f, 0.33f, 0f), new Vector3(tw + 0.02f, 0.56f, td + 0.02f), Bronze);
                        // Plates at x = ±tw * 0.2 with x size tw * 0.34; for tw 0.5 that gives
                        // centers ±0.1 and size 0.17.
                        foreach (float sx in new[] { -1f, 1f })
                            C(g, new Vector3(sx * tw * 0.2f, 0.44f, td / 2f + 0.02f), new Vector3(tw * 0.34f, 0.16f, 0.02f), Tone(Bronze, 0.12f));
                        for (int i = 0; i < 3; i++)
                            C(g, new Vector3(0f, 0.16f + i * 0.08f, td / 2f + 0.015f), new Vector3(0.26f, 0.05f, 0.015f), Tone(Bronze, 0.06f));
                        var hips = Group(m.hips);
                        // Five hip strips from x -0.24 to 0.24 in 0.12 steps, alternating Leather
                        // and LeatherD by parity.
                        for (int i = 0; i < 5; i++)
                            C(hips, new Vector3(-0.24f + i * 0.12f, -0.12f, td / 2f + 0.01f), new Vector3(0.1f, 0.24f, 0.02f), (i & 1) == 0 ? Leather : LeatherD);
                        if (tier >= 2)
                            foreach (var a in new[] { m.armL, m.armR })
                                C(Group(a), new Vector3(0f, -0.04f, 0f), new Vector3(0.38f, 0.22f, 0.4f), BronzeD);
                        break;
                    }
                case 14: // 铠甲衣
                    {
                        Color padCol = VoxelFactory.Hex("6a4a32");
                        C(g, new Vector3(0f, 0.32f, 0f), new Vector3(tw + 0.02f, 0.56f, td + 0.02f), Leather);
                        // Seven pads from x -0.3 to 0.3 in 0.1 steps; odd i are 0.04 taller and
                        // use Tone(padCol, 0.12). Their z value td + 0.08 is the largest of this
                        // case.
                        for (int i = 0; i < 7; i++)
                            C(g, new Vector3(-0.3f + i * 0.1f, 0.6f, 0f), new Vector3(0.12f, 0.12f + (i % 2) * 0.04f, td + 0.08f), (i & 1) == 0 ? padCol : Tone(padCol, 0.12f));
                        foreach (float sx in new[] { -1f, 1f })
                            C(g, new Vector3(sx * 0.14f, 0.5f, td / 2f + 0.05f), new Vector3(0.04f, 0.1f, 0.04f), VoxelFactory.Hex("f0e6d0")).transform.localRotation = Quaternion.Euler(0, 0, sx * 20f);
                        C(g, new Vector3(0f, 0.08f, 0f), new Vector3(tw + 0.04f, 0.08f, td + 0.04f), LeatherD);
                        // Unlike case 13, these arm pads are added at every tier.
                        foreach (var a in new[] { m.armL, m.armR })
                            C(Group(a), new Vector3(0f, -0.02f, 0f), new Vector3(0.40f, 0.24f, 0.42f), padCol);
                        break;
                    }
                case 15: // 板甲（金属外层 + 红腰带）
                    {
                        Color metal = Color.Lerp(VoxelFactory.Hex("22222c"), mt, 0.2f);
                        Color red = Color.Lerp(VoxelFactory.Hex("a82a2a"), tr, 0.3f);
                        C(g, new Vector3(0f, 0.32f, 0f), new Vector3(tw + 0.01f, 0.56f, td + 0.01f), metal);
                        foreach (float sx in new[] { -1f, 1f }) // 胸板 V 形
                            C(g, new Vector3(0f, 0.36f, td / 2f + 0.012f), new Vector3(0.07f, 0.66f, 0.01f), Tone(metal, 0.12f)).transform.localRotation = Quaternion.Euler(0, 0, sx * 32f);
                        C(g, new Vector3(0f, 0.1f, 0f), new Vector3(tw + 0.03f, 0.12f, td + 0.03f), red); // 红腰带
                        C(g, new Vector3(0.2f, 0f, td / 2f + 0.02f), new Vector3(0.08f, 0.2f, 0.02f), red);
                        if (tier >= 2)
                            foreach (var a in new[] { m.armL, m.armR })
                                for (int i = 0; i < 3; i++)
                                    C(Group(a), new Vector3(0f, -0.36f - i * 0.06f, 0f), new Vector3(0.3f, 0.03f, 0.32f), Tone(metal, 0.15f)); // 手甲护片
                        if (tier >= 3)
                            C(g, new Vector3(-0.18f, 0.44f, td / 2f + 0.02f), new Vector3(0.06f, 0.06f, 0.01f), VoxelFactory.Hex("e8e8f0")); // 胸前徽记
                        break;
                    }
                case 16: // 圣甲（白金 + 金饰）
                    {
                        Color white = VoxelFactory.Hex("f0ece4");
                        Color gold = VoxelFactory.Hex("e8c04a");
                        // white and gold are fixed values, so this case uses neither mt nor tr.
                        C(g, new Vector3(0f, 0.32f, 0f), new Vector3(tw + 0.02f, 0.58f, td + 0.02f), white);
                        C(g, new Vector3(0f, 0.32f, td / 2f + 0.015f), new Vector3(0.14f, 0.56f, 0.01f), gold); // 正中金线
                        C(g, new Vector3(0f, 0.42f, td / 2f + 0.025f), new Vector3(0.04f, 0.14f, 0.01f), Tone(gold, 0.3f));
                        C(g, new Vector3(0f, 0.45f, td / 2f + 0.025f), new Vector3(0.10f, 0.04f, 0.01f), Tone(gold, 0.3f));
                        var hips = Group(m.hips);
                        // Four layers step down 0.13 each (y -0.04, -0.17, -0.30, -0.43) and grow
                        // 0.03 in x and z per layer, so each lower layer is wider; only i == 3 is
                        // gold.
                        for (int i = 0; i < 4; i++) // 分层裙摆
                            C(hips, new Vector3(0f, -0.04f - i * 0.13f, 0f), new Vector3(tw + 0.02f + i * 0.03f, 0.14f, td + i * 0.03f), i == 3 ? gold : white);
                        if (tier >= 3)
                            Gem(g, new Vector3(0f, 0.56f, td / 2f + 0.03f), 0.06f, VoxelFactory.Hex("8af0ff"), true);
                        break;
                    }
                case 17: // 冰霜甲（冰蓝透光）
                    C(g, new Vector3(0f, 0.33f, 0f), new Vector3(tw + 0.04f, 0.56f, td + 0.04f), IceB);
                    // Six strips start at x -0.4tw and step 0.16tw, so i = 5 lands at 0.4tw and
                    // the row is centered; tw 0.5 gives -0.2 to 0.2 in 0.08 steps. Odd i sit 0.06
                    // higher.
                    for (int i = 0; i < 6; i++)
                        C(g, new Vector3(-tw * 0.4f + i * tw * 0.16f, 0.36f + (i % 2) * 0.06f, td / 2f + 0.03f), new Vector3(0.08f, 0.3f, 0.03f), (i & 1) == 0 ? IceA : Tone(IceB, 0.15f));
                    Gem(g, new Vector3(0f, 0.42f, td / 2f + 0.06f), 0.14f, IceGlow, true);
                    foreach (var a in new[] { m.armL, m.armR })
                    {
                        var aa = Group(a);
                        C(aa, new Vector3(0f, -0.03f, 0f), new Vector3(0.44f, 0.28f, 0.46f), IceB);
                        // Three spikes per arm at z -0.12, 0 and 0.12, each tilted -15 degrees
                        // about x; only the middle one (i == 1) passes true.
                        for (int i = 0; i < 3; i++)
                            C(aa, new Vector3(0f, 0.16f + (i % 2) * 0.04f, -0.12f + i * 0.12f), new Vector3(0.06f, 0.22f, 0.06f), IceA, i == 1).transform.localRotation = Quaternion.Euler(-15, 0, 0);
                    }
                    C(g, new Vector3(0f, 0.07f, 0f), new Vector3(tw + 0.07f, 0.09f, td + 0.07f), IceA);
                    break;
                // Catches every visual code other than 12 to 17, including unnamed ones.
                default: // 无限胸甲 = 饥饿之眼 + 黑金围裙 + 断链 + 圣殿符印
                    C(g, new Vector3(0f, 0.33f, 0f), new Vector3(tw + 0.04f, 0.56f, td + 0.04f), InfA);
                    Band(g, new Vector3(0f, 0.5f, td / 2f + 0.025f), tw * 0.86f, 0.1f, 0.02f, 6, InfB, InfA); // 胸前黑金辉光条
                    C(g, new Vector3(-0.08f, 0.32f, td / 2f + 0.035f), new Vector3(0.03f, 0.22f, 0.01f), InfGlow, true); // 饥饿之眼开口裂 (发光左右边)
                    C(g, new Vector3(0.06f, 0.26f, td / 2f + 0.035f), new Vector3(0.12f, 0.03f, 0.01f), InfGlow, true);
                    C(g, new Vector3(0.12f, 0.36f, td / 2f + 0.035f), new Vector3(0.03f, 0.14f, 0.01f), InfGlow, true);
                    Gem(g, new Vector3(0f, 0.44f, td / 2f + 0.05f), 0.12f, InfGlow, true); // 胸口饥饿核心
                    foreach (var a in new[] { m.armL, m.armR }) // 断链肩甲
                    {
                        var aa = Group(a);
                        C(aa, new Vector3(0f, -0.03f, 0f), new Vector3(0.46f, 0.3f, 0.48f), InfA);
                        // Tilted 20 degrees about z with no sx factor, so both arms lean the same
                        // way instead of mirroring.
                        C(aa, new Vector3(0f, 0.2f, 0f), new Vector3(0.08f, 0.26f, 0.08f), VoxelFactory.Hex("1a0a0a")).transform.localRotation = Quaternion.Euler(0, 0, 20);
                        C(aa, new Vector3(0f, -0.06f, 0.245f), new Vector3(0.14f, 0.03f, 0.01f), InfGlow, true); // 眼面符印
                    }
                    C(g, new Vector3(0f, 0.07f, 0f), new Vector3(tw + 0.07f, 0.09f, td + 0.07f), InfB); // 圣殿黑金底带
                    break;
            }
        }

        /// <summary>
        /// Receives no g; it makes a Group per leg and runs the switch inside the loop, so both
        /// legs get identical local offsets rather than mirrored ones, e.g. case 9's x 0.05 is on
        /// the same local side of each leg.
        /// </summary>
        static void LegsY(CharacterModel m, Item it, Color mt, Color tr)
        {
            int tier = Detail(it);
            foreach (var leg in new[] { m.legL, m.legR })
            {
                var g = Group(leg);
                switch (it.visual)
                {
                    case 9: // 铁甲裤（金属 + 皮护膝）
                        {
                            Color c = Color.Lerp(VoxelFactory.Hex("6a6a7a"), mt, 0.2f);
                            C(g, new Vector3(0f, -0.3f, 0f), new Vector3(0.29f, 0.58f, 0.31f), c);
                            C(g, new Vector3(0.05f, -0.28f, 0.16f), new Vector3(0.10f, 0.10f, 0.01f), Tone(c, -0.2f));
                            C(g, new Vector3(0f, -0.6f, 0f), new Vector3(0.30f, 0.04f, 0.32f), Leather); // 皮护膝
                            break;
                        }
                    case 10: // 铜甲裤（铜护腿片）
                        C(g, new Vector3(0f, -0.4f, 0.03f), new Vector3(0.30f, 0.42f, 0.32f), Bronze);
                        C(g, new Vector3(0f, -0.26f, 0.18f), new Vector3(0.14f, 0.12f, 0.03f), Tone(Bronze, 0.15f));
                        C(g, new Vector3(0f, -0.68f, 0.05f), new Vector3(0.32f, 0.20f, 0.38f), Leather); // 皮靴
                        // Start x -0.08 with step 0.08 and count 3 is symmetric about 0, since
                        // -0.08 + 2 × 0.08 = 0.08.
                        if (tier >= 2) Rivets(g, new Vector3(-0.08f, -0.5f, 0.18f), new Vector3(0.08f, 0, 0), 3, BronzeD, 0.03f);
                        break;
                    case 11: // 皮甲裤
                        {
                            // c is fixed here, so these leggings take neither mt nor tr.
                            Color c = VoxelFactory.Hex("8a6a4a");
                            C(g, new Vector3(0f, -0.58f, 0.03f), new Vector3(0.32f, 0.38f, 0.34f), Leather); // 长靴
                            C(g, new Vector3(0f, -0.38f, 0.03f), new Vector3(0.36f, 0.1f, 0.38f), c); // 靴套
                            for (int i = 0; i < 3; i++)
                                C(g, new Vector3(-0.1f + i * 0.1f, -0.45f, 0.21f), new Vector3(0.06f, 0.06f, 0.02f), Tone(c, 0.12f));
                            break;
                        }
                    // Shares its first and fourth vectors with the default case; the two differ in
                    // colors, in the glow strip's y and height, and in the default's extra tilted
                    // piece.
                    case 12: // 冰霜甲裤（冰蓝靴）
                        C(g, new Vector3(0f, -0.36f, 0.02f), new Vector3(0.32f, 0.52f, 0.34f), IceB);
                        C(g, new Vector3(0f, -0.24f, 0.19f), new Vector3(0.18f, 0.16f, 0.03f), IceA);
                        C(g, new Vector3(0f, -0.44f, 0.19f), new Vector3(0.03f, 0.16f, 0.01f), IceGlow, true);
                        C(g, new Vector3(0f, -0.69f, 0.07f), new Vector3(0.34f, 0.22f, 0.42f), IceA);
                        break;
                    // Any visual other than 9 to 12 builds this set.
                    default: // 无限靴 = 黑皮 + 断链 + 脚踝红饰
                        C(g, new Vector3(0f, -0.36f, 0.02f), new Vector3(0.32f, 0.52f, 0.34f), InfA);
                        C(g, new Vector3(0f, -0.24f, 0.19f), new Vector3(0.18f, 0.16f, 0.03f), InfB);
                        C(g, new Vector3(0f, -0.42f, 0.19f), new Vector3(0.03f, 0.20f, 0.01f), InfGlow, true); // 垂落断链
                        C(g, new Vector3(0f, -0.69f, 0.07f), new Vector3(0.34f, 0.22f, 0.42f), InfB);
                        // Tilted 40 degrees about x; since it runs inside the leg loop, each leg
                        // gets one.
                        C(g, new Vector3(0f, -0.2f, 0.22f), new Vector3(0.05f, 0.12f, 0.05f), VoxelFactory.Hex("1a0a0a")).transform.localRotation = Quaternion.Euler(40, 0, 0); // 脚踝断链扣
                        break;
                }
            }
        }
    }
}
