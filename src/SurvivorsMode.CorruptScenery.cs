/*
 * Builds the scenery for the corrupted map: a crack mesh, a void sky sphere, ruined towers, dead
 * trees, craters, summit pillars, border props with invisible walls, and small ground details. It
 * also runs that map's boss events each tick. CorruptTick works only while running in phase 2,
 * decorates each new boss once, starts a void pulse each time the stage clock enters a new
 * interval, and on the simulating side drives a rift state machine. Scenery builders read the tile
 * arrays tH and tF, place boxes through AddC and AddCol, and append circles to blockers.
 * ResetCorruption clears the per-run boss and pulse state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        // ---- cracks: grow from random points and branch ----
        void BuildCorruptCracks(SurvivorsMapCull cull)
        {
            // The mesh collects every crack quad, so all three crack groups below end up in one
            // object built at the end.
            EnsureCorruptMats();
            var m = new CorruptCrackMesh();
            // 1) main cracks: start at random points, grow in random directions
            int mains = AK(18 + mr.Next(8));
            // Each main crack starts at depth 0, so it can branch twice deep.
            for (int i = 0; i < mains; i++)
                CrackWalk(m, new Vector2(R(-PlayLim, PlayLim), R(-PlayLim, PlayLim)), R(0, 6.283f), R(UltKillBoss, 60f), R(0.45f, 0.7f), 0);
            // around the altar: 8 converging cracks
            for (int i = 0; i < 8; i++)
            {
                // Eight starts spaced Mathf.PI * 0.25 apart, 45 degrees, each nudged by up to 0.2
                // radians. Each crack starts 7.5 units out along d and heads along the same angle,
                // away from the altar.
                float a = i * Mathf.PI * 0.25f + R(-0.2f, 0.2f);
                var d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                // Depth 1 allows these cracks only one further level of branches.
                CrackWalk(m, new Vector2(altarPos.x, altarPos.z) + d * 7.5f, a, R(16f, 30f), UltPerHit, 1);
            }
            // around each crystal: 4 cracks
            foreach (var c in crystalSpots)
                for (int j = 0; j < 4; j++)
                {
                    // Four starts spaced 90 degrees apart, 2.4 units from the crystal, with a
                    // fixed width of 0.5.
                    float a = j * Mathf.PI * 0.5f + R(-0.4f, 0.4f);
                    CrackWalk(m, new Vector2(c.x, c.z) + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 2.4f,
                        a, R(8f, 16f), 0.5f, 1);
                }
            // sGlow is the material whenever sCrack is null.
            m.Build(mapRoot, "Rachaduras", sCrack != null ? sCrack : sGlow);
            // The built mesh is looked up under mapRoot by the same name, so the name passed to
            // Build and to Find must match for culling to be registered.
            var fld = mapRoot.Find("Rachaduras");
            if (fld != null) cull.AddAll(fld.gameObject, PropRange, false);
        }

        Color CrackBright() // mostly violet, some darker, a few brighter
        {
            // One draw picks among three colours: below UltPerHit, below 0.85, or otherwise.
            float r = (float)mr.NextDouble();
            if (r < UltPerHit) return H("7419e0");
            if (r < 0.85f) return H("4a0d8a");
            return H("8a3aff");
        }

        // walk a crack over the terrain at its ground height; where it crosses a cliff it climbs the wall
        void CrackWalk(CorruptCrackMesh m, Vector2 p, float ang, float len, float width, int depth)
        {
            // Steps are 0.7 units long. For example, len 21 gives 30 segments, and any length
            // gives at least 2.
            int segs = Mathf.Max(2, Mathf.RoundToInt(len / 0.7f));
            // The dark border colour is fixed for the whole crack, while the core colour is picked
            // again per segment.
            var dark = Color.Lerp(H("3a1466"), H("380f5c"), R(0f, 0.5f));
            for (int s = 0; s < segs; s++)
            {
                // The walk ends for good, and does not skip, once it leaves the play area or
                // enters a tile with flag bit 8.
                if (!InPlay(p.x, p.y)) break;
                int i = TIdx(p.x, p.y);
                if ((tF[i] & 8) != 0) break;
                // k falls from 1 at the first segment toward 1/segs at the last.
                float k = 1f - s / (float)segs; // tapers
                // w is a half-width. With width 0.6, the first segment gives 0.3 and the last
                // about 0.105, never below 0.04.
                float w = Mathf.Max(0.08f, width * (0.35f + 0.65f * k)) * 0.5f;
                float fy = tH[i] * 0.5f;
                var c = CrackBright();
                // The dark quad is 0.18 wider on each side than the core and sits at a different
                // height offset, so it shows as an outline around the coloured core.
                m.Floor(p.x - w - 0.18f, p.y - w - 0.18f, p.x + w + 0.18f, p.y + w + 0.18f, fy + AuraMovePerTier, dark);
                m.Floor(p.x - w, p.y - w, p.x + w, p.y + w, fy + 0.04f, c);
                // Heading drifts by up to 0.35 radians each step, which bends the crack.
                ang += R(-0.35f, 0.35f);
                var next = p + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * 0.7f;
                // Runs before p advances, so the wall piece joins the square just drawn to the
                // next one.
                ClimbFace(m, p, next, w, c);
                p = next;
                // Branches need depth below 2 and at least three segments walked. They inherit the
                // current taper, so a late branch is short and narrow.
                if (depth < 2 && s > 2 && mr.NextDouble() < 0.1) // rare side branch
                    CrackWalk(m, p, ang + (mr.NextDouble() < 0.5 ? 0.9f : -0.9f), len * 0.45f * k, width * 0.7f, depth + 1);
            }
        }

        // crossing a tile boundary with a height step: the crack climbs the cliff wall
        void ClimbFace(CorruptCrackMesh m, Vector2 p, Vector2 q, float w, Color col)
        {
            // Nothing is drawn while both points are in the same tile.
            int a = TIdx(p.x, p.y), b = TIdx(q.x, q.y);
            if (a == b) return;
            float yLo = tH[a] * 0.5f, yHi = tH[b] * 0.5f;
            // Height steps under 0.4 are left to the floor quads alone.
            if (Mathf.Abs(yHi - yLo) < 0.4f) return; // not a cliff
            // Only x cells are compared first, so a step that changes both x and z cells is
            // handled as an x crossing.
            int ca = CellI(p.x), cb = CellI(q.x);
            if (ca != cb) // crossing in x — wall along constant x
            {
                // The boundary is taken as -MapHalf plus the larger cell index. t is where along p
                // to q that boundary falls, clamped to the segment, or the midpoint if the x
                // change is near zero.
                float bz = -MapHalf + Mathf.Max(ca, cb);
                float t = Mathf.Abs(q.x - p.x) > 1e-4f ? (bz - p.x) / (q.x - p.x) : 0.5f;
                var at = new Vector3(bz, 0, p.y + (q.y - p.y) * Mathf.Clamp01(t));
                // The wall normal always points to the lower tile: toward p when climbing and
                // toward q when descending.
                float face = yHi > yLo ? Mathf.Sign(p.x - q.x) : Mathf.Sign(q.x - p.x);
                // The wall spans from the lower to the upper ground height, plus 0.04 so it meets
                // the raised crack quad on top.
                m.Wall(at, new Vector3(face, 0, 0), Vector3.forward, w, Mathf.Min(yLo, yHi), Mathf.Max(yLo, yHi) + 0.04f, col);
            }
            else // crossing in z — wall along constant z
            {
                // Same steps as the x case, but on the z axis, which the Vector2 stores in y.
                int ra = CellI(p.y), rb = CellI(q.y);
                float bx = -MapHalf + Mathf.Max(ra, rb);
                float t = Mathf.Abs(q.y - p.y) > 1e-4f ? (bx - p.y) / (q.y - p.y) : 0.5f;
                var at = new Vector3(p.x + (q.x - p.x) * Mathf.Clamp01(t), 0, bx);
                float face = yHi > yLo ? Mathf.Sign(p.y - q.y) : Mathf.Sign(q.y - p.y);
                m.Wall(at, new Vector3(0, 0, face), Vector3.right, w, Mathf.Min(yLo, yHi), Mathf.Max(yLo, yHi) + 0.04f, col);
            }
        }

        // ---- void sky: a big sphere around the map ----
        void BuildVoidSky()
        {
            EnsureCorruptMats();
            // Without the sky material, no sphere is made at all.
            if (sVoidSky == null) return;
            var g = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            g.name = "CeuDoVazio";
            // The primitive's collider is removed at once so the huge sphere never takes part in
            // physics.
            var c = g.GetComponent<Collider>(); if (c != null) DestroyImmediate(c);
            g.transform.SetParent(mapRoot, false);
            g.transform.localScale = Vector3.one * 1100f;
            var r = g.GetComponent<MeshRenderer>();
            r.sharedMaterial = sVoidSky;
            // Shadows are turned off both ways so the sphere neither darkens the map nor is lit by
            // it.
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            g.AddComponent<VoidSkyFollow>();
        }

        // ---- ruined tower: shaft, plinth, broken top, glowing windows, rubble ----
        void BrokenTower(Vector3 pos, Pal p)
        {
            // h is the shaft height and w its square width.
            float h = R(8f, 14f), w = R(4f, 5.5f);
            var stone = H("2e2838");
            // The shaft is h + 1 tall and centred at h/2 - 0.5, so it runs from 1 unit below pos
            // up to exactly h.
            AddC(pos + Vector3.up * (h * 0.5f - 0.5f), new Vector3(w, h + 1f, w), Jit(stone, 0.06f), false);
            AddC(pos + Vector3.up * 0.4f, new Vector3(w + 0.8f, 1.2f, w + 0.8f), Jit(stone * 0.85f, 0.05f), false);
            // jagged broken top
            for (int i = 0; i < 6; i++)
            {
                float ox = R(-w * 0.4f, w * 0.4f), oz = R(-w * 0.4f, w * 0.4f), sh = R(UltPerHit, 2.4f);
                // Each top piece is centred at h + sh/2, so its base rests on the shaft top.
                AddC(pos + new Vector3(ox, h + sh * 0.5f, oz), new Vector3(R(0.8f, 1.6f), sh, R(0.8f, 1.6f)), Jit(stone, 0.08f), false);
            }
            // glowing windows
            for (int i = 0; i < 3; i++)
            {
                // Even i puts a window just outside the +x face, odd i just outside the -z face.
                // Over three passes that is two on +x and one on -z.
                float y = R(ReviveRange, h - 2f);
                if (i % 2 == 0)
                    AddC(pos + new Vector3(w * 0.5f + 0.01f, y, R(-w, w) * 0.25f), new Vector3(0.04f, 0.9f, 0.5f), p.accent, true);
                else
                    AddC(pos + new Vector3(R(-w, w) * 0.25f, y, -w * 0.5f - 0.01f), new Vector3(0.5f, 0.9f, 0.04f), p.accent, true);
            }
            // rubble around the base
            for (int i = 0; i < 4; i++)
            {
                // Rubble sits on a ring of radius w times R(0.8, 1.4), lifted from the local
                // ground height rather than pos.y.
                float a = R(0f, 6.2831855f), r = w * R(0.8f, 1.4f);
                float x = pos.x + Mathf.Cos(a) * r, z = pos.z + Mathf.Sin(a) * r;
                AddC(new Vector3(x, GroundY(x, z) + 0.3f, z), new Vector3(R(0.8f, 1.5f), 0.7f, R(0.8f, 1.5f)), Jit(stone * 0.9f, 0.08f), false);
            }
            // One collider covers only the shaft, from pos to height h. The plinth, top pieces and
            // rubble get none.
            AddCol(pos + Vector3.up * (h * 0.5f), new Vector3(w, h, w));
            // Blocker radius is 0.75 w, a little over the half-width of the square shaft.
            blockers.Add(new Vector4(pos.x, pos.z, w * 0.75f, 0f));
        }

        // ---- dead tree: trunk with three bare branches ----
        void DeadTree(Vector3 pos, Pal p)
        {
            float h = R(5f, 10f);
            AddC(pos + Vector3.up * (h * 0.5f - 0.3f), new Vector3(0.8f, h + UltPerHit, 0.8f), Jit(p.trunk, 0.1f), false);
            for (int i = 0; i < 3; i++)
            {
                float a = R(0f, 6.2831855f);
                var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                float by = h * R(0.5f, 0.9f);
                // The horizontal piece is stretched along whichever axis dir leans on, 2.3 units
                // at most, and sits 1 unit out. The vertical piece rises from 1.9 units out.
                AddC(pos + dir * 1f + Vector3.up * (by + UltPerHit), new Vector3(Mathf.Abs(dir.x) * 2f + 0.3f, 0.3f, Mathf.Abs(dir.z) * 2f + 0.3f), p.trunkD, false);
                AddC(pos + dir * 1.9f + Vector3.up * (by + 1.3f), new Vector3(0.3f, 1.4f, 0.3f), p.trunkD, false);
            }
            // The accent band at 30 percent of the trunk height appears only for stageLevel 0 and
            // 1.
            if (stageLevel < 2)
                AddC(pos + Vector3.up * (h * 0.3f), new Vector3(0.85f, 0.2f, 0.85f), p.accent * 0.8f, true);
            AddCol(pos + Vector3.up * h * 0.5f, new Vector3(0.8f, h, 0.8f));
            blockers.Add(new Vector4(pos.x, pos.z, 0.7f, 0f));
        }

        // ---- crater: ring of rocks and a glowing pool ----
        void Crater(Vector3 c, float s, Pal p)
        {
            for (int i = 0; i < 10; i++)
            {
                // Ten rocks spaced Mathf.PI / 5, 36 degrees apart, on a ring of radius s, each set
                // on its own ground height.
                float a = i * Mathf.PI / 5f + R(-0.2f, 0.2f);
                float x = c.x + Mathf.Cos(a) * s, z = c.z + Mathf.Sin(a) * s;
                AddC(new Vector3(x, GroundY(x, z) + 0.2f, z), new Vector3(R(0.8f, 1.6f), 0.7f, R(0.8f, 1.6f)), Jit(p.rock, 0.1f), false);
            }
            float gy = GroundY(c.x, c.z);
            // Both pool pieces use the crater centre's ground height. The second is smaller,
            // offset, and blended 30 percent toward white.
            AddC(new Vector3(c.x, gy + AuraDmgPerTier, c.z), new Vector3(s * 0.5f, 0.06f, s * 0.5f), p.accent, true);
            AddC(new Vector3(c.x + s * 0.2f, gy + AuraDmgPerTier, c.z - s * 0.15f), new Vector3(s * 0.25f, 0.06f, s * 0.2f), Color.Lerp(p.accent, Color.white, 0.3f), true);
        }

        // ---- summits, ledges and hills: pillars with glowing caps ----
        void BuildSummits(Pal p)
        {
            // Phases 0, 1 and 3 each get their own stone colour. Every other phase uses the last
            // one.
            var stone = phase == 1 ? H("") : phase == 0 ? H("") : phase == 3 ? H("") : H("2e2838");
            foreach (var c in peakSpots)
            {
                const int spokes = 5;
                for (int i = 0; i < spokes; i++)
                {
                    // Five pillars 72 degrees apart, 7 units from the summit point.
                    float a = i * Mathf.PI * 2f / spokes + R(-0.2f, 0.2f);
                    float x = c.x + Mathf.Cos(a) * 7f, z = c.z + Mathf.Sin(a) * 7f;
                    float gy = GroundY(x, z);
                    // A pillar is skipped when its ground is more than 1 unit above or below the
                    // summit height, so slopes around the peak stay clear.
                    if (Mathf.Abs(gy - c.y) > 1f) continue; // only on the summit itself
                    float h = R(1.2f, 4f);
                    AddC(new Vector3(x, gy + h * 0.5f - 0.3f, z), new Vector3(PulseDelay, h + UltPerHit, PulseDelay), Jit(stone, 0.06f), false);
                    AddC(new Vector3(x, gy + h + 0.08f, z), new Vector3(1.3f, 0.16f, 1.3f), p.accent, true);
                    AddCol(new Vector3(x, gy + h * 0.5f, z), new Vector3(PulseDelay, h, PulseDelay));
                    blockers.Add(new Vector4(x, z, 0.8f, 0f));
                }
                // A central pillar and its cap are offset by BossIntroDur on both x and z from the
                // summit point, and its blocker uses the same offset.
                AddC(c + new Vector3(BossIntroDur, 1.6f, BossIntroDur), new Vector3(UltPerHit, BossIntroDur, UltPerHit), stone, false);
                AddC(c + new Vector3(BossIntroDur, 3.4f, BossIntroDur), new Vector3(0.5f, 0.5f, 0.5f), p.accent, true);
                AddCol(c + new Vector3(BossIntroDur, 1.6f, BossIntroDur), new Vector3(UltPerHit, BossIntroDur, UltPerHit));
                blockers.Add(new Vector4(c.x + BossIntroDur, c.z + BossIntroDur, 0.5f, 0f));
            }
            foreach (var l in ledgeSpots)
                for (int i = 0; i < 3; i++)
                {
                    // Three accent pieces per ledge, 1.5 units out. The first is blended 40
                    // percent toward white.
                    float a = R(0f, 6.2831855f);
                    var at = l + new Vector3(Mathf.Cos(a) * 1.5f, 0.35f, Mathf.Sin(a) * 1.5f);
                    AddC(at, new Vector3(0.3f, R(UltPerHit, PulseDelay), 0.3f), i == 0 ? Color.Lerp(p.accent, Color.white, 0.4f) : p.accent, true);
                }
            foreach (var o in hillSpots)
            {
                // Each hill gets one short pillar with a collider and a small blocker, plus an
                // accent cap.
                AddC(o + new Vector3(0f, 0.55f, 0f), new Vector3(0.5f, PulseDelay, 0.5f), stone, false);
                AddC(o + new Vector3(0f, 1.25f, 0f), new Vector3(0.36f, 0.3f, 0.36f), p.accent, true);
                AddCol(o + new Vector3(0f, 0.55f, 0f), new Vector3(0.5f, PulseDelay, 0.5f));
                blockers.Add(new Vector4(o.x, o.z, 0.4f, 0f));
            }
        }

        // ---- border: scenery along the four edges plus invisible walls ----
        void BuildBorder(Pal p)
        {
            // Props run 24 units inside the map half-size. The invisible walls below sit 2 units
            // further out.
            float edge = MapHalf - 24f;
            for (int side = 0; side < 4; side++)
                for (float e = -edge; e < edge; e += R(CamDistMin, 7f))
                {
                    // Sides 0 and 1 walk x along z = +edge and z = -edge. Sides 2 and 3 walk z
                    // along x = +edge and x = -edge.
                    float x = side < 2 ? e : side == 2 ? edge : -edge;
                    float z = side == 0 ? edge : side == 1 ? -edge : e;
                    int i = TIdx(x, z);
                    // Border props go only on tiles that have flag bit 8.
                    if ((tF[i] & 8) == 0) continue;
                    float gy = tH[i] * 0.5f;
                    // Theme 4 places none of these per-tile props and relies on KitchenBorder
                    // alone.
                    if (BagTheme == 4) continue;
                    if (phase == 0)
                    {
                        float h = R(6f, 12f);
                        AddC(new Vector3(x, gy + h * 0.5f - 0.5f, z), new Vector3(1.4f, h + 1f, 1.4f), Jit(p.trunkD, 0.08f), false);
                        AddC(new Vector3(x, gy + h + 1.2f, z), new Vector3(R(6f, 9f), R(3f, CamDistMin), R(6f, 9f)), Jit(p.leaf0, 0.08f), false);
                    }
                    else if (phase == 3)
                    {
                        // In phase 3, about six in ten spots get a pine and the rest a rock column
                        // with a Snow cap.
                        if (mr.NextDouble() < 0.6)
                            AlpPine(new Vector3(x, gy, z), R(1.2f, 2f), p, true);
                        else
                        {
                            float h = R(6f, 14f), w = R(ReviveRange, CamDistMin);
                            AddC(new Vector3(x, gy + h * 0.5f - 0.5f, z), new Vector3(w, h + 1f, w), Jit(p.rock, 0.07f), false);
                            AddC(new Vector3(x, gy + h + 0.2f, z), new Vector3(w * 0.8f, 1.2f, w * 0.8f), Snow, false);
                        }
                    }
                    else
                    {
                        float h = R(3f, 9f), w = R(2f, 4f);
                        // p.wall is used when its alpha is above zero, otherwise p.rock.
                        AddC(new Vector3(x, gy + h * 0.5f - 0.5f, z), new Vector3(w, h + 1f, w * R(0.7f, 1.2f)), Jit(p.wall.a > 0f ? p.wall : p.rock, 0.07f), false);
                    }
                }
            if (BagTheme == 1) CopaBorder(p);
            else if (BagTheme == 4) KitchenBorder(p);
            else if (BagTheme == 3) FridgeBorder(p);

            // Each wall is 160 tall, centred at 70, so it spans from -10 to 150. Its length wc * 2
            // + 10 overlaps the neighbouring walls by 5 at each corner.
            float wallH = 160f, wc = MapHalf - 22f;
            AddCol(new Vector3(0f, wallH * 0.5f - 10f, wc), new Vector3(wc * 2f + 10f, wallH, 2f));
            AddCol(new Vector3(0f, wallH * 0.5f - 10f, -wc), new Vector3(wc * 2f + 10f, wallH, 2f));
            AddCol(new Vector3(wc, wallH * 0.5f - 10f, 0f), new Vector3(2f, wallH, wc * 2f + 10f));
            AddCol(new Vector3(-wc, wallH * 0.5f - 10f, 0f), new Vector3(2f, wallH, wc * 2f + 10f));
        }

        // ---- small ground details (grass, stones, glow strips), scaled by the vegetation setting ----
        void BuildDetails(Pal p)
        {
            // boxes is pointed at detail during the loop and set back after it, so anything added
            // to boxes meanwhile lands in detail instead.
            List<WorldGen.Box> saved = boxes;
            boxes = detail;
            int veg = GfxPrefs.Vegetation;
            // A Vegetation setting of zero gives a count of zero, and no details are placed.
            int count = AK(1100) * veg;
            // Details may land up to 4 units beyond PlayLim.
            float lim = PlayLim + 4f;
            for (int i = 0; i < count; i++)
            {
                float x = R(-lim, lim), z = R(-lim, lim);
                int t = TIdx(x, z);
                // 44 is bits 4, 8 and 32, and a tile with any of them gets no detail.
                if ((tF[t] & 44) != 0) continue;
                float gy = tH[t] * 0.5f;
                // only well inside a single tile
                if (TIdx(x + 0.35f, z) != t || TIdx(x - 0.35f, z) != t || TIdx(x, z + 0.35f) != t || TIdx(x, z - 0.35f) != t) continue;
                // When BagDetail returns true, it has handled this spot and the phase detail is
                // skipped.
                if (BagTheme >= 0 && BagDetail(x, gy, z, i, p)) continue;
                if (phase == 0)
                {
                    float h = R(0.15f, 0.45f);
                    // The index i picks variants: every ninth is accent coloured, and every 23rd
                    // passes true.
                    AddC(new Vector3(x, gy + h * 0.5f, z), new Vector3(R(0.15f, 0.3f), h, R(0.15f, 0.3f)), Jit(i % 9 == 0 ? p.accent : p.leaf1, 0.12f), i % 23 == 0);
                    if (stageLevel == 2 && i % 11 == 0)
                    {
                        float k = R(0.4f, 1f);
                        AddC(new Vector3(x + 0.3f, gy + k * 0.5f, z), new Vector3(0.14f, k, 0.14f), H(""), false);
                        AddC(new Vector3(x + 0.3f, gy + k + 0.08f, z), new Vector3(R(0.5f, 0.8f), 0.18f, R(0.5f, 0.8f)), p.accent, true);
                    }
                }
                else if (phase == 1)
                {
                    // Every third index gets a flat piece, and of the rest every fourth a stone.
                    // All other indices get nothing.
                    if (i % 3 == 0)
                        AddC(new Vector3(x, gy + 0.06f, z), new Vector3(R(0.5f, 0.66f), 0.12f, R(0.4f, 0.66f)), Jit(p.g2, 0.04f), false);
                    else if (i % 4 == 0)
                        AddC(new Vector3(x, gy + 0.12f, z), new Vector3(R(0.2f, 0.5f), 0.24f, R(0.2f, 0.5f)), Jit(p.rock, 0.1f), false);
                }
                else if (phase == 3)
                    AlpDetail(x, gy, z, i, p);
                else if (i % 4 == 0)
                    AddC(new Vector3(x, gy + 0.01f, z), new Vector3(R(0.3f, 0.66f), 0.04f, 0.18f), p.accent * 0.9f, true);
                else if (i % 3 == 0)
                    AddC(new Vector3(x, gy + 0.1f, z), new Vector3(R(0.3f, UltPerHit), 0.2f, R(0.3f, UltPerHit)), Jit(p.rock, 0.1f), false);
            }
            boxes = saved;
        }

        void ResetCorruption()
        {
            // Pulses are cleared from the list here, but their GameObjects are not destroyed.
            cPulses.Clear();
            corruptDecorated = null;
            // riftT 9 delays the first rift 9 seconds of idle rift time after a boss becomes
            // active.
            pulseIdx = -1; riftT = 9f; riftAt = -1f; slamAt = -1f; riftTarget = null; bossTracked = false;
            voidMotes = null;
        }

        public void CorruptTick(float dt)
        {
            // Everything below, including pulse and mote updates, runs only in phase 2 with a map
            // present.
            if (!running || phase != 2 || mapRoot == null) return;
            CorruptVfx.Root = mapRoot;

            var b = boss;
            // Decoration waits until the boss has a model. corruptDecorated then stops it from
            // repeating for the same boss.
            if (b != null && b != corruptDecorated && b.model != null) { corruptDecorated = b; DecorateCorruptBoss(b); }

            if (b != null && b.IsAlive && bossCalled)
            {
                var bp = b.transform.position;
                // a puppet boss that jumped far: rift effect where it arrived
                if (bossTracked && b.puppet && (Combat.Flat(bp - bossLastPos).sqrMagnitude > 49f)) RiftArrive(bp);
                bossLastPos = bp;
                bossTracked = true;

                // pulse interval shortens with the stage level
                float interval = Mathf.Lerp(11f, 7f, stageLevel / 2f);
                // The first tick only records the current step. A pulse fires each time stageClock
                // crosses into a new step, so with an 11 second interval and tracking from 25 s,
                // the first pulse comes at 33 s.
                int step = Mathf.FloorToInt(stageClock / interval);
                if (pulseIdx < 0) pulseIdx = step;
                else if (step != pulseIdx) { pulseIdx = step; StartPulse(b); }

                // rifts only where the boss is simulated (host/local)
                if (!b.puppet && (!NetOn || NetHost)) UpdateBossRift(dt, b);
            }
            else { bossTracked = false; pulseIdx = -1; riftAt = -1f; slamAt = -1f; }

            UpdatePulses(dt);
            UpdateVoidMotes();
        }

        // boss decorated with the void look: aura light, rift, cracks and rune at its feet
        void DecorateCorruptBoss(Fighter b)
        {
            // The name lookup keeps a second light from being added. The light exists only at
            // PerfTier level 0 or below.
            if (PerfTier.Level <= 0 && b.transform.Find("AuraDoVazio") == null)
            {
                var ag = new GameObject("AuraDoVazio");
                ag.transform.SetParent(b.transform, false);
                ag.transform.localPosition = Vector3.up * 1.5f;
                var l = ag.AddComponent<Light>();
                l.type = LightType.Point; l.color = CorruptVfx.Purple; l.range = 9f; l.intensity = 1.4f;
                l.shadows = LightShadows.None; l.renderMode = LightRenderMode.ForceVertex;
            }
            CorruptVfx.IntroAt = Time.time;
            CorruptVfx.AttachBossLook(b, !b.puppet);
            // Effects are placed at ground height under the boss, not at its body height.
            var p = b.transform.position; p.y = GroundY(p.x, p.z);
            CorruptVfx.Rift(p + Vector3.up * 0.2f, 9f, 4f, 0.5f, 0.9f, 0.5f, CorruptVfx.Purple, true);
            CorruptVfx.Crack(p, 7f, CorruptVfx.Purple, 6f);
            CorruptVfx.Rune(p, 6f, CorruptVfx.Purple, PadReach, UltKillBoss, null, null);
            Fx.Flash(new Color(0.5f, 0.2f, 0.9f), 0.25f);
            Sfx.Play(Snd.Portal, 0.9f, UltPerHit, 0f);
        }

        // ---- void pulses ----
        void StartPulse(Fighter b)
        {
            var p = b.transform.position; p.y = GroundY(p.x, p.z);
            CorruptVfx.Rune(p, Mathf.Max(3f, b.bodyRadius * ReviveRange), CorruptVfx.Purple, PulseDelay, CopaSea, null, null);
            if (b.model != null) CorruptVfx.Charge(b.model.head, CorruptVfx.Purple, PulseDelay, 0.7f);
            // Only the centre is set. The pulse's ring starts after PulseDelay in UpdatePulses.
            cPulses.Add(new CPulse { p = p });
        }

        // expanding ring: hits the local player once when the ring passes over him on the ground
        void UpdatePulses(float dt)
        {
            // Walking backward lets RemoveAt drop finished pulses without skipping the next one.
            for (int i = cPulses.Count - 1; i >= 0; i--)
            {
                var P = cPulses[i];
                P.t += dt;
                if (P.t < PulseDelay) continue;
                // The ring radius starts at 1.5 once PulseDelay has passed and grows at PulseSpeed
                // units per second.
                float r = 1.5f + (P.t - PulseDelay) * PulseSpeed;

                // The ring object, shockwave, crack and sound are made only on the first update
                // past the delay.
                if (P.go == null)
                {
                    P.go = new GameObject("PulsoDoVazio"); P.go.transform.SetParent(mapRoot, false);
                    P.fx = P.go.AddComponent<VoidPulseFx>(); P.fx.Init(CorruptVfx.Purple);
                    Fx.Shockwave(P.p, 3f, CorruptVfx.Purple, 1.2f);
                    CorruptVfx.Crack(P.p, 4f, CorruptVfx.Purple, 3f);
                    Sfx.Play(Snd.UltBoom, UltPerHit, 0.65f, 0f);
                }
                if (P.fx != null) P.fx.Set(P.p + Vector3.up * 0.25f, r, dt);
                if (!P.hit && player != null && player.IsAlive && st != St.Ghost && st != St.Dead)
                {
                    var toMe = player.transform.position;
                    float gy = GroundY(toMe.x, toMe.z);
                    // A hit needs the player within the ring's band of 0.85 plus a body-radius
                    // term, less than 0.9 above ground so a jump clears it, and ground within 3 of
                    // the pulse's height.
                    if (Mathf.Abs(Combat.Flat(toMe - P.p).magnitude - r) < 0.85f + player.bodyRadius * UltPerHit && toMe.y < gy + 0.9f && Mathf.Abs(gy - P.p.y) < 3f)
                    {
                        P.hit = true;
                        // Push is outward from the centre, or opposite the player's facing if the
                        // player stands on the centre.
                        var push = Combat.Flat(toMe - P.p); push = push.sqrMagnitude > 0.01f ? push.normalized : -player.facing;
                        // Damage is 12 percent of max HP plus AuraMovePerTier per stage level.
                        // P.hit limits it to once per pulse.
                        player.TakeHit(new HitInfo { damage = player.maxHp * (0.12f + AuraMovePerTier * stageLevel), stun = 0.25f,
                            fxColor = CorruptVfx.Purple, knockback = push * 9f, heavy = true });
                    }
                }
                // The pulse and its object are removed once the radius passes PulseMax.
                if (r > PulseMax) { if (P.go != null) Destroy(P.go); cPulses.RemoveAt(i); }
            }
        }

        // ---- RIFT: the boss opens a rift behind the nearest hero, teleports there and slams ----
        void UpdateBossRift(float dt, Fighter b)
        {
            // Idle state: no rift is pending and no slam is pending. The cooldown counts down only
            // here, and it waits while the boss is Busy.
            if (riftAt < 0f && slamAt < 0f)
            {
                riftT -= dt;
                if (riftT > 0f || b.Busy) return;
                // The next cooldown is 14 seconds at stageLevel 0, falling to 9 at stageLevel 2.
                riftT = Mathf.Lerp(14f, 9f, stageLevel / 2f);
                float d;
                var t = NearestHero(b.transform.position, out d);
                // With no hero, or the nearest closer than 7, a new try comes in 3 seconds.
                if (t == null || d < 7f) { riftT = 3f; return; } // nobody far enough: retry soon
                var tp = t.transform.position;
                var back = Combat.Flat(t.facing);
                back = back.sqrMagnitude > 0.01f ? back.normalized : Vector3.forward;
                // lands behind the target
                var dest = tp - back * (3.5f + b.bodyRadius * 0.5f);
                if (!Walkable(dest.x, dest.z)) dest = WalkableNear(tp, 3f);
                dest.y = GroundY(dest.x, dest.z);
                riftDest = dest;
                riftTarget = t;
                // The rift stays open 0.9 seconds before the teleport.
                riftAt = Time.time + 0.9f;
                CorruptVfx.Rift(dest, BossIntroDur + b.bodyRadius * 2f, UltHitRefill + b.bodyRadius, 0.45f, 0.7f, 0.5f, CorruptVfx.Purple, true);
                CorruptVfx.Rune(dest, 4.6f, CorruptVfx.Purple, 1.7f, 40f, null, null);
                Sfx.Play(Snd.Portal, 0.8f, 0.8f, 0f);
                return;
            }
            if (riftAt > 0f)
            {
                if (Time.time < riftAt) return;
                // Setting riftAt to -1 passes the machine to the slam wait that slamAt starts
                // below.
                riftAt = -1f;
                Fx.Warp(b.transform.position, CorruptVfx.Purple, false);
                b.Teleport(riftDest + Vector3.up * 0.3f);
                // bossLastPos moves to the arrival point along with the boss.
                bossLastPos = b.transform.position;
                if (riftTarget != null)
                {
                    var aim = Combat.Flat(riftTarget.transform.position - riftDest);
                    if (aim.sqrMagnitude > 0.01f) b.facing = aim.normalized;
                }
                // The telegraph lasts 0.75 seconds, the same as the delay to the slam.
                Telegraph.Circle(riftDest, CamDistMin, 0.75f, CorruptVfx.Purple, null);
                slamAt = Time.time + 0.75f;
                return;
            }
            if (Time.time >= slamAt)
            {
                slamAt = -1f;
                // Damage is monsterDef.dmg, or 30 without a definition, times DmgOut times 1.3,
                // dealt over radius CamDistMin around the landing point.
                float dmg = (b.monsterDef != null ? b.monsterDef.dmg : 30f) * b.DmgOut * 1.3f;
                Combat.Radial(b, riftDest, CamDistMin, new HitInfo { damage = dmg, stun = 0.35f, fxColor = CorruptVfx.Purple, heavy = true }, 10f, null);
                SlamFx(riftDest);
            }
        }
    }
}
