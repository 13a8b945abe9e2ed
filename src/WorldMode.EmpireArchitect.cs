/*
 * Builds voxel scale models of imperial buildings (barracks, market, aqueduct, plaza) by calling
 * shape methods on an ImpB builder. It also connects the architect's dialog to the shop panel and
 * sets up a separate showcase stage with its own camera, light and render texture. The M* methods
 * only append geometry to the builder they receive. EnsureImpStage shows the next step: the
 * builder's collected boxes are passed to WorldGen.BuildBoxMesh. The dialog options clear the
 * dialog and then call OpenImpShop with a tab index. ImpPreviewColors supplies the guild colors
 * and badge for a preview, or neutral colors when there is no guild.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
public partial class WorldMode
{
    // ------------------------- A vitrine do arquiteto (a POV de detalhe) -------------------------

    private static void MBarracks(ImpB b) {
        // The building sits on z 0.5 to 9.5 with its door facing -z, and the yard with rug, fence,
        // dummies, targets and tower lies on negative z. Parts are added in a fixed order: base,
        // walls, frame, openings, roof, then yard props.
        b.Foundation(TunnelCeil, 10f);
        b.Box(-13.6f, 0f, -9.6f, 13.6f, 0.2f, -0.4f, ImpHex("cdbb94")); // tapete
        b.Box(-13f, 0f, 0.5f, 13f, RuneTrigger, 9.5f, b.StoneD, true);
        b.Box(-12.8f, RuneTrigger, RollTime, GalFcY, 6.6f, 9.3f, b.Plaster, true);
        // Eleven posts (i 0..10) at a 2.56 step from -12.8 end at -12.8 + 10 * 2.56 = 12.8, so the
        // first and last posts land exactly on the wall ends.
        for (var i = 0; i <= 10; i++) {
            var px = -12.8f + i * 2.56f;
            b.D(px, 4.4f, 0.62f, NarrOut, 4.4f, 0.16f, b.WoodD);
            b.D(px, 4.4f, 9.38f, NarrOut, 4.4f, 0.16f, b.WoodD);
        }
        // These beams are 25.6 long, centred at 0, and span the full post row from -12.8 to 12.8.
        b.D(0f, 4.4f, 0.6f, 25.6f, NarrOut, 0.16f, b.WoodD);
        b.D(0f, TrRibWide, 0.6f, 25.6f, NarrOut, 0.16f, b.WoodD);
        // Nine bays, each centred between two posts: px = -10.22 + i * 2.56. Bay i = 4 gives px ≈
        // 0.02, the same x as the door, which is why that index is skipped.
        for (var i = 0; i < 9; i++) {
            var px = -11.5f + i * 2.56f + 1.28f;
            if (i == 4) { continue; } // o vao da porta fica livre
            // Two rows of windows per bay use the same -1 facing as the door, so they sit on the
            // front wall.
            b.WinZ(px, GalHoldY, RollTime, -1, 1f, 1.2f);
            b.WinZ(px, KDrumZ, RollTime, -1, 1f, 0.8f);
        }
        b.DoorZ(0f, 0f, 0.5f, -1, RuneTrigger, GalHoldY);            // a porta
        // The roof runs from -13.5 to 13.5, just past the ±13 stone base, so it overhangs the
        // gable ends.
        b.GableX(-13.5f, 13.5f, 0f, 10f, 6.6f, 7, 0.75f, b.Roof);
        // Two chimneys are mirrored about x = 0, one at x -9..-7.8 and one at 7.8..9.
        b.Box(-9f, 7f, 6f, -7.8f, 13f, 7.2f, b.StoneD, true);
        b.Box(7.8f, 7f, 6f, 9f, 13f, 7.2f, b.StoneD, true);
        b.BannerZ(-6.4f, 6.2f, 0.5f, -1, StageH, GalHoldY, false);
        b.BannerZ(6.4f, 6.2f, 0.5f, -1, StageH, GalHoldY, false);

        // A gold plaque sits above the door at z 0.4, and the dynamic element at z 0.28 is placed
        // slightly in front of it so the two don't overlap.
        b.D(0f, 6.1f, 0.4f, 3.2f, 1.6f, 0.15f, b.Gold);
        b.Dyn(0, new Vector3(0f, 6.1f, 0.28f), 1.3f);
        // Fence posts along the yard front start at -13.4 and step 2.68. The eleventh post is at
        // -13.4 + 10 * 2.68 = 13.4; the limit of 13.5 leaves room for float drift, so that post is
        // not lost.
        for (var xs = -13.4f; xs <= 13.5f; xs += 2.68f) {
            b.D(xs, 0.75f, -9.6f, AltarStepRise, 1.5f, AltarStepRise, b.WoodD);
        }
        // Each front rail is 10.8 long, centred at ±8, covering -13.4..-2.6 and 2.6..13.4. This
        // leaves a 5.2-wide gate gap at x = 0.
        b.D(-8f, 1f, -9.6f, 10.8f, 0.15f, 0.12f, b.Wood);
        b.D(8f, 1f, -9.6f, 10.8f, 0.15f, 0.12f, b.Wood);
        b.D(-13.4f, 1f, -4.8f, 0.12f, 0.15f, 9.6f, b.Wood);
        b.D(GalPoopY, 1f, -4.8f, 0.12f, 0.15f, 9.6f, b.Wood);
        // Three training dummies at x -6, -2 and 2 on z -5.5, each built from post, crossbar, body
        // and head. A team-color strip on each is pushed 0.32 toward -z.
        for (var i = 0; i < 3; i++) {
            var xs = -6f + i * 4f;
            var zs = -5.5f;
            b.D(xs, NormDmg, zs, AltarStepRise, RuneTrigger, AltarStepRise, b.WoodD);
            b.D(xs, 1.6f, zs, 1.6f, 0.2f, 0.2f, b.WoodD);
            b.D(xs, 1.5f, zs, 0.8f, 0.9f, 0.6f, ImpHex("c8a870"));
            b.D(xs, 2.4f, zs, 0.55f, 0.6f, 0.55f, ImpHex("d8bc84"));
            b.D(xs, 1.5f, zs - 0.32f, 0.5f, 0.12f, 0.04f, b.A);
        }

        // Two targets start at GalHalfW, 3 apart. Each ring is drawn 0.05 further toward -z than
        // the one before, so smaller rings sit in front of larger ones instead of overlapping in
        // the same plane.
        for (var i = 0; i < 2; i++) {
            var xs = GalHalfW + i * 3f;
            var zs = -7f;
            b.D(xs, 0.9f, zs + NarrOut, 0.2f, StageH, 0.2f, b.WoodD);
            b.D(xs, 1.9f, zs, 1.6f, 1.6f, 0.2f, ImpHex("f2ece0"));
            b.D(xs, 1.9f, zs - 0.05f, NormDmg, NormDmg, 0.2f, ImpHex("d84a3a"));
            b.D(xs, 1.9f, zs - 0.1f, 0.55f, 0.55f, 0.2f, ImpHex("f2ece0"));
            b.D(xs, 1.9f, zs - 0.15f, AltarStepRise, AltarStepRise, 0.2f, b.Gold);
        }

        // Weapon rack: two rails with four upright blades at x -10.9, -10.3, -9.7 and -9.1.
        b.D(-10f, 0.9f, -1.2f, 2.4f, 0.12f, 0.2f, b.WoodD);
        b.D(-10f, 0.4f, -1.2f, 2.4f, 0.12f, 0.2f, b.WoodD);
        for (var i = 0; i < 4; i++) { b.D(-10.9f + i * 0.6f, NormDmg, -1.3f, 0.08f, 1.6f, 0.06f, ImpHex("c8d0dc")); }

        // Watchtower legs form a 2×2 grid with 2.4 spacing, and each leg is a 0.4 square box from
        // y 0 to 7. The platform box above starts at y 7 to sit on them.
        for (var xi = 0; xi < 2; xi++) { for (var zi = 0; zi < 2; zi++) { b.Box(-12.8f + xi * 2.4f, 0f, -9.2f + zi * 2.4f, -12.4f + xi * 2.4f, 7f, -8.8f + zi * 2.4f, b.WoodD, true); } }
        b.Box(-13.2f, 7f, -9.6f, -9.6f, 7.4f, -6f, b.Wood, true);                 // o poste
        b.D(-11.4f, 8f, -9.55f, RippleSpeed, 1f, 0.1f, b.WoodD);    // a prateleira
        // The roof pyramid and brazier are both centred at x -11.4, z -7.8, matching the centre of
        // the leg grid.
        b.Pyramid(-11.4f, -7.8f, 9.2f, 2.1f, 2.1f, StageH, 3, b.Roof);
        b.Brazier(-11.4f, 7.4f, -7.8f, 0.5f);
    }

    /// <summary>
    /// Builds a two-storey market hall with a clock tower over its rear, six stalls, crates,
    /// barrels, a covered well and strings of lights on three sides of the plot.
    /// </summary>
    private static void MMarket(ImpB b) {
        b.Foundation(TunnelCeil + 3f, TunnelCeil);
        b.Tiles(-16f, -13f, 16f, 13f, 0f, 2f, b.StoneL);
        b.Box(-6.5f, 0f, 4f, TrRibWide, 5f, 13f, b.StoneL, true);
        b.Box(-7f, 5f, GalHoldY, 7f, 9.2f, GalPoopY, b.Plaster, true);
        for (var i = 0; i < 6; i++) { b.D(-6.6f + i * 2.64f, 7.1f, 3.32f, 0.26f, 4.2f, 0.14f, b.WoodD); }
        b.WinZ(-4f, 2.4f, 4f, -1, 1.2f, StageH);
        b.WinZ(4f, 2.4f, 4f, -1, 1.2f, StageH);
        b.WinZ(GalHBx0, 7.2f, GalHoldY, -1, 1f, 1.6f);
        b.WinZ(-1.6f, 7.2f, GalHoldY, -1, 1f, 1.6f);
        b.WinZ(1.6f, 7.2f, GalHoldY, -1, 1f, 1.6f);
        b.WinZ(GalHAx1, 7.2f, GalHoldY, -1, 1f, 1.6f);
        b.DoorZ(0f, 0f, 4f, -1, RuneTrigger, GalHoldY);       // a porta
        b.GableX(-7.4f, 7.4f, 3f, MemStoneR, 9.2f, 6, 0.8f, b.Roof);
        // The tower block starts at y 9.2, the top of the upper storey, so it rests on the hall.
        b.Box(-2.2f, 9.2f, 6.2f, RuneTrigger, AltarTopR, 10.6f, b.StoneL, true);
        // Clock face layers step toward -z (6.1, 6.02, then the hands at 5.94 and 5.93), so each
        // layer is drawn in front of the one behind it.
        b.D(0f, FarCell, 6.1f, 2.8f, 2.8f, 0.15f, b.Gold);
        b.D(0f, FarCell, 6.02f, 2.3f, 2.3f, 0.1f, ImpHex("fff4d8"), true);
        b.D(0f, 16.4f, 5.94f, 0.16f, 0.9f, 0.06f, b.Dark);
        b.D(NarrOut, FarCell, 5.93f, RollTime, 0.14f, 0.06f, b.Dark);
        b.Pyramid(0f, 8.4f, AltarTopR, GainLife, GainLife, GalHoldY, 4, b.Roof);
        b.D(0f, 22.2f, 8.4f, AltarStepRise, 1.4f, AltarStepRise, b.Gold);
        b.BannerZ(-5.4f, 12f, 3.2f, -1, 1.6f, 2.8f, false);
        b.BannerZ(KDrumZ, 12f, 3.2f, -1, 1.6f, 2.8f, false);
        // ped holds the stall centres (x, z). pc is a color list cycled through for the goods.
        var ped = new[] { new Vector2(-12.5f, -9f), new Vector2(-5.5f, -9f), new Vector2(5.5f, -9f), new Vector2(12.5f, -9f), new Vector2(-12.5f, 0.5f), new Vector2(12.5f, 0.5f) };
        var pc = new[] { "e8862a", "f08a30", "e8c850", "8ac850", "d84a3a", "8ad0ff", "c8a060", "b98aff" };
        for (var si = 0; si < ped.Length; si++) {
            var pd = ped[si];
            // Stall counter and the four corner posts at ±StageH in x and ±0.9 in z around each
            // centre.
            b.Box(pd.x - StageH, 0f, pd.y - 0.6f, pd.x + StageH, NormDmg, pd.y + 0.6f, b.Wood, true);
            b.D(pd.x, 1.15f, pd.y, 3.8f, 0.1f, 1.4f, b.WoodD);
            foreach (var sx in new[] { -1, 1 }) { foreach (var sz in new[] { -1, 1 }) { b.D(pd.x + sx * StageH, 1.4f, pd.y + sz * 0.9f, 0.16f, 2.8f, 0.16f, b.WoodD); } }
            // Awnings alternate between team colors A and B by stall index, and their stripes
            // alternate with plaster by stripe index.
            var cabA = si % 2 == 0 ? b.A : b.B;
            for (var k = 0; k < 6; k++) {
                // Six stripes 0.76 wide, starting from pd.x - 1.9, each in three parts: flat top,
                // a lower slope further out in -z, and a front valance.
                var cx = pd.x - 1.9f + k * 0.76f + 0.38f;
                var cc = k % 2 == 0 ? cabA : b.Plaster;
                b.D(cx, 2.9f, pd.y - 0.4f, 0.76f, 0.12f, 1.4f, cc);
                b.D(cx, HeroDmg, pd.y - 1.15f, 0.76f, 0.12f, 0.6f, cc);
                b.D(cx, 2.55f, pd.y - 1.42f, 0.76f, NarrOut, 0.06f, cc);
            }
            for (var k = 0; k < 5; k++) {
                // The goods color index is (si + k) % pc.Length, so neighbouring stalls shift the
                // palette by one. For example, si = 5, k = 4 gives 9 % 8 = 1, wrapping back to the
                // second color.
                b.D(pd.x - 1.4f + k * RollTime, 1.38f, pd.y - 0.1f, NarrIn, 0.35f, NarrIn, ImpHex(pc[(si + k) % pc.Length]));
            }
        }
        for (var k = 0; k < 6; k++) {
            // Crates use k % 3 for the column and integer k / 3 for the row, giving a 3-wide,
            // 2-high stack with alternating woods.
            b.C(-15f + k % 3 * 1.2f, 0.55f + k / 3 * NormDmg, 11f, NormDmg, NormDmg, NormDmg, k % 2 == 0 ? b.Wood : b.WoodD, true);
        }
        for (var k = 0; k < 4; k++) {
            // Barrels use k % 2 and k / 2, giving a 2×2 cluster.
            b.C(13f + k % 2 * NormDmg, 0.65f, 10.5f + k / 2 * NormDmg, 0.9f, 1.3f, 0.9f, ImpHex("8a5a34"), true);
        }
        for (var k = 0; k < 3; k++) { b.D(-9f + k * 0.8f, 0.4f, 9.5f, RollTime, 0.8f, 0.6f, ImpHex("d8c49a")); }
        // Well: a stone octagon, a water octagon raised 0.6 inside it, two posts at x ±1.3 and a
        // small roof on top.
        b.Oct(0f, -3f, 0f, 1f, 1.6f, b.StoneL, true);
        b.Oct(0f, -3f, 0.6f, 0.95f, NormDmg, b.Water);
        foreach (var sx in new[] { -1, 1 }) { b.D(sx * 1.3f, 1.9f, -3f, 0.2f, StageH, 0.2f, b.WoodD); }
        b.D(0f, 2.9f, -3f, 3.2f, AltarStepRise, 1.6f, b.Roof);
        foreach (var rc in new[] { new Vector2(-16f, -13f), new Vector2(16f, -13f), new Vector2(-16f, 3f), new Vector2(16f, 3f) }) {
            // Light poles stand at the four plot corners used by the light strings below, (±16,
            // -13) and (±16, 3).
            b.D(rc.x, GainLife, rc.y, NarrOut, 5.2f, NarrOut, b.WoodD);
            b.D(rc.x, 5.3f, rc.y, 0.5f, 0.5f, 0.5f, b.Glass, true);
        }
        for (var k = 0; k < 15; k++) {
            // Fifteen lights at 2.15 spacing from -15 reach -15 + 14 * 2.15 = 15.1 along z -13.
            // The sag is sin(k / 14 · π) · 0.8, so the ends (k = 0, 14) stay at GalHAx1 and the
            // middle (k = 7) drops the full 0.8. Colors cycle through glass, lightened A and
            // lightened B by k % 3.
            var rq = -15f + k * 2.15f;
            b.D(rq, GalHAx1 - Mathf.Sin(k / 14f * Mathf.PI) * 0.8f, -13f, 0.35f, 0.4f, 0.35f, k % 3 == 0 ? b.Glass : k % 3 == 1 ? Color.Lerp(b.A, Color.white, 0.4f) : Color.Lerp(b.B, Color.white, 0.4f), true);
        }
        for (var k = 0; k < 7; k++) {
            // The side strings at x ±16 have seven lights and a shallower 0.6 sag, using k / 6 so
            // both ends of each string sit at full height.
            var rz = -12f + k * 2.15f;
            b.D(-16f, GalHAx1 - Mathf.Sin(k / 6f * Mathf.PI) * 0.6f, rz, 0.35f, 0.4f, 0.35f, b.Glass, true);
            b.D(16f, GalHAx1 - Mathf.Sin(k / 6f * Mathf.PI) * 0.6f, rz, 0.35f, 0.4f, 0.35f, b.Glass, true);
        }
    }

    /// <summary>
    /// Builds an aqueduct along x: stone pillars with arches below, a lighter upper arcade, and a
    /// water channel on top with gold trim and banners.
    /// </summary>
    private static void MAqueduct(ImpB b) {
        b.Foundation(GalHoldZ1, GainLife);
        // The first and last pillar positions are GalHoldZ0 and GalHoldZ1, which are also the
        // clamp limits. This makes the end pillars half-width, so nothing sticks out past the
        // structure.
        float[] pilarX = { GalHoldZ0, -12f, -4f, 4f, 12f, GalHoldZ1 };
        foreach (var px in pilarX) { // os pilares
            float x0 = Mathf.Max(GalHoldZ0, px - NormDmg), x1 = Mathf.Min(GalHoldZ1, px + NormDmg);
            b.Box(x0, 0f, GalHBx1, x1, 8f, 2.4f, b.Stone, true);
            b.Box(x0, 0f, -2.7f, x1, 1.2f, RuneR, b.StoneD, true);
            b.D((x0 + x1) * 0.5f, GalGunY, 0f, x1 - x0 + NarrOut, 0.35f, 5.1f, b.StoneL);
        }
        // pilarX.Length - 1 spans, one between each pair of neighbouring pillars. Each span is
        // inset by NormDmg from both pillar centres and built from a lintel, two jambs and two
        // shorter inner jambs, with gold trim on both faces at z ±2.28.
        for (var a = 0; a < pilarX.Length - 1; a++) { // os arcos de pedra
            var A0 = pilarX[a] + NormDmg; var A1 = pilarX[a + 1] - NormDmg;
            b.Box(A0, 6.6f, -2.2f, A1, 8.6f, RuneTrigger, b.Stone, true);
            b.Box(A0, KDrumZ, -2.2f, A0 + NormDmg, 6.6f, RuneTrigger, b.Stone, true);
            b.Box(A1 - NormDmg, KDrumZ, -2.2f, A1, 6.6f, RuneTrigger, b.Stone, true);
            b.Box(A0, GalHAx1, -2.2f, A0 + 0.5f, KDrumZ, RuneTrigger, b.Stone, true);
            b.Box(A1 - 0.5f, GalHAx1, -2.2f, A1, KDrumZ, RuneTrigger, b.Stone, true);
            b.D((A0 + A1) * 0.5f, 7.1f, -2.28f, RollTime, 1f, 0.2f, b.Gold);
            b.D((A0 + A1) * 0.5f, 7.1f, 2.28f, RollTime, 1f, 0.2f, b.Gold);
        }
        b.D(0f, 8.7f, 0f, CorruptDonutOuter, NarrOut, QdHold, b.StoneL);   // piso superior dos arcos
        // Eleven upper piers every 4 units from GalHoldZ0 are clamped the same way as the pillars.
        // Only i < 10 adds a lintel toward the next pier, because the last pier has none after it.
        for (var i = 0; i <= 10; i++) {
            var cx2 = GalHoldZ0 + i * 4f;
            var x0 = Mathf.Max(GalHoldZ0, cx2 - 0.6f); var x1 = Mathf.Min(GalHoldZ1, cx2 + 0.6f);
            b.Box(x0, 8.6f, -1.9f, x1, 13.6f, 1.9f, b.StoneL, true);
            if (i < 10) {
                var xa = cx2 + 0.6f; var xb = cx2 + GalHoldY;
                b.Box(xa, 12.6f, -1.9f, xb, 13.6f, 1.9f, b.StoneL, true);
                b.Box(xa, 11.9f, -1.9f, xa + 0.5f, 12.6f, 1.9f, b.StoneL, true);
                b.Box(xb - 0.5f, 11.9f, -1.9f, xb, 12.6f, 1.9f, b.StoneL, true);
            }
        }
        // Channel: a stone bed, then two raised side walls with the water box between them, which
        // spans the whole length from GalHoldZ0 to GalHoldZ1.
        b.Box(GalHoldZ0, 13.6f, -2.6f, GalHoldZ1, 14.4f, GainLife, b.Stone, true);
        b.Box(GalHoldZ0, 14.4f, -2.6f, GalHoldZ1, 15.5f, -1.8f, b.StoneL, true);
        b.Box(GalHoldZ0, 14.4f, StageH, GalHoldZ1, 15.5f, GainLife, b.StoneL, true);
        b.Box(GalHoldZ0, 14.4f, -1.8f, GalHoldZ1, 15f, StageH, b.Water, false, true);  // o canal de agua
        b.D(0f, 15.6f, -2.2f, CorruptDonutOuter, 0.2f, 0.9f, b.Gold);
        b.D(0f, 15.6f, RuneTrigger, CorruptDonutOuter, 0.2f, 0.9f, b.Gold);
        // Five banners at x -16, -8, 0, 8 and 16 hang on the -z side.
        for (var i = 0; i < 5; i++) { b.BannerZ(-16f + i * 8f, GalPoopY, -1.9f, -1, 1.2f, GainLife, false); } // bandeiras
    }

    private static void MPlaza(ImpB b) {
        // W is used as both foundation sizes, so the plaza is square.
        var W = 12f;
        b.Foundation(W, W);
        // PlazaCells carries the colors into the Raster cell callbacks. hedge is only assigned
        // later, after the paving raster and before the hedge raster.
        var cells = new PlazaCells { sl = b.StoneL, st = b.Stone, a = b.A };
        b.Raster(0f, 11.6f, 1f, cells.PavingCell, true);
        // The obelisk is built as stacked tiers that narrow upward (±1.9, ±1.2, ±0.95, ±0.65),
        // each starting at the top of the one below.
        b.Box(-1.9f, NarrOut, -1.9f, 1.9f, KPersp, 1.9f, b.StoneD, true);
        b.Box(-1.2f, KPersp, -1.2f, 1.2f, 10f, 1.2f, b.Marble, true);   // o tronco
        b.Box(-0.95f, 10f, -0.95f, 0.95f, 15f, 0.95f, b.Marble, true);
        b.Box(-0.65f, 15f, -0.65f, 0.65f, 17f, 0.65f, b.Marble, true);  // o topo
        b.D(0f, 17.5f, 0f, 0.9f, 1f, 0.9f, b.Gold, true);
        b.D(0f, 9.9f, 0f, GainLife, NarrOut, GainLife, b.Gold);
        for (var i = 0; i < 4; i++) {    // 4 brasoes nas paredes
            // The emblem index picks a face: i = 0 is +x, 1 is -x, 2 is +z and 3 is -z. The depth
            // is 0.06 on the axis the face looks along.
            var dx = i == 1 ? -1.22f : i == 0 ? 1.22f : 0f;
            var dz = i == 3 ? -1.22f : i == 2 ? 1.22f : 0f;
            b.D(dx, 5.8f, dz, dx != 0f ? 0.06f : NarrOut, 7.2f, dz != 0f ? 0.06f : NarrOut, b.Rune, true);
            b.D(dx * 0.8f, 12.5f, dz * 0.8f, dx != 0f ? 0.4f : AltarStepRise, 4f, dz != 0f ? 0.4f : AltarStepRise, b.Rune, true);
        }
        b.Dyn(0, new Vector3(0f, 6f, -1.3f), 1.6f);
        // Two dynamic elements on the -z and +z faces of the shaft; the second is turned 180 so it
        // faces outward.
        b.Dyn(0, new Vector3(0f, 6f, 1.3f), 1.6f, 180f);
        for (var n = 0; n < 8; n++) {
            // Eight poles on radius 9.2, offset by π/8 so none sit on an axis. radial compares
            // |cos| with |sin| to choose whether the flag extends along z or x. For example, n = 0
            // gives 22.5°, where cos ≈ 0.92 > sin ≈ 0.38, so radial is false and the flag is
            // pushed along x by Sign(rO) · AltarStepRise.
            var a = n / 8f * Mathf.PI * 2f + Mathf.PI / 8f;
            var rO = Mathf.Cos(a) * 9.2f; var sO = Mathf.Sin(a) * 9.2f;
            b.C(rO, 0.6f, sO, 1f, 0.9f, 1f, b.StoneD, true);
            b.D(rO, 5.2f, sO, NarrOut, 9.4f, NarrOut, b.WoodD);                             // o mastro
            b.D(rO, 10f, sO, 0.5f, 0.5f, 0.5f, b.Gold);
            var radial = Mathf.Abs(Mathf.Cos(a)) < Mathf.Abs(Mathf.Sin(a));
            var ex = radial ? 0f : Mathf.Sign(rO) * AltarStepRise; var ez = radial ? Mathf.Sign(sO) * AltarStepRise : 0f;
            b.D(rO + ex, 9.4f, sO + ez, radial ? GainLife : 0.15f, 0.2f, radial ? 0.15f : GainLife, b.Gold);
            b.D(rO + ex, 7.3f, sO + ez, radial ? RuneTrigger : 0.08f, 4f, radial ? 0.08f : RuneTrigger, n % 2 == 0 ? b.A : b.B);
            b.D(rO + ex * 1.2f, 7.3f, sO + ez * 1.2f, radial ? 0.4f : 0.05f, 4f, radial ? 0.05f : 0.4f, n % 2 == 0 ? b.B : b.A);
            // Only even poles get a dynamic element; its yaw is chosen from the side of the plaza
            // the pole is on.
            if (n % 2 == 0) {
                b.Dyn(0, new Vector3(rO + ex * 1.4f, 7.6f, sO + ez * 1.4f), 1.5f, radial ? sO > 0f ? TreeGuideArtS : 0f : rO > 0f ? -90f : 90f);
            }
        }
        // Four braziers at 45°, 135°, 225° and 315° on radius 5, between the four axes.
        for (var i2 = 0; i2 < 4; i2++) { var a = i2 * Mathf.PI / 2f + Mathf.PI / 4f; b.Brazier(Mathf.Cos(a) * 5f, NarrOut, Mathf.Sin(a) * 5f, 0.8f); }
        for (var i3 = 0; i3 < 4; i3++) {
            var a = i3 * Mathf.PI / 2f; float cx2 = Mathf.Cos(a) * 7.6f, sz2 = Mathf.Sin(a) * 7.6f;
            // Benches sit on the axes at radius 7.6. pa is true only for 0° and 180°, since
            // cos(90°) in float is about -4e-8. pa swaps the bench dimensions so each bench runs
            // tangentially.
            var pa = Mathf.Abs(Mathf.Cos(a)) > 0.5f;
            b.D(cx2, 0.75f, sz2, pa ? 0.6f : RuneTrigger, 0.15f, pa ? RuneTrigger : 0.6f, b.Wood);
            b.D(cx2, NarrIn, sz2, pa ? 0.4f : StageH, NarrIn, pa ? StageH : 0.4f, b.StoneD);          // o banquinho
        }
        cells.hedge = b.Hedge;
        b.Raster(11f, 11.9f, 0.8f, cells.HedgeCell, true);                    // a sebe
    }

    /// <summary>
    /// The same home panel (7) serves both the shop and territory contracts; terrUiMode 1 selects
    /// the shop and impTab picks its tab. The inventory request is sent after the panel opens.
    /// </summary>
    private void OpenImpShop(int tab = 0) { terrUiMode = 1; impTab = tab; OpenHomeUi(7, 0); ImpAskInv(true); }

    /// <summary>
    /// terrUiMode 0 opens the contracts view for territory id in the same panel.
    /// </summary>
    private void OpenTerrContracts(int id) { terrUiMode = 0; terrUiId = id; OpenHomeUi(7, 0); }

    /// <summary>Teodoro Altamuro, o arquiteto imperial: uma fala ao acaso e os caminhos pra vitrine dos projetos.</summary>
    private void ImpArchitectTalk(int terr) {
        var osTer = WorldTerritories.Get(terr);
        // The title color is the owner's ColorA only when both the territory and its owner are
        // non-null; otherwise it is Gui.Accent.
        var ld = new WorldMode.Dialog { title = "Teodoro Altamuro  -  Arquiteto Imperial", color = osTer != null && osTer.owner != null ? osTer.owner.ColorA : Gui.Accent };
        string[] falas = {
            "Muralhas, catedrais, palácios... um império se mede pelo que ele ergue. O que vamos construir hoje?",
            "Cada projeto meu foi desenhado para durar mil anos. E para ser visto de longe.",
            "Uma cidadela primeiro: é ela que segura todo o resto. Depois, o céu é o limite."
        };
        // The int overload of Random.Range excludes its upper bound, so the index is always
        // 0..falas.Length - 1.
        ld.text = falas[UnityEngine.Random.Range(0, falas.Length)];

        // Each option clears dialog before opening the shop, so the dialog doesn't stay open over
        // the panel. Tab 0 is the project list and tab 1 is the inventory.
        ld.Add("Ver os projetos do império", new Action(() => { dialog = null; OpenImpShop(0); }));
        ld.Add("Inventário e projetos erguidos", new Action(() => { dialog = null; OpenImpShop(1); }));

        ld.Add("Até mais", new Action(Close)).F();
        dialog = ld;
    }

    /// <summary>
    /// Builds the architect's desk under p: four legs, a tilted drawing board with paper and ruled
    /// lines, rolled plans, a pedestal topped with colA pieces, and a front sign in colA and colB.
    /// </summary>
    private void ImpDeskModel(Transform p, Color colA, Color colB) {
        var wood = C("8a6040"); var dark = C("120820"); var papel = C("dbe8ff"); var risco = C(""); var ferro = C("");
        // i and j each take only -1 and 1, giving the four legs.
        for (var i = -1; i <= 1; i += 2) { for (var j = -1; j <= 1; j += 2) { VoxelFactory.Cube(p, new Vector3(i * 0.9f, 0.5f, j * NarrIn), new Vector3(0.12f, 1f, 0.12f), dark); } }
        var easel = VoxelFactory.Pivot(p, new Vector3(0f, 1.05f, 0f), "Prancheta");
        // Everything parented to easel inherits this -20° tilt, so the paper and lines at small y
        // offsets stay flush with the board.
        easel.localRotation = Quaternion.Euler(-20f, 0f, 0f);
        VoxelFactory.Cube(easel, Vector3.zero, new Vector3(2.1f, 0.08f, 1.2f), wood, false, true);                  // a prancheta de arquiteto
        VoxelFactory.Cube(easel, new Vector3(0f, 0.05f, 0f), new Vector3(1.8f, 0.02f, 1.0f), papel);
        // Five lines at -0.7, -0.35, 0, 0.35 and 0.7 along x, crossed by three at -0.35, 0 and
        // 0.35 along z.
        for (var i = 0; i < 5; i++) { VoxelFactory.Cube(easel, new Vector3(-0.7f + i * 0.35f, 0.065f, 0f), new Vector3(0.03f, 0.01f, 0.9f), risco); }
        for (var i = 0; i < 3; i++) { VoxelFactory.Cube(easel, new Vector3(0f, 0.065f, -0.35f + i * 0.35f), new Vector3(1.6f, 0.01f, 0.03f), risco); }
        VoxelFactory.Cube(easel, new Vector3(NarrOut, 0.07f, 0.1f), new Vector3(0.5f, 0.01f, 0.4f), risco);
        for (var i = 0; i < 3; i++) { VoxelFactory.Cube(p, new Vector3(-1.5f, 0.12f + i * 0.18f, 0.2f - i * 0.05f), new Vector3(0.9f, 0.16f, 0.16f), i % 2 == 0 ? papel : C("cddcff")); }
        // no offsets the pedestal to the desk's right, and fo offsets the sign toward +z.
        var no = new Vector3(1.6f, 0f, 0.1f);
        VoxelFactory.Cube(p, no + new Vector3(0f, NarrIn, 0f), new Vector3(0.9f, 0.9f, 0.9f), dark, false, true);
        VoxelFactory.Cube(p, no + new Vector3(0f, 1.25f, 0f), new Vector3(NarrIn, RollTime, NarrIn), ferro);
        VoxelFactory.Cube(p, no + new Vector3(0f, KPersp, 0f), new Vector3(0.55f, 0.2f, 0.55f), ferro);
        VoxelFactory.Cube(p, no + new Vector3(0f, 1.95f, 0f), new Vector3(0.4f, NarrOut, 0.4f), colA);
        VoxelFactory.Cube(p, no + new Vector3(0f, RuneTrigger, 0f), new Vector3(0.22f, AltarStepRise, 0.22f), colA);
        VoxelFactory.Cube(p, no + new Vector3(0f, 2.42f, 0f), new Vector3(0.1f, 0.2f, 0.1f), C("1a0c10"), true);
        var fo = new Vector3(0f, 0f, 0.95f);
        foreach (var sx in new[] { -1, 1 }) { VoxelFactory.Cube(p, fo + new Vector3(sx * 0.8f, NormDmg, 0f), new Vector3(0.1f, RuneTrigger, 0.1f), dark); }
        VoxelFactory.Cube(p, fo + new Vector3(0f, 1.9f, 0f), new Vector3(KPersp, RollTime, 0.08f), colA);
        VoxelFactory.Cube(p, fo + new Vector3(0f, 1.9f, -0.05f), new Vector3(1.5f, 0.5f, 0.02f), C(""));
        VoxelFactory.Cube(p, fo + new Vector3(0f, 1.9f, -0.07f), new Vector3(0.4f, NarrOut, 0.02f), colB, true, false, false);
    }

    private void EnsureImpStage() {
        // Returns early once built, so repeated calls never create a second stage, camera or
        // render texture.
        if (impStage != null) { return; }
        impStage = new GameObject("VitrineDoArquiteto").transform;
        impStage.SetParent(root, false);
        // The stage is placed far from the origin, at (-5600, -900, -5600).
        impStage.position = new Vector3(-5600f, -900f, -5600f);
        impHolder = VoxelFactory.Pivot(impStage, Vector3.zero, "Maquete");
        var camGo = new GameObject("CameraDaVitrine");
        camGo.transform.SetParent(impStage, false);
        impCam = camGo.AddComponent<Camera>();
        // The camera starts disabled, so Unity won't render it on its own each frame; it draws
        // only into impRT.
        impCam.enabled = false;
        impCam.clearFlags = CameraClearFlags.SolidColor;
        impCam.backgroundColor = new Color(0.1f, 0.13f, 0.21f, 1f);
        impCam.fieldOfView = 30f;
        impCam.nearClipPlane = NarrOut;
        impCam.farClipPlane = 400f;
        // A 900×560 target with a 16-bit depth buffer and 4× MSAA.
        impRT = new RenderTexture(900, 560, 16) { name = "VitrineDoArquitetoRT", antiAliasing = 4 };
        impCam.targetTexture = impRT;
        var lg = new GameObject("LuzDaVitrine");
        lg.transform.SetParent(impStage, false);
        lg.transform.localPosition = new Vector3(-40f, ExploreRadius, -60f);
        var light = lg.AddComponent<Light>();
        light.type = LightType.Point;
        light.range = FallFxR;
        light.intensity = 1.6f;
        light.color = new Color(1f, 0.95f, TrSitHeight);
        // The floor uses its own ImpB; Raster fills fb.boxes, which become a mesh only when gen
        // exists. If gen is null the floor is skipped, and since impStage is already set, later
        // calls won't build it either.
        var fb = new ImpB(Gui.Accent, Color.white) { drop = 0.1f };
        fb.Raster(0f, 48f, 4f, VitrineFloorCell, false);
        if (gen != null) { WorldGen.BuildBoxMesh(impStage, "ImpVitrineChao", fb.boxes, gen.LitMat, gen.GlowMat, false, false); }
    }

    private void ImpPreviewColors(out Color a, out Color b, out Texture2D tex) {
        // With a guild, both colors come from the guild through RGB and the texture from its
        // badge. Otherwise tex is null, so callers must accept a null texture.
        if (myGuild != null) {
            a = RGB(myGuild.colA); b = RGB(myGuild.colB); tex = MyGuildBadge().tex;
        } else {
            a = C(""); b = C("f2ece0"); tex = null; // ninguem logado: cores neutras
        }
    }
}
}
