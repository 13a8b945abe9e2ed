/*
 * Builds voxel body parts for two monster models by stacking rounded boxes, ellipsoids, capsules,
 * cones and chains into a HiVoxel.VG grid, each with a per-point color callback. GolemParts sends
 * most rock pieces through Shell, which hands Rk the world point, its offset from the box center
 * and the half-size. A part's tint therefore comes from its seed, and its surface pattern from the
 * style field. Decorations gated on style == 0 are drawn after the rock they sit on, and the
 * head's hole is carved and rimmed only after all surrounding shells exist. Many callbacks are
 * created once and kept in fields via the ?? assignment, so repeated builds reuse the same
 * delegates.
 */
using UnityEngine;
namespace SelvaNex
{
    public static partial class MonsterModels
    {
        //   库底子颜色函数一律 (p, q, half, seed)：p=世界点，q=p-中心，half=包络半尺寸。
        private sealed partial class GolemParts
        {
            internal Color Rk(Vector3 p, Vector3 q, Vector3 half, int seed)
            {
                // Golden-ratio spread of the seed picks the rock/rock2 mix, kept within 0.15 to
                // 0.65; seed 1 gives h = 0.618 and t ≈ 0.459, while seed 2 gives 1.236, wrapping
                // to 0.236 and t ≈ 0.268.
                float h = Mathf.Repeat(seed * 0.618f, 1f);
                Color c = Color.Lerp(rock, rock2, 0.15f + h * .5f);
                if (style == 0 && Mathf.Repeat(p.y * 11f + Sculpt.N(p, 4f) * .6f, 1f) < .14f) c = Sculpt.Dk(c, .12f); // 漩纹
                if (style == 1 && Sculpt.N(p, 6f) < .32f) c = Sculpt.Dk(c, .4f);                                       // 斑块深缝
                if (style == 2 && Sculpt.N(p, 5f) > .62f) c = Sculpt.Lt(c, .12f);                                      // 骨质斑
                if (style == 3 && q.y > half.y * .55f && Sculpt.N(p, 5f) > .5f) c = Color.Lerp(c, moss, .75f);          // 顶面苔藓
                // The largest of the three box-normalized offsets exceeds 0.9 only in the outer
                // tenth of the box on some axis; for example, q.x = 0.2 with half.x = 0.22 gives
                // 0.909, so edge seams appear only near faces.
                if (Mathf.Max(Mathf.Abs(q.x) / half.x, Mathf.Max(Mathf.Abs(q.y) / half.y, Mathf.Abs(q.z) / half.z)) > .9f
                    && Sculpt.H(p, .045f) < .35f) c = Sculpt.Dk(c, .2f);                                              // 侧缝
                // Only points in the top 30% of the upper half (q.y above 0.7 * half.y) get the
                // lift, independent of style.
                if (q.y > half.y * .7f) c = Sculpt.Lt(c, .06f);                                                       // 受光面
                return Sculpt.Speckle(c, p);
            }
            internal void Shell(HiVoxel.VG g, Vector3 ctr, Vector3 half, float rad, int seed)
            {
                // Passing p - ctr keeps Rk's edge and top tests relative to this box, so every
                // shell gets its own seams and lit top whatever its position.
                g.RoundBox(ctr, half, rad, p => Col(Rk(p, p - ctr, half, seed)));
            }
            internal void Build(HiVoxel.VG g)
            {
                Shell(g, GolemV(0, -0.28f, 0), GolemV(0.22f, 0.27f, 0.24f), 0.0518f, 1); // 躯干
                Shell(g, GolemV(0, -0.50f, 0.17f), GolemV(0.13f, 0.09f, 0.08f), 0.0296f, 2); // 腹部
                Shell(g, GolemV(0, -0.70f, 0.01f), GolemV(0.24f, 0.15f, 0.26f), 0.0518f, 3); // 胯部
                Shell(g, GolemV(0, -0.90f, 0.07f), GolemV(0.28f, 0.08f, 0.33f), 0.037f, 4); // 裙
                // i runs from -1 to 1, giving three strips at x = -0.17, 0 and 0.17 with seeds 5,
                // 6 and 7.
                for (int i = -1; i <= 1; i++) Shell(g, GolemV(i * .17f, -.91f, .38f), GolemV(.075f, .07f, .07f), .0222f, 6 + i); // 三页纸长条
                // The stripe flips every 0.025 units of x: x = 0.01 gives 0.2 (cloth), and x =
                // 0.03 gives 0.6 (the other shade).
                if (style == 0) g.RoundBox(GolemV(0, -.62f, .01f), GolemV(.255f, .04f, .275f), .0148f, waistStripesFn ?? (waistStripesFn = _ => Col(Mathf.Repeat(_.x * 20f, 1f) < .5f ? cloth : Sculpt.Dk(cloth, .15f)))); // 腰布竖条
            }
            // 魔方头：主体立方 + 六片错开的小立方
            internal void Head(HiVoxel.VG g)
            {
                Shell(g, GolemV(0, 0.30f, 0), GolemV(0.44f, 0.22f, 0.34f), 0.0592f, 10); // 主方块
                // Two rows by three columns give six cubes at x = -0.47, 0, 0.47 and y = 0.68,
                // 1.02, with the upper row pushed back 0.02 in z; seeds come out as 17, 18, 20,
                // 21, 23 and 24, and the middle column is narrower in x and deeper in z than the
                // sides.
                for (int j = -1; j <= 1; j++) for (int i = 0; i < 2; i++)
                    Shell(g, GolemV(j * .47f, .68f + i * .34f, -i * .02f), GolemV(j == 0 ? .24f : .25f, .17f, j == 0 ? .46f : .44f), .0444f, 20 + j * 3 + i); // 六边小立方
                Shell(g, GolemV(0, 1.25f, -.13f), GolemV(.55f, .15f, .4f), .0518f, 30); // 横梁
                foreach (float sx in new[] { -1f, 1f }) // 分开的眼窗
                { Vector3 sc = GolemV(sx * .66f, 1.24f, .02f), sr = GolemV(.28f, .24f, .32f); int sd = SummonLook0 + (int)sx; g.Ellipsoid(sc, sr, _ => Col(Rk(_, _ - (sc), sr, sd))); Shell(g, GolemV(sx * .72f, 1.50f, -.05f), GolemV(.13f, .12f, .14f), .037f, 44 + (int)sx); }
                Shell(g, GolemV(.22f, 1.48f, -.32f), GolemV(.15f, .16f, .15f), .037f, 50); Shell(g, GolemV(-.28f, 1.42f, -.28f), GolemV(.12f, .18f, .12f), .037f, 51); // 顶部立方
                // Erasing must follow all the head shells, or later shells would refill the
                // sphere; rim works out to 0.1258 + 0.072 ≈ 0.1978.
                Vector3 hole = GolemV(0, .84f, .47f); float hr = .1258f; g.Erase(_ => (_ - hole).sqrMagnitude < hr * hr); float rim = hr + 0.072000004f;
                // The fill box is the cube around the hole, but the callback returns a color only
                // for points between hr and rim whose key is already in g.v, and null elsewhere,
                // so only remaining voxels around the opening are recolored.
                g.Fill(hole - Vector3.one * rim, hole + Vector3.one * rim, _ => { float d = (_ - hole).magnitude; return d >= hr && d < rim && g.v.ContainsKey(g.Key(_)) ? Col(dark) : null; }); // 洞口暗纹
                if (style == 0) // 荆棘冠
                {
                    g.RoundBox(GolemV(0, .42f, 0), GolemV(.47f, .06f, .37f), .0222f, crownBandFn ?? (crownBandFn = _ => Col(Mathf.Repeat(_.x * 9f, 1f) < .18f ? cloth2 : cloth))); // 内层镶珠冠带
                    g.RoundBox(GolemV(.12f, .20f, .36f), GolemV(.11f, .18f, .025f), .0148f, crownFrontFn ?? (crownFrontFn = _ => Col(Mathf.Repeat(_.y * 14f, 1f) < .2f ? Sculpt.Dk(cloth, .2f) : cloth))); // 外层前沿镶珠
                    // Four beads sit at x = 0.04, 0.095, 0.15 and 0.205; odd j drops the lower end
                    // to -0.10 instead of -0.06, giving a staggered fringe.
                    for (int j = 0; j < 4; j++) g.Capsule(GolemV(.04f + j * .055f, .02f, .37f), GolemV(.04f + j * .055f, -.06f - (j % 2) * .04f, .38f), .01332f, .008880001f, crownBeadFn ?? (crownBeadFn = (_, u) => Col(Sculpt.Dk(cloth, .25f))), 1f); // 镶珠粒
                    // The color alternates each time u * 18 crosses half an integer, so the rope
                    // shows 18 light and dark pairs across u from 0 to 1.
                    g.Capsule(GolemV(-.64f, 1.32f, .30f), GolemV(-.28f, .50f, .42f), .0185f, .0185f, stripedRopeFn ?? (stripedRopeFn = (_, u) => Col(Mathf.Repeat(u * 18f, 1f) < .5f ? rope : Sculpt.Lt(rope, .2f))), 1f); // 条纹绳
                    g.Capsule(GolemV(-.55f, 1.42f, .14f), GolemV(-.55f, 1.68f, .14f), .037f, .0333f, cactusStemFn ?? (cactusStemFn = (_, u) => Col(Sculpt.H(_, .045f) < .12f ? C("") : cactus)), 1f);
                    // The spike starts at y = 1.55 on the stem's axis, and its end (-0.46, 1.57,
                    // 0.14) is where the tip capsule below begins, so the three capsules join into
                    // one branch.
                    g.Capsule(GolemV(-.55f, 1.55f, .14f), GolemV(-.46f, 1.57f, .14f), .0222f, .0222f, cactusSpikeFn ?? (cactusSpikeFn = (_, u) => Col(cactus)), 1f); // 增生尖刺
                    g.Capsule(GolemV(-.46f, 1.57f, .14f), GolemV(-.46f, 1.65f, .14f), .0222f, .019240001f, cactusTipFn ?? (cactusTipFn = (_, u) => Col(Sculpt.Lt(cactus, .1f))), 1f);
                    // Three pebbles of decreasing size cluster near x ≈ 0.5, y ≈ 1.47 in dark,
                    // light and mid rock shades.
                    g.Ellipsoid(GolemV(.50f, 1.47f, .15f), GolemV(.045f, .035f, .045f), darkPebbleFn ?? (darkPebbleFn = _ => Col(Sculpt.Dk(rock2, .25f))));
                    g.Ellipsoid(GolemV(.58f, 1.48f, .24f), GolemV(.035f, .03f, .035f), lightPebbleFn ?? (lightPebbleFn = _ => Col(Sculpt.Lt(rock, .1f))));
                    g.Ellipsoid(GolemV(.44f, 1.46f, .26f), GolemV(.03f, .025f, .03f), midPebbleFn ?? (midPebbleFn = _ => Col(Sculpt.Dk(rock, .15f))));
                }
            }
            // 展开后的姿态
            internal void Posed(HiVoxel.VG g)
            {
                Shell(g, GolemV(0, .06f, 0), GolemV(.24f, .19f, .21f), .0444f, 60);
                Shell(g, GolemV(0, .24f, .07f), GolemV(.29f, .065f, .19f), .0222f, 61);
                Shell(g, GolemV(0, -.12f, .06f), GolemV(.20f, .06f, .17f), .0222f, 62);
                foreach (float sx in new[] { -1f, 1f })
                    g.RoundBox(GolemV(sx * .12f, .09f, .2f), GolemV(.07f, .035f, .03f), .0074f, _ => Col(MonsterModels.kEye));
                if (style == 0) { g.RoundBox(GolemV(0, .2f, -.03f), GolemV(.26f, .06f, .21f), .0222f, posedClothFn ?? (posedClothFn = _ => Col(Mathf.Repeat(_.y * 30f + _.x * 6f, 1f) < .3f ? cloth2 : cloth)));
                    g.Capsule(GolemV(.16f, .16f, -.2f), GolemV(.26f, -.1f, -.33f), .0333f, .0185f, posedSashFn ?? (posedSashFn = (_, u) => Col(Color.Lerp(cloth, Sculpt.Dk(cloth, .3f), u))), 1f); }
            }
            // 腿：大腿 + 膝 + 小腿 + 足 + 趾
            internal void Leg(HiVoxel.VG g, float sx)
            {
                // Leg seeds do not depend on sx, so both legs get the same base tint from Rk.
                Shell(g, GolemV(0, -.28f, 0), GolemV(.21f, .29f, .22f), .0518f, 70);
                g.Ellipsoid(GolemV(0, -.56f, 0), GolemV(.16f, .12f, .16f), kneeFn ?? (kneeFn = _ => Col(Sculpt.Dk(rock2, .2f)))); // 膝
                Shell(g, GolemV(0, -.78f, 0), GolemV(.19f, .22f, .2f), .0444f, 71);
                Shell(g, GolemV(0, -1.12f, .03f), GolemV(.29f, .22f, .29f), .0592f, 72); // 足
                // Four toes at x = -0.18, -0.06, 0.06 and 0.18 with seeds 73 to 76.
                for (int i = 0; i < 4; i++) Shell(g, GolemV(-.18f + i * .12f, -1.2f, .3f), GolemV(.055f, .07f, .05f), .0148f, 73 + i); // 趾
                // The side nub is placed at -sx, opposite the cloth flap, which uses +sx.
                Shell(g, GolemV(-sx * .27f, -1.08f, .12f), GolemV(.06f, .1f, .08f), .0185f, 78);
                if (style == 0)
                {
                    g.RoundBox(GolemV(0, -.86f, 0), GolemV(.205f, .07f, .215f), .0222f, legClothFn ?? (legClothFn = _ => Col(Mathf.Repeat(_.y * 24f - _.x * 8f, 1f) < .5f ? cloth2 : Sculpt.Dk(cloth2, .18f))));
                    g.RoundBox(GolemV(0, -.94f, 0), GolemV(.21f, .015f, .22f), .0074f, legRopeFn ?? (legRopeFn = _ => Col(rope)));
                    g.Capsule(GolemV(sx * .18f, -.9f, -.1f), GolemV(sx * .24f, -1.1f, -.16f), .0222f, .0148f, legFlapFn ?? (legFlapFn = (_, u) => Col(Sculpt.Dk(cloth2, .1f))), 1f);
                }
            }
        }
        private sealed partial class CarapaceParts
        {
            public Color under, shellL, shellD, shell, gold;
            public System.Func<Vector3, Color?> bellyFn;
            public System.Func<Vector3, float, Color?> spineTailFn;
            public System.Func<Vector3, Color?> lidFn;
            public System.Func<Vector3, float, Color?> fangFn, sealChainFn, nbd, nbe, nbf, nbg;
            /// <summary>
            /// The belly is darkened in bands where the fractional part of z * 9 is below 0.22;
            /// since the cached lambda reads under at call time, later changes to that field still
            /// apply.
            /// </summary>
            internal void Under(HiVoxel.VG g) { g.Ellipsoid(new Vector3(0f, .08f, -.08f), new Vector3(.30f, .16f, .38f), bellyFn ?? (bellyFn = _ => Col(Sculpt.Speckle(Mathf.Repeat(_.z * 9f, 1f) < .22f ? Sculpt.Dk(under, .20f) : under, _)))); // 腹
                // The back ridge gets kEye stripes where the fractional part of y * 18 is below
                // 0.2, and the extra Speckle arguments are passed straight through.
                Vector3 pc = new Vector3(0f, .16f, .27f); g.Ellipsoid(pc, new Vector3(.30f, .17f, .16f), _ => Col(Sculpt.Speckle(Mathf.Repeat(_.y * 18f, 1f) < .2f ? MonsterModels.kEye : shellD, _, 18f, 0.18f))); // 背脊
                // The spine tail runs through three points offset from pc with radii tapering from
                // 0.05 to 0.01, blending from shellD to gold along u.
                Sculpt.Chain(g, new[] { pc + new Vector3(0, .14f, .04f), pc + new Vector3(0, .24f, .12f), pc + new Vector3(0, .27f, .22f) }, new[] { .05f, .032f, .010f }, spineTailFn ?? (spineTailFn = (_, u) => Col(Color.Lerp(shellD, gold, u)))); } // 脊刺尾
            internal void Lid(HiVoxel.VG g)  { g.Ellipsoid(new Vector3(0, 0, .02f), new Vector3(.15f, .09f, .10f), lidFn ?? (lidFn = _ => Col(Sculpt.Speckle(shellD, _)))); // 盖
                // t spans -1.1 to 1.1 in steps of 0.44, placing six fangs on an arc; i = 0 gives
                // sin ≈ -0.891 and cos ≈ 0.454, so the tip is at x ≈ -0.089, z ≈ 0.089, and the
                // cone runs outward 0.07 along the same angle.
                for (int i = 0; i < 6; i++) { float t = (i / 5f - .5f) * 2.2f; Vector3 tip = new Vector3(Mathf.Sin(t) * .10f, 0, .08f + Mathf.Cos(t) * .02f); Sculpt.Cone(g, tip, tip + new Vector3(Mathf.Sin(t) * .07f, .01f, Mathf.Cos(t) * .07f), .028f, fangFn ?? (fangFn = (_, u) => Col(Color.Lerp(shell, gold, u)))); } // 尖犬齿
                // Mirrored chains thicken from 0.014 to 0.030 at their outer end, turning gold
                // only where u exceeds 0.8.
                foreach (float sx in new[] { -1f, 1f }) Sculpt.Chain(g, new[] { new Vector3(sx*.10f,.03f,.06f), new Vector3(sx*.17f,.07f,.12f), new Vector3(sx*.20f,.06f,.16f) }, new[] { .014f, .014f, .030f }, sealChainFn ?? (sealChainFn = (_, u) => Col(u > .8f ? gold : shellD))); } // 封印金链
        }
    }
}
