/*
 * Builds the voxel parts of three monster looks, each from its own palette class: a carapace set
 * (leg pairs, body shading, wing covers), a sand-amber-glass set (body, head, legs) and a robed
 * set (body, hooded head, legs). Each builder adds shapes to a `VG` in order, with per-point color
 * callbacks. Where a callback returns null instead of a color, that point of the shape gets no
 * color. Later steps can override earlier ones: `OdeParts.BuildBody` erases a sphere after adding
 * its shapes.
 */
using static SelvaNex.HiVoxel;
using UnityEngine;

namespace SelvaNex
{
    public static partial class MonsterModels
    {
        // 갑각 팔레트: 다리 한 쌍, 몸통 음영, 날개 덮개
        private sealed partial class CarapaceParts
        {
            // 다리 한 쌍: a/b = 앞뒤 관절 인덱스(음수면 생략), 무릎~발목에 금 가시 3개
            internal void BuildLegPair(Transform grp, string name, string key, float sx, int a, int b)
            {
                Sculpt.Part(grp, K(name, key), 0.03f, (g) =>
                {
                    for (int side = 0; side < 2; side++)
                    {
                        int idx = side == 0 ? a : b;
                        if (idx >= 0)
                        {
                            // Joint index spaces legs along z and splays them: idx 0 gives z=0.22
                            // and dz=0.2 (tip reaches forward), idx 1 gives z=0.02 and dz=0
                            // (straight out), idx 2 gives z=-0.18 and dz=-0.2 (tip reaches back).
                            float z = 0.22f - idx * 0.2f;
                            float dz = (1f - idx) * 0.2f;
                            var hip = new Vector3(sx * 0.1f, 0f, z);
                            var knee = new Vector3(sx * 0.32f, 0.12f, z + dz * 0.6f);
                            var ankle = new Vector3(sx * 0.46f, -0.12f, z + dz);
                            var tip = new Vector3(sx * 0.52f, -0.4f, z + dz * 1.15f);
                            g.Capsule(hip, knee, 0.045f, 0.04f, (p, u) => Col(Sculpt.Speckle(shellD, p)), 1f);
                            g.Capsule(knee, ankle, 0.042f, 0.03f, (p, u) => Col(Color.Lerp(shellD, shell, 0.3f)), 1f);
                            for (int n = 0; n < 3; n++)
                            {
                                // The three spines sit at 0.3, 0.55 and 0.8 of the way from knee
                                // to ankle.
                                var o = Vector3.Lerp(knee, ankle, 0.3f + n * 0.25f);
                                Sculpt.Cone(g, o, o + new Vector3(sx * 0.05f, 0.02f, 0.02f), 0.015f, (p, u) => Col(gold));
                            }
                            // 발끝은 금으로
                            g.Capsule(ankle, tip, 0.025f, 0.01f, (p, u) => Col(u > 0.8f ? gold : shellD), 1f);
                        }
                    }
                }, shellD, 0.02f);
            }

            // 몸통 음영: 등 능선은 밝게, 옆구리는 어둡게, 위로 갈수록 금빛
            internal Color? BodyShade(Vector3 p, Vector3 pc)
            {
                Vector3 d = p - pc;
                // The ridge test runs first, so a narrow top-back strip stays light even near the
                // flanks; only then does |d.x|>0.25 darken the sides.
                if (d.y > 0.1f && Mathf.Abs(d.x) < 0.12f && d.z < 0.05f) return Col(shellL);
                if (Mathf.Abs(d.x) > 0.25f) return Col(shellD);
                // The gold tint grows with height and is capped: d.y=0.2 gives 0.5*0.35=0.175; d.y
                // of 0.4 or more gives the full 0.35.
                return Col(Sculpt.Speckle(Color.Lerp(shell, gold, Mathf.Clamp01(d.y * 2.5f) * 0.35f), p));
            }

