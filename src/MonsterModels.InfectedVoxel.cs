/*
 * Builds the voxel meshes for four monster kinds. Each method passes a lambda to Sculpt.Volume,
 * and that lambda adds shapes to the builder g. Each shape is an ellipsoid, limb, capsule, chain,
 * cone, fill or triangle with a colour callback that takes a position and sometimes a parameter t.
 * Shading is computed per point from height, side and depth, using local helpers such as Hide and
 * HeadShade. Call order inside a lambda matters where a callback reads g.v, because it then sees
 * only the shapes added before it.
 */
using static SelvaNex.HiVoxel;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// 纯体素化的怪物模型库（精修版）。
    /// 每种怪物用平滑体素立体素铃钉外形来“捏”出来，而不是拼骨架。
    /// 外形全部烘焙进一次性网格，同一种怪物生成多个实例和动画都很省资源。
    /// </summary>
    public static partial class MonsterModels
    {
        // ---------------- 腐食者（小型尸鬼 / 盐玄素） ----------------
        // 色板: #6b7263 #3c453a ；骨 #c9c2af
        public static Mesh Infected()
        {
            // Three palette colours that Hide and the chain and spike callbacks below share.
            Color main = C("#6b7263"), bone = C("#c9c2af"), belly = C("#3c453a");
            Color? Hide(Vector3 p)
            {
                // The cut-off rises 0.04 per unit of z, so it sits at y -0.246 for z 0.35 and at
                // -0.284 for z -0.6. In the branch taken below it, Repeat(z*5.5) < 0.16 darkens
                // the first 16% of each band, and the bands repeat about every 0.18 units of z.
                if (p.y < -0.26f + p.z * 0.04f)
                    return Col(Mathf.Repeat(p.z * 5.5f, 1f) < 0.16f ? Sculpt.Dk(belly, 0.25f) : belly * 1.0f);
                var c = Sculpt.Scales(main, p, 0.16f);
                // Darkens a strip 0.24 wide (|x| < 0.12) along the top, where y > 0.3.
                if (Mathf.Abs(p.x) < 0.12f && p.y > 0.3f) c = Sculpt.Dk(c, 0.18f);
                // InverseLerp clamps its result, so the factor is 0.94 at y ≤ -0.6, 0.98 at y 0
                // and 1.02 at y ≥ 0.6.
                return Col(c * Mathf.Lerp(0.94f, 1.02f, Mathf.InverseLerp(-0.6f, 0.6f, p.y)));
            }
            return Sculpt.Volume(g =>
            {
                // 躯干：臃肿的直立链
                g.Ellipsoid(new Vector3(0f, 0.05f, 0.35f), new Vector3(0.68f, 0.60f, 0.95f), Hide);
                // 头
                g.Ellipsoid(new Vector3(0f, 0f, -0.6f), new Vector3(0.55f, 0.52f, 0.8f), Hide);
                // The same ellipsoid pair is placed once on each side by mirroring x.
                foreach (float side in new[] { -1f, 1f })
                {
                    g.Ellipsoid(new Vector3(side*0.46f, 0.18f, 0.62f), new Vector3(0.30f, 0.34f, 0.34f), Hide);
                    g.Ellipsoid(new Vector3(side*0.40f, 0.05f, -0.82f), new Vector3(0.3f, 0.36f, 0.40f), Hide);
                }
                // Points at or above y = 0.16 + 0.45t get scales and the rest get belly. The
                // boundary is 0.16 at t 0 and 0.61 at t 1, and belly bands where Repeat(t*9) < 0.2
                // are scaled by 0.8.
                Sculpt.Chain(g,
                    new[]{ new Vector3(0f,0.25f,0.9f), new Vector3(0f,0.52f,1.25f), new Vector3(0f,0.82f,1.48f) },
                    new[]{0.42f, 0.32f, 0.25f},
                    (p,t)=> !(p.y < 0.3f + t*0.45f - 0.14f)
                        ? Col(Sculpt.Scales(main, p, 0.12f))
                        : Col(belly * (Mathf.Repeat(t * 9f, 1f) < 0.2f ? 0.8f : 1f)));
                // 一排骨刺
                for (int i = 0; i < 9; i++)
                {
                    // The nine spikes run along z from 1.2 down to -1.2 in steps of 0.3.
                    float t = 1.2f - i * 0.3f;
                    // The first two bases sit at 0.75 and 0.63. The rest fall with distance from z
                    // -0.1; for example i 4 (t 0) gives 0.608.
                    float a = i < 2 ? 0.75f - i * 0.12f : 0.62f - Mathf.Abs(t + 0.1f) * 0.12f;
                    // The first two spikes are 0.24 tall. The rest peak at 0.36 for i 4 and drop
                    // 0.03 per step away from it, giving 0.30 at i 2 and 0.24 at i 8.
                    float h = i < 2 ? 0.24f : 0.36f - Mathf.Abs(i - 4) * 0.03f;
                    // Each tip leans 0.16 toward -z, and its colour blends by tt from darkened
                    // main to bone.
                    g.Cone(new Vector3(0f, a-0.06f, t), new Vector3(0f, a+h, t-0.16f), 0.10f, (p,tt)=>Col(Color.Lerp(Sculpt.Dk(main,0.35f),bone,tt)));
                }
            });
        }

        // ---------------- 舱室传播体（变种腐食者 / 髓囊） ----------------
        // 色块同上，但更扁平，头巾般的肉瘤。
        public static Mesh Variant()
        {
            Color main = C("#6b7263"), bone = C("#c9c2af"), belly = C("#3c453a");
            // Below y -0.08 the colour is lightened belly; above it, scales.
            Color? HeadShade(Vector3 p) => p.y < -0.08f ? Col(Sculpt.Lt(belly, 0.05f)) : Col(Sculpt.Scales(main, p, 0.1f));
            return Sculpt.Volume(g =>
            {
                g.Ellipsoid(new Vector3(0f, 0.15f, 0.05f), new Vector3(0.34f, 0.30f, 0.40f), HeadShade);
                // Sampled at one fixed point, so membrane is a single colour that tints the fin
                // cones.
                Color membrane = Sculpt.Scales(main, new Vector3(0.2f, 0f, -0.3f), 0.1f);
                g.Limb(new Vector3(0f, 0.08f, 0.25f), new Vector3(0f, 0.02f, 0.95f), (s)=>NeckRadius(s),(s)=>NeckBend(s), (p, t) => HeadShade(p), 1f);
                g.Capsule(new Vector3(0f, -0.15f, 0.2f), new Vector3(0f, -0.17f, 0.85f), 0.19f, 0.12f, (p, t) => Col(Sculpt.Dk(belly, 0.1f)), 1f);
                // Returns a colour only for points whose key is already in g.v and null otherwise.
                // Its effect therefore depends on the shapes added before this call.
                g.Fill(new Vector3(-0.30f, -0.08f, 0.35f), new Vector3(0.3f, -0.04f, 1.0f), p=> g.v.ContainsKey(g.Key(p)) ? Col(C("#ffd24a")) : null);
                // 蜈蚣般的四肢
                for (int seg = 0; seg < 6; seg++)
                    foreach (float side in new[] {-0.13f, 0.13f})
                        g.Cone(new Vector3(side*(1f-seg*0.07f), -0.03f, 0.45f + seg*0.08f),
                               new Vector3(side*(1f-seg*0.07f), -0.11f, 0.46f + seg*0.08f), 0.03f, (p,t)=>Col(bone));
                // Each part below is placed once for each side, -1 and 1.
                foreach (float side in new[] {-1f, 1f})
                {
                    g.Capsule(new Vector3(side*0.17f,0.33f,0.36f), new Vector3(side*0.21f,0.31f,0.02f), 0.07f, 0.06f, (p,t)=>Col(Sculpt.Dk(main,0.25f)), 1f);
                    // The horn rises and sweeps toward -z, tapering from radius 0.1 to 0.02, with
                    // a darker band in the first quarter of every 1/7 of t.
                    g.Chain(new []{new Vector3(side*0.18f,0.35f,-0.05f), new Vector3(side*0.28f,0.62f,-0.4f), new Vector3(side*0.3f,0.74f,-0.82f)},
                        new[]{0.1f,0.07f,0.02f}, (p,t)=>Col(Mathf.Repeat(t*7f,1f)<0.25f?Sculpt.Dk(bone,0.18f):bone));
                    g.Cone(new Vector3(side*0.3f,0.05f,0f), new Vector3(side*0.58f,0.1f,-0.32f), 0.07f, (p,t)=>Col(Color.Lerp(main, membrane, t)));
                    g.Cone(new Vector3(side*0.28f,-0.1f,0.1f), new Vector3(side*0.5f,-0.2f,-0.2f), 0.05f, (p,t)=>Col(Color.Lerp(main, membrane, t)));
                    g.Ellipsoid(new Vector3(side*0.07f,0.13f,0.95f), new Vector3(0.04f,0.03f,0.03f), (p)=>EyeColor(p));
                }
            });
        }

        // ---------------- 军腿兵（步兵 / 流民猎手） ----------------
        public static Mesh SoldierLike(bool soft)
        {
            Color main = C("#6b7263"), bone = C("#c9c2af");
            // The soft body uses a two-part leg, a thigh and then a shin. The other body uses one
            // longer hind-leg limb.
            if (soft)
                return Sculpt.Volume(g =>
                {
                    // 驭具般的躯干（带加肩）
                    g.Ellipsoid(new Vector3(0f, -0.08f, 0f), new Vector3(0.24f, 0.28f, 0.26f), (p)=>Col(Sculpt.Scales(main, p, 0.12f)));
                    g.Limb(new Vector3(0,-0.1f,0), new Vector3(0,-0.52f,0.1f), (s)=>ThighRadius(s),(s)=>ThighBend(s), (p,s)=>Col(Sculpt.Scales(main,p,0.12f)), 1f);
                    g.Limb(new Vector3(0,-0.52f,0.1f), new Vector3(0,-0.92f,0.04f), (s)=>ShinRadius(s),(s)=>ShinBend(s), (p,s)=>Col(Sculpt.Scales(main,p,0.1f)), 1f);
                    g.Ellipsoid(new Vector3(0,-0.98f,0.14f), new Vector3(0.18f,0.08f,0.24f), (p)=>Col(Sculpt.Dk(main,0.15f)));
                    // Three toes, c = -1, 0 and 1, fan out from x 0.1c at the base to x 0.12c at
                    // the tip.
                    for (int c = -1; c <= 1; c++)
                        g.Cone(new Vector3(c*0.1f,-0.99f,0.32f), new Vector3(c*0.12f,-1.03f,0.48f), 0.04f, (p,t)=>Col(bone));
                });
            return Sculpt.Volume(g =>
            {
                g.Ellipsoid(new Vector3(0f, -0.28f, 0.05f), new Vector3(0.3f, 0.42f, 0.38f),
                    (p)=>Col(Sculpt.Scales(main, p, 0.14f)));
                g.Limb(new Vector3(0,-0.62f,-0.06f), new Vector3(0,-1.08f,0.1f), (s)=>HindLegRadius(s),(s)=>HindLegBend(s), (p,s)=>Col(Sculpt.Scales(main,p,0.1f)), 1f);
                g.Ellipsoid(new Vector3(0,-1.28f,0.2f), new Vector3(0.2f,0.08f,0.28f), (p) => Col(Sculpt.Dk(main,0.15f)));
                // The same three-toe fan, slightly wider and thicker than the soft version.
                for (int c = -1; c <= 1; c++)
                    g.Cone(new Vector3(c*0.11f,-1.30f,0.42f), new Vector3(c*0.13f,-1.34f,0.6f), 0.045f, (p,t)=>Col(bone));
            });
        }

        // ---------------- 腐甲兵 ----------------
        public static Mesh Sergeant()
        {
            return Sculpt.Volume(g =>
            {
                // The five spine points run from the origin to z -3 and drop to y -0.4; radii
                // taper from 0.42 to 0.06.
                UnityEngine.Vector3[] spine = new[]{ UnityEngine.Vector3.zero, new UnityEngine.Vector3(0f,-0.1f,-0.8f), new UnityEngine.Vector3(0f,-0.25f,-1.6f), new UnityEngine.Vector3(0.05f,-0.35f,-2.4f), new UnityEngine.Vector3(0f,-0.4f,-3f) };
                // The belly boundary drops from y -0.12 at t 0 to y -0.44 at t 1.
                g.Chain(spine, new[]{0.42f, 0.33f, 0.22f, 0.12f, 0.06f},
                    (p,t)=> Col(p.y < -0.12f-t*0.32f ? C("#3c453a") : Sculpt.Scales(C("#6b7263"),p,0.13f)));
                // Six spikes from z -0.3 to -2.55. Height shrinks from 0.22 to 0.12 and radius
                // from 0.07 to 0.04, and i / 5 makes the last spike base land at y -0.22.
                for (int i=0;i<6;i++){
                    float z = -0.3f - i*0.45f;
                    float y = Mathf.Lerp(0.35f, -0.22f, i / 5f);
                    g.Cone(new Vector3(0f,y-0.05f,z), new Vector3(0f,y+0.22f-i*0.02f,z-0.15f), 0.07f-i*0.006f, (p,t)=>Col(Color.Lerp(Sculpt.Dk(C("#6b7263"),0.35f),C("#c9c2af"),t)));
                }
                // Same point as the last spine entry, so the head caps the tail end of the chain.
                var head = new Vector3(0f, -0.4f, -3f);
                // The two triangles share the edge at z -0.1, with one apex at -0.55 and the other
                // at +0.15, forming a flat diamond at y -0.4.
                g.Tri(head + new Vector3(-0.32f,0f,-0.1f), head + new Vector3(0.32f,0f,-0.1f), head + new Vector3(0f,0f,-0.55f), (p)=>Col(Sculpt.Dk(C("#ffd24a"),0.1f)));
                g.Tri(head + new Vector3(-0.32f,0f,-0.1f), head + new Vector3(0.32f,0f,-0.1f), head + new Vector3(0f,0f,0.15f), (p)=>Col(Sculpt.Dk(C("#ffd24a"),0.1f)));
            });
        }
    }
}
