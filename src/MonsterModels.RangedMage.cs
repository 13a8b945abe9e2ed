/*
 * Builds several models by adding shapes to the builder g through its Fill, Ellipsoid and Capsule
 * calls and the Sculpt helpers. Each shape gets a per-point color callback that returns Col(...)
 * to color a point or null to leave it empty. Every method sets up its own colors and shares no
 * state with the others. Boi and Tok take sx, whose sign picks the side they mirror to.
 */
using UnityEngine;

namespace SelvaNex {
public static partial class MonsterModels {
      static void Com(HiVoxel.VG g) {
            var crev = C("30242e"); var barkL = C("3d2a20"); var bark = C("241a18"); var moss = C("1e301c");
            var hollow = C("0b0908"); var leaf = C("355524"); var leafD = C("22381c"); var dark = C("141012");
            g.Fill(new Vector3(-0.62f, -0.12f, -0.6f), new Vector3(0.62f, 1.25f, 0.6f), p => {
                  // R is the trunk radius at this height from Mmb. The 1.18 factor on z makes the
                  // cross-section narrower front to back than side to side.
                  float R = Mmb(p.y), a = Mathf.Sqrt(p.x * p.x + p.z * p.z * 1.18f);
                  // Measures the angle around the vertical axis, adds a twist of 0.9 rad per unit
                  // of height, and scales it to 8 segments per turn, with a noise jitter. Where
                  // the fractional part is below 0.16 the point is a groove, and the radius
                  // shrinks there by 0.035. For example, at angle 0 and y = 0 with zero noise the
                  // fraction is 0, so the point is grooved.
                  bool rib = Mathf.Repeat((Mathf.Atan2(p.z, p.x) + p.y * 0.9f) * 8f / 6.2831855f + Sculpt.N(p, 3f) * 0.6f, 1f) < 0.16f;
                  if (a > R - (rib ? 0.035f : 0f)) return null;
                  float vx = p.x / 0.25f, vy = (p.y - 0.62f) / 0.16f;
                  // This is a front-facing ellipse centred at y = 0.62 with half-widths 0.25 in x
                  // and 0.16 in y. Points beyond 0.66R are removed, and points from 0.5R to 0.66R
                  // are painted hollow, so the recess has a dark floor.
                  if (p.z > 0 && vx * vx + vy * vy < 1f) { if (p.z > R * 0.66f) return null; if (p.z > R * 0.5f) return Col(hollow); }
                  // The band's centre line zigzags by ±0.025 around y = 0.34, flipping every 1/24
                  // along x.
                  float hl = 0.34f + (Mathf.Repeat(p.x * 12f, 1f) < 0.5f ? 0.025f : -0.025f);
                  // The allowed width 0.2 - |y - 0.34| shrinks away from y = 0.34, so the carved
                  // band tapers toward its ends. It is cut deeper than the upper recess: empty
                  // beyond 0.7R, with a hollow floor from 0.55R.
                  if (p.z > 0 && Mathf.Abs(p.x) < 0.2f - Mathf.Abs(p.y - 0.34f) && Mathf.Abs(p.y - hl) < 0.04f) { if (p.z > R * 0.7f) return null; if (p.z > R * 0.55f) return Col(hollow); }
                  return Col(Bark(p, 0.9f));
            });
            foreach (float sx in new float[] { -1f, 1f }) {
                  g.Capsule(new Vector3(sx * 0.03f, 0.74f, Mmb(0.74f) - 0.02f), new Vector3(sx * 0.30f, 0.86f, Mmb(0.86f) - 0.09f), 0.075f, 0.06f,
                        (p, t) => Col(Sculpt.Fur(Sculpt.Dk(bark, 0.2f), p)), 1f);
                  g.Ellipsoid(new Vector3(sx * 0.40f, 0.95f, 0), new Vector3(0.24f, 0.22f, 0.24f), p => Col(Bark(p, 1.4f)));
                  // The z offset is multiplied by sx, so the left knob sits behind the trunk and
                  // the right knob sits in front.
                  g.Ellipsoid(new Vector3(sx * 0.42f, 0.30f, sx * 0.12f), new Vector3(0.09f, 0.10f, 0.09f), p => Col(Mathf.Abs(p.x) > 0.48f ? crev : barkL));
                  for (int k = 0; k < 3; k++) {
                        float x = sx * (0.04f + k * 0.06f);
                        // Each pair of small cones sits at 62 to 66 percent of the local radius,
                        // inside the 0.55R to 0.7R depth carved for the lower band. One cone
                        // points down from 0.4 and the other points up from 0.28, at x = 0.04,
                        // 0.10 and 0.16 on each side.
                        Sculpt.Cone(g, new Vector3(x, 0.4f, Mmb(0.4f) * 0.62f), new Vector3(x, 0.32f, Mmb(0.4f) * 0.66f), 0.03f,
                              (p, t) => Col(Color.Lerp(barkL, C("09090d"), t)));
                        Sculpt.Cone(g, new Vector3(x + sx * 0.03f, 0.28f, Mmb(0.28f) * 0.62f), new Vector3(x + sx * 0.03f, 0.35f, Mmb(0.28f) * 0.66f), 0.025f,
                              (p, t) => Col(Color.Lerp(barkL, C("09090d"), t)));
                  }
            }
            for (int i = 0; i < 7; i++) {
                  // The seven branches are spread evenly around the axis, offset by 0.4 rad.
                  // Because z is scaled by 0.8, the direction o is not unit length.
                  float th = i / 7f * Mathf.PI * 2 + 0.4f;
                  Vector3 o = new Vector3(Mathf.Cos(th), 0, Mathf.Sin(th) * 0.8f);
                  // The base heights cycle through 1.15, 1.20 and 1.25.
                  float oy = 1.15f + (i % 3) * 0.05f;
                  Vector3 o1 = new Vector3(o.x * 0.18f, oy, o.z * 0.18f);
                  Vector3 o2 = o1 + o * 0.32f + Vector3.up * 0.35f;
                  // Cross(up, o) is horizontal and perpendicular to o, so o3 bends sideways and t2
                  // bends partly back. Odd branches rise an extra 0.12.
                  Vector3 o3 = o2 + o * 0.28f + Vector3.up * (0.22f + (i % 2) * 0.12f) + Vector3.Cross(Vector3.up, o) * 0.12f;
                  Vector3 t2 = o3 + o * 0.22f + Vector3.up * 0.05f - Vector3.Cross(Vector3.up, o) * 0.1f;
                  Sculpt.Chain(g, new[] { o1, o2, o3, t2 }, new[] { 0.13f, 0.09f, 0.055f, 0.02f }, (p, t) => Col(Bark(p, 2f)));
                  Sculpt.Cone(g, o2, o2 + Vector3.Cross(Vector3.up, o) * 0.2f + Vector3.up * 0.18f, 0.04f, (p, t) => Col(Sculpt.Dk(bark, 0.15f)));
                  // Only even branches get foliage, which is 4 of the 7. Points where Sculpt.H
                  // falls below 0.32 are left empty.
                  if (i % 2 == 0) g.Ellipsoid(o3 + Vector3.up * 0.06f, new Vector3(0.26f, 0.17f, 0.24f), p => {
                        if (Sculpt.H(p, 0.05f) < 0.32f) return null;
                        return Col(Sculpt.Fur(Sculpt.N(p, 6f) > 0.55f ? leaf : leafD, p));
                  });
                  // Branches 2 and 5 are skipped, so five branches get a hanging cone. The cone is
                  // 0.42 long on even branches and 0.57 on odd ones.
                  if (i % 3 != 2) {
                        Vector3 mid = Vector3.Lerp(o2, o3, 0.5f);
                        Sculpt.Cone(g, mid, mid + new Vector3(0.02f, -0.42f - (i % 2) * 0.15f, 0.02f), 0.05f,
                              (p, t) => Col(Color.Lerp(moss, leafD, t)));
                  }
            }
            foreach (float sx in new float[] { -1f, 1f })
                  Sculpt.Chain(g, new[] { new Vector3(sx * 0.18f, 1.05f, 0.18f), new Vector3(sx * 0.3f, 1.35f, 0.3f), new Vector3(sx * 0.26f, 1.55f, 0.5f) }, new[] { 0.09f, 0.055f, 0.015f },
                        (p, t) => Col(Bark(p, 1.6f)));
      }
      static void Boi(HiVoxel.VG g, float sx) {
            var bark = C("241a18"); var moss = C("1e301c"); var dark = C("141012");
            float tx = sx * 0.14f;
            // The limb is a jointed chain that tapers from radius 0.16 at the origin down to y =
            // -0.95. The two cones below sprout outward from its first two joints.
            Sculpt.Chain(g, new[] { Vector3.zero, new Vector3(tx, -0.35f, 0.04f), new Vector3(sx * 0.08f, -0.7f, 0.12f), new Vector3(sx * 0.1f, -0.95f, 0.18f) }, new[] { 0.16f, 0.12f, 0.1f, 0.085f }, (p, t) => Col(Bark(p, 2.2f)));
            Sculpt.Cone(g, new Vector3(tx, -0.35f, 0.04f) + new Vector3(sx * 0.08f, 0, 0), new Vector3(tx, -0.35f, 0.04f) + new Vector3(sx * 0.24f, 0.1f, -0.06f), 0.04f, (p, t) => Col(Sculpt.Dk(bark, 0.2f)));
            Sculpt.Cone(g, new Vector3(sx * 0.08f, -0.7f, 0.12f) + new Vector3(sx * 0.06f, 0.05f, -0.04f), new Vector3(sx * 0.08f, -0.7f, 0.12f) + new Vector3(sx * 0.2f, 0.12f, -0.14f), 0.035f, (p, t) => Col(Sculpt.Dk(bark, 0.2f)));
            // Three tapered chains fan out from the chain's end point, offset sideways by a × 0.08
            // and then a × 0.12.
            foreach (int a in new[] { -1, 0, 1 })
                  Sculpt.Chain(g, new[] { new Vector3(sx * 0.1f, -0.95f, 0.18f), new Vector3(sx * 0.1f, -0.95f, 0.18f) + new Vector3(sx * 0.05f + a * 0.08f, -0.14f, 0.1f), new Vector3(sx * 0.1f, -0.95f, 0.18f) + new Vector3(sx * 0.03f + a * 0.12f, -0.32f, 0.16f) }, new[] { 0.05f, 0.03f, 0.008f }, (p, t) => Col(Color.Lerp(Sculpt.Dk(bark, 0.1f), Sculpt.Dk(dark, 0.4f), t)));
            g.Ellipsoid(new Vector3(sx * 0.02f, -0.05f, 0f), new Vector3(0.16f, 0.12f, 0.16f), p => {
                  if (Sculpt.H(p, 0.045f) < 0.4f) return null;
                  return Col(Sculpt.Fur(moss, p));
            });
      }
      static void Tok(HiVoxel.VG g, float sx) {
            g.Capsule(new Vector3(0, -0.02f, 0), new Vector3(0, -0.66f, 0.02f), 0.2f, 0.17f, (p, t) => Col(Bark(p, 1.2f)), 1f);
            for (int i = 0; i < 4; i++) {
                  // The angles span ±1.1 rad around +z and shift 0.25 toward the sx side. For
                  // example, with sx = 1 and i = 0, a = -0.85, which gives e ≈ (-0.27, -0.8,
                  // 0.24).
                  float a = (i / 3f - 0.5f) * 2.2f + (sx > 0f ? 0.25f : -0.25f);
                  Vector3 e = new Vector3(Mathf.Sin(a) * 0.36f, -0.8f, Mathf.Cos(a) * 0.36f);
                  // The middle joint is the midpoint between the capsule's lower end and e, raised
                  // 0.04, which bends each chain.
                  Sculpt.Chain(g, new[] { new Vector3(0, -0.6f, 0.02f), (new Vector3(0, -0.66f, 0.02f) + e) * 0.5f + Vector3.up * 0.04f, e }, new[] { 0.1f, 0.07f, 0.025f }, (p, t) => Col(Bark(p, 1f)));
            }
      }
      public static void BuildRanged(HiVoxel.VG g) {
            var lt = C("caf2e0"); var steel = C("6a7e86"); var deep = C("2b3a44"); var ice = C("88c8c0");
            g.Ellipsoid(new Vector3(0, 0.52f, 0f), new Vector3(0.5f, 0.46f, 0.34f), p => {
                  // The front stripe test runs first, so it wins over the top shading where the
                  // two overlap.
                  if (p.z > 0.2f && Mathf.Abs(p.x) < 0.05f) return Col(lt);
                  if (p.y > 0.82f) return Col(Sculpt.Lt(steel, 0.2f));
                  return Col(Sculpt.N(p, 6f) > 0.7f ? Sculpt.Lt(steel, 0.12f) : steel);
            });
            g.Ellipsoid(new Vector3(0, 0.08f, 0), new Vector3(0.38f, 0.22f, 0.28f), p => Col(deep));
            foreach (float sx in new float[] { -1f, 1f }) {
                  g.Ellipsoid(new Vector3(sx * 0.5f, 0.82f, 0f), new Vector3(0.26f, 0.2f, 0.26f), p => Col(Sculpt.N(p, 5f) > 0.6f ? lt : ice));
                  // Each later spike starts further out, reaches 0.1 lower, and is thinner: radii
                  // 0.08, 0.065 and 0.05.
                  for (int k = 0; k < 3; k++) Sculpt.Cone(g, new Vector3(sx * (0.45f + k * 0.08f), 0.92f, -0.05f + k * 0.04f), new Vector3(sx * (0.62f + k * 0.12f), 1.38f - k * 0.1f, -0.15f), 0.08f - k * 0.015f, (p, t) => Col(Color.Lerp(ice, Color.white, t)));
            }
            // Eight lobes are placed around an ellipse with radii 0.32 in x and 0.24 in z.
            for (int i = 0; i < 8; i++) { float a = i / 8f * 3.1415927f * 2; g.Ellipsoid(new Vector3(UnityEngine.Mathf.Cos(a) * 0.32f, -0.12f, UnityEngine.Mathf.Sin(a) * 0.24f), new Vector3(0.12f, 0.2f, 0.1f), p => Col(Sculpt.N(p, 3f) > 0.7f ? lt : ice)); }
      }
      public static void BuildRangedCape(HiVoxel.VG g) {
            var lt = C("caf2e0"); var cape = C("312a3a");
            // The two triangles share the diagonal from the top right to the bottom left, so
            // together they cover the quad. Below y = -0.45 the color is blended 60 percent toward
            // lt.
            Sculpt.Tri(g, new Vector3(-0.5f, 0.88f, -0.32f), new Vector3(0.5f, 0.88f, -0.32f), new Vector3(-0.72f, -0.75f, -0.62f), p => Col(p.y < -0.45f ? Color.Lerp(cape, lt, 0.6f) : (Sculpt.N(p, 4f) > 0.7f ? Sculpt.Lt(cape, 0.12f) : cape)));
            Sculpt.Tri(g, new Vector3(0.5f, 0.88f, -0.32f), new Vector3(0.72f, -0.75f, -0.62f), new Vector3(-0.72f, -0.75f, -0.62f), p => Col(p.y < -0.45f ? Color.Lerp(cape, lt, 0.6f) : (Sculpt.N(p, 4f) > 0.7f ? Sculpt.Lt(cape, 0.12f) : cape)));
            // Seven cones run along the lower edge from x = -0.6 to 0.6. Odd k reach 0.1 further,
            // down to -1.05.
            for (int k = 0; k < 7; k++) Sculpt.Cone(g, new Vector3(-0.6f + k * 0.2f, -0.7f, -0.6f), new Vector3(-0.6f + k * 0.2f, -0.95f - (k % 2) * 0.1f, -0.62f), 0.04f, (p, t) => Col(Color.Lerp(lt, Color.white, t)));
      }
      public static void BuildMage(HiVoxel.VG g) {
            var steel = C("6a7e86"); var lt = C("caf2e0"); var deep = C("2b3a44"); var ice = C("88c8c0");
            // A band on the front, with z > 0.15 and y between 0.06 and 0.2, gets its own color.
            g.Ellipsoid(new Vector3(0, 0.14f, 0f), new Vector3(0.22f, 0.24f, 0.22f), p => (p.z > 0.15f && p.y < 0.2f && p.y > 0.06f) ? Col(C("0e1626")) : Col(steel));
            g.Ellipsoid(new Vector3(0, 0.3f, 0f), new Vector3(0.24f, 0.05f, 0.24f), p => Col(deep));
            for (int i = 0; i < 9; i++) {
                  float a = i / 9f * 3.1415927f * 2;
                  // Even spikes are 0.42 tall and odd ones 0.26. Spike 2 is set to 0.56
                  // afterwards, so it is the single tallest. Each tip leans 0.05 outward.
                  float h = (i % 2 == 0) ? 0.42f : 0.26f;
                  if (i == 2) h = 0.56f;
                  Vector3 p0 = new Vector3(Mathf.Cos(a) * 0.21f, 0.32f, Mathf.Sin(a) * 0.21f);
                  Sculpt.Cone(g, p0, p0 + new Vector3(Mathf.Cos(a) * 0.05f, h, Mathf.Sin(a) * 0.05f), 0.045f, (p, t) => Col(Color.Lerp(ice, Color.white, t)));
            }
            // Five cones hang from the front. The centre one (k = 0) reaches down to -0.30, and
            // the outer ones (k = ±2) stop at -0.18. Their spacing widens from 0.06 at the base to
            // 0.07 at the tip.
            for (int k = -2; k <= 2; k++) Sculpt.Cone(g, new Vector3(k * 0.06f, -0.04f, 0.17f), new Vector3(k * 0.07f, -0.30f + Mathf.Abs(k) * 0.06f, 0.2f), 0.035f, (p, t) => Col(Color.Lerp(lt, Color.white, t)));
      }
}
}