            // 날개 덮개: 한쪽 절반만, 금 나이테 무늬 + 가장자리 능선 + 세로 줄무늬
            internal void BuildWingCover(VG g, float sx, Vector3 dc, Vector3 off)
            {
                g.Ellipsoid(dc - off, new Vector3(0.36f, 0.24f, 0.42f), (p) =>
                {
                    // The ellipsoid is placed at dc-off, so adding off back maps each point into
                    // the cover's own frame before any test.
                    Vector3 a = p + off;
                    // Rejects the half on the other side of sx, plus a 0.01 gap at the centerline.
                    if (a.x * sx < 0.01f) return null;
                    Vector3 b = a - dc;
                    if (b.y < -0.06f) return null;
                    // Distance in the xz plane from the ring center (sx*0.17, -0.16); rings repeat
                    // every 1/13 ≈ 0.077 and stop at radius 0.2.
                    float r = new Vector2(a.x - sx * 0.17f, a.z + 0.16f).magnitude;
                    // Because of the earlier 0.01 cut, this dark seam covers only |a.x| from 0.01
                    // to 0.03.
                    if (Mathf.Abs(a.x) < 0.03f) return Col(shellD);
                    if (r < 0.2f && Mathf.Repeat(r * 13f, 1f) < 0.22f) return Col(Sculpt.Lt(gold, 0.1f));
                    if (b.y < 0f) return Col(Sculpt.Dk(shell, 0.3f));
                    if (b.y > 0.18f && Mathf.Abs(a.x - sx * 0.12f) < 0.05f) return Col(shellL);
                    // Vertical stripes repeat every 1/22 ≈ 0.045 in |a.x|; rings, underside and
                    // edge ridge are checked first and take priority.
                    if (Mathf.Repeat(Mathf.Abs(a.x) * 22f, 1f) < 0.15f) return Col(Sculpt.Dk(shell, 0.12f));
                    return Col(Sculpt.Speckle(shell, p));
                });
            }
        }

        // 모래·호박·유리 팔레트: 마디 몸통, 안테나, 겹눈 머리, 발톱 다리
        private sealed class OdeParts
        {
            public Color sand;
            public Color amber;
            public Color glass;
            public Color glassL;
            public Color glassD;

            // 셰이더 모티프: 법선 방향을 양자화한 랜덤 특징 + 높이별 팔레트
            internal Color ShellCol(Vector3 p, Vector3 q, float h01)
            {
                // A zero-length q would have no direction, so it falls back to up.
                var n = q.sqrMagnitude > 1e-6f ? q.normalized : Vector3.up;
                // Each normal component is rounded to a step from -3 to 3, so every point sharing
                // a rounded normal gets the same r, which gives flat facets.
                float r = Mathf.Repeat(Mathf.Round(n.x * 3f) * 0.31f + Mathf.Round(n.y * 3f) * 0.17f + Mathf.Round(n.z * 3f) * 0.23f, 1f);
                // Below h01=0.3 it blends sand to amber, from 0.3 to 0.8 amber to glass, and above
                // that it stays glass; e.g. h01=0.55 gives halfway between amber and glass.
                Color c = h01 < 0.3f ? Color.Lerp(sand, amber, h01 / 0.3f) : Color.Lerp(amber, glass, Mathf.Clamp01((h01 - 0.3f) / 0.5f));
                Color col = Color.Lerp(Sculpt.Dk(c, 0.15f), Sculpt.Lt(c, 0.25f), r);
                if (Sculpt.H(p, 0.035f) < 0.05f) col = glassL;
                return col;
            }

            internal void BuildBody(VG g)
            {
                var cc = new Vector3(0f, 0.25f, 0f);
                // The y range -0.13 to 0.63 is exactly the ellipsoid's extent (0.25±0.38), so h01
                // runs from 0 at its bottom to 1 at its top.
                g.Ellipsoid(cc, new Vector3(0.44f, 0.38f, 0.32f), (p) => Col(ShellCol(p, p - cc, Mathf.InverseLerp(-0.13f, 0.63f, p.y))));
                g.Ellipsoid(new Vector3(0f, -0.14f, 0f), new Vector3(0.28f, 0.16f, 0.22f), (p) => Col(Sculpt.Speckle(Color.Lerp(sand, amber, Sculpt.N(p, 8f) * 0.6f), p)));
                // 삼중 안테나
                foreach (float s in new[] { -1f, 1f })
                {
                    Sculpt.Cone(g, new Vector3(s * 0.34f, 0.5f, -0.02f), new Vector3(s * 0.58f, 0.92f, -0.12f), 0.11f, (p, u) => Col(Color.Lerp(glass, glassL, u)));
                    Sculpt.Cone(g, new Vector3(s * 0.24f, 0.52f, -0.16f), new Vector3(s * 0.32f, 0.84f, -0.34f), 0.07f, (p, u) => Col(Color.Lerp(glassD, glass, u)));
                }
                Sculpt.Cone(g, new Vector3(0f, 0.4f, -0.24f), new Vector3(0f, 0.72f, -0.5f), 0.09f, (p, u) => Col(Color.Lerp(amber, glassL, u)));
                // 정면의 검은 구멍
                var hole = new Vector3(0f, 0.26f, 0.3f);
                // Runs after every shape is added, clearing a sphere of radius 0.15 (0.0225 =
                // 0.15²) that cuts into the front face at z=0.3.
                g.Erase((p) => (p - hole).sqrMagnitude < 0.0225f);
            }

            internal void BuildHead(VG g)
            {
                var hc = new Vector3(0f, 0.08f, 0f);
                g.Ellipsoid(hc, new Vector3(0.18f, 0.2f, 0.17f), (p) => Col(ShellCol(p, p - hc, 0.8f)));
                // 겹눈 7개
                for (int i = 0; i < 7; i++)
                {
                    // Spreads the seven eyes over angles -1.3 to 1.3 radians; i=3 gives a=0, the
                    // center eye facing straight forward.
                    float a = (i / 6f - 0.5f) * 2.6f;
                    var o = new Vector3(Mathf.Sin(a) * 0.13f, 0.2f, Mathf.Cos(a) * 0.06f - 0.03f);
                    // Odd-numbered eyes get 0.1 extra height, so the row alternates short and
                    // tall.
                    Sculpt.Cone(g, o, o + new Vector3(Mathf.Sin(a) * 0.08f, 0.16f + i % 2 * 0.1f, -0.05f), 0.04f, (p, u) => Col(Color.Lerp(glass, glassL, u)));
                }
                g.RoundBox(new Vector3(0, 0.05f, 0.15f), new Vector3(0.14f, 0.04f, 0.03f), 0.012f, (p) => Col(Dk(ShelterHullD, 0.1f)));
            }

            // 다리: 허벅지 캡슐 + 발 타원체 + 발톱 3개
            internal void BuildLeg(VG g, float sx)
            {
                // Passing p as the direction measures the facet normal from the hip origin; height
                // along the thigh shades from 0.6 to 0.7.
                g.Capsule(Vector3.zero, new Vector3(sx * 0.04f, -0.3f, 0.02f), 0.1f, 0.075f, (p, u) => Col(ShellCol(p, p, 0.6f + u * 0.1f)), 1f);
                var fc = new Vector3(sx * 0.04f, -0.58f, 0.05f);
                g.Ellipsoid(fc, new Vector3(0.15f, 0.16f, 0.15f), (p) => Col(ShellCol(p, p - fc, 0.55f)));
                for (int c = 0; c < 3; c++)
                {
                    // Claw roots sit at x offsets -0.07, 0, 0.07 and spread wider (±0.09) toward
                    // their tips.
                    Sculpt.Cone(g, fc + new Vector3((c - 1) * 0.07f, -0.08f, 0.1f), fc + new Vector3((c - 1) * 0.09f, -0.2f, 0.16f), 0.04f, (p, u) => Col(Color.Lerp(glass, glassL, u)));
                }
            }
        }

        // 천·모래·금 팔레트: 로브 몸통, 두건 머리, 줄무늬 다리
        private sealed class RobeParts
        {
            public Color gold;
            public Color cloth;
            public Color pale;
            public Color sand;
            public Color voidC;

            internal void BuildBody(VG g)
            {
                var cc = new Vector3(0f, 0.2f, 0f);
                // 금 띠 한 줄 + 아래 자락의 주름
                g.Ellipsoid(cc, new Vector3(0.3f, 0.32f, 0.22f), (p) =>
                {
                    Vector3 d = p - cc;
                    // The band covers d.y from -0.085 to -0.015 and is tested first, so it runs
                    // unbroken over the folds below.
                    if (Mathf.Abs(d.y + 0.05f) < 0.035f) return Col(gold);
                    // Folds repeat every 0.4 radians of angle around the body, about 15 around the
                    // hem.
                    if (d.y < -0.1f && Mathf.Repeat(Mathf.Atan2(d.z, d.x) * 2.5f, 1f) < 0.2f) return Col(Sculpt.Dk(cloth, 0.2f));
                    return Col(Sculpt.Speckle(cloth, p));
                });
                // Shoulder stripes repeat every 0.1 in x, with the pale part taking 12% of each.
                g.Ellipsoid(new Vector3(0f, 0.44f, -0.02f), new Vector3(0.38f, 0.12f, 0.26f), (p) => Col(Sculpt.Speckle(Mathf.Repeat(p.x * 10f, 1f) < 0.12f ? pale : sand, p)));
                g.Ellipsoid(new Vector3(0f, -0.12f, 0f), new Vector3(0.24f, 0.14f, 0.18f), (p) =>
                {
                    // Skips points where `Sculpt.H` is below 0.3, so only some of this lower shape
                    // gets colored.
                    if (Sculpt.H(p, 0.035f) < 0.3f) return null;
                    return Col(Sculpt.Speckle(sand, p));
                });
                // 금 눈
                g.Ellipsoid(new Vector3(0f, 0.28f, 0.2f), new Vector3(0.07f, 0.07f, 0.03f), (p) => Col(gold));
            }

            internal void BuildHead(VG g)
            {
                var hc = new Vector3(0f, 0.06f, -0.02f);
                // 두건 안쪽 얼굴은 검은 공동
                g.Ellipsoid(hc, new Vector3(0.2f, 0.22f, 0.21f), (p) =>
                {
                    Vector3 d = p - hc;
                    // The dark face is a box-like region on the front of the hood: forward of
                    // d.z=0.08 and inside the given x and y bounds.
                    if (d.z > 0.08f && Mathf.Abs(d.x) < 0.13f && d.y < 0.1f && d.y > -0.16f) return Col(voidC);
                    return Col(Sculpt.Speckle(cloth, p));
                });
                // Three points trail back from the crown with radii shrinking from 0.12 to 0.03;
                // the cloth darkens by up to 0.1 toward the end.
                Sculpt.Chain(g, new[] { new Vector3(0f, 0.2f, -0.1f), new Vector3(0f, 0.3f, -0.25f), new Vector3(0f, 0.24f, -0.4f) }, new[] { 0.12f, 0.07f, 0.03f }, (p, u) => Col(Sculpt.Dk(cloth, 0.1f * u)));
                // 머리 둘레 금 고리
                g.Fill(new Vector3(-0.23f, 0.14f, -0.24f), new Vector3(0.23f, 0.18f, 0.22f), (p) =>
                {
                    Vector3 d = p - hc;
                    // Divisors are 0.205² and 0.215², so e=1 is an ellipse of those half-widths
                    // around hc; keeping 0.82<e<1.1 leaves a thin ring inside the fill box.
                    float e = d.x * d.x / 0.042025f + d.z * d.z / 0.046225f;
                    if (e > 0.82f && e < 1.1f) return Col(gold);
                    return null;
                });
            }

            internal void BuildLeg(VG g, float sx)
            {
                // u*6 gives six pale bands along the leg, and adding p.x*4 slants them.
                g.Capsule(Vector3.zero, new Vector3(sx * 0.06f, -0.45f, 0.05f), 0.08f, 0.05f, (p, u) => Col(Sculpt.Speckle(Mathf.Repeat(u * 6f + p.x * 4f, 1f) < 0.25f ? pale : sand, p)), 1f);
                // A short, thick gold cuff placed about three quarters of the way down the
                // 0.45-long leg.
                g.Capsule(new Vector3(sx * 0.045f, -0.33f, 0.035f), new Vector3(sx * 0.05f, -0.37f, 0.04f), 0.065f, 0.06f, (p, u) => Col(gold), 1f);
                g.Ellipsoid(new Vector3(sx * 0.07f, -0.52f, 0.06f), new Vector3(0.07f, 0.06f, 0.07f), (p) =>
                {
                    // As in the body's lower shape, points where `Sculpt.H` is below 0.25 are left
                    // uncolored.
                    if (Sculpt.H(p, 0.035f) < 0.25f) return null;
                    return Col(pale);
                });
            }
        }
    }
}
