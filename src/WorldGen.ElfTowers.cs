/*
 * Places the larger structures of a two-level city as stacks of coloured Cube blocks: towers,
 * pavilions, an arcade along the lip, bridges across the gorge, paths, a stair, and whole
 * districts. Most placers map local coordinates to the world through ElfP and sample Ground to
 * seat a buried foundation. They stack blocks whose y is the bottom face, so each piece starts
 * where the one below ends. Afterwards they register a footprint through ElfKeepRect or ElfKeepL,
 * and many placers begin with an ElfKept test that skips a spot it reports. The shared cubeBottoms
 * flag is switched on only around deck and floor slabs and is restored each time. Bridges and
 * stairs also append their ends with outward directions when elfSolidOn is set.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        // A cross-shaped turret with trim bands and a stepped slate cap.
        private void ElfTurret(float x, float y, float z, float r, float h)
        {
            // Two crossed slabs (2r by 1.3r and 1.3r by 2r) give the plan a plus shape rather than
            // a plain square.
            Cube(x, y, z, r * 2f, h, r * 1.3f, EStone, true, false, false);
            Cube(x, y, z, r * 1.3f, h, r * 2f, EStone, true, false, false);
            // Trim bands go every 4 units while below h, so h = 10 gives bands at 4 and 8 and h =
            // 4 gives none.
            for (float band = 4f; band < h; band += 4f)
            {
                Cube(x, y + band, z, r * 2f + 0.2f, 0.25f, r * 2f + 0.2f, ETrim, false, false, false);
            }
            for (int i = 0; i < 7; i++)
            {
                // Width shrinks by r·2.2/8 per layer, from 1.925r at i = 0 to 0.275r at i = 6.
                // Seven 0.8-tall layers end at h + 5.6, exactly where the finial below starts.
                float w = r * 2.2f * (1f - (i + 1f) / 8f);
                // Each higher layer is lerped 0.02 further toward black, so the top layer is 12%
                // darker.
                Cube(x, y + h + i * 0.8f, z, w, 0.8f, w, Color.Lerp(ESlate, Color.black, i * 0.02f), false, false, false);
            }
            Cube(x, y + h + 5.6f, z, 0.2f, 2f, 0.2f, EGold, false, false, false);
        }

        // A tall tower: square base, lit shaft, an open lantern deck and a tapering spire.
        private void ElfSpireTower(float lx, float lz)
        {
            Vector2 p = ElfP(lx, lz);
            float x = p.x;
            float z = p.y;
            if (ElfKept(x, z))
            {
                return;
            }
            // Taking the highest of three samples (two diagonal corners and the centre) keeps the
            // base from floating where the slope rises. The foundation below reaches 5 units down
            // to cover the lower side.
            float ground = Mathf.Max(Ground(x - 4f, z - 4f), Ground(x + 4f, z + 4f), Ground(x, z));
            // Stacking treats Cube's y as the bottom face. This block runs from ground − 5 up to
            // ground + 0.6, which is baseY.
            Cube(x, ground - 5f, z, 10f, 5.6f, 10f, EStoneD, true, false, false);
            float baseY = ground + 0.6f;
            Cube(x, baseY, z, 7f, 11f, 7f, EStone, true, false, false);
            foreach (float sx in new[] { -1f, 1f })
            {
                foreach (float sz in new[] { -1f, 1f })
                {
                    // Corner pilasters sit on the 7-wide base's edges at ±3.5 and stand one unit
                    // taller than the 11-unit base.
                    Cube(x + sx * 3.5f, baseY, z + sz * 3.5f, 1f, 12f, 1f, ETrim, true, false, false);
                }
            }
            // The door panels sit at z − 3.56, just outside the base's front face at −3.5.
            Cube(x, baseY, z - 3.56f, 2f, 3.4f, 0.14f, EWoodD, false, false, false);
            Cube(x, baseY + 3.4f, z - 3.56f, 1.2f, 0.6f, 0.14f, EWoodD, false, false, false);
            Cube(x, baseY + 11f, z, 7.6f, 0.6f, 7.6f, ETrim, false, false, false);

            float shaftR = 2.5f;
            // The shaft starts on top of the 0.6-thick cornice laid at baseY + 11.
            float shaftY = baseY + 11.6f;
            float shaftH = 24f;
            // Two crossed slabs plus a 4.25-square core form a stepped cross-section. The arm ends
            // lie at ±shaftR = ±2.5.
            Cube(x, shaftY, z, shaftR * 2f, shaftH, shaftR * 1.2f, EStone, true, false, false);
            Cube(x, shaftY, z, shaftR * 1.2f, shaftH, shaftR * 2f, EStone, true, false, false);
            Cube(x, shaftY, z, shaftR * 1.7f, shaftH, shaftR * 1.7f, EStone2, true, false, false);
            // Bands fall at 4, 9, 14 and 19 above shaftY, which gives four rings. Each ring is
            // paired with four windows one unit higher, placed 0.03 outside the arm ends so they
            // do not sit on the stone faces.
            for (float band = 4f; band < shaftH; band += 5f)
            {
                Cube(x, shaftY + band, z, shaftR * 2f + 0.3f, 0.3f, shaftR * 2f + 0.3f, ETrim, false, false, false);
                Cube(x, shaftY + band + 1f, z - shaftR - 0.03f, 0.5f, 2.4f, 0.12f, EWin, false, true, true);
                Cube(x, shaftY + band + 1f, z + shaftR + 0.03f, 0.5f, 2.4f, 0.12f, EWin, false, true, true);
                Cube(x - shaftR - 0.03f, shaftY + band + 1f, z, 0.12f, 2.4f, 0.5f, EWin, false, true, true);
                Cube(x + shaftR + 0.03f, shaftY + band + 1f, z, 0.12f, 2.4f, 0.5f, EWin, false, true, true);
            }

            float deckY = shaftY + shaftH;
            // cubeBottoms is saved, forced on for the deck slab only, and restored, so every later
            // cube uses the caller's setting again.
            bool oldBottoms = cubeBottoms;
            cubeBottoms = true;
            Cube(x, deckY, z, 8f, 0.5f, 8f, ETrim, true, false, false);
            cubeBottoms = oldBottoms;
            foreach (float sx in new[] { -1f, 1f })
            {
                foreach (float sz in new[] { -1f, 1f })
                {
                    // The four 4.5-tall posts run from the deck top at deckY + 0.5 up to deckY +
                    // 5, where the roof slab rests.
                    Cube(x + sx * 2.6f, deckY + 0.5f, z + sz * 2.6f, 0.8f, 4.5f, 0.8f, EStone, true, false, false);
                }
            }
            for (int side = 0; side < 4; side++)
            {
                // Sides step by 90°. cos and sin pick the face (+x, +z, −x, −z), and the sin·t and
                // cos·t terms run the arch along that face.
                float angle = side * Mathf.PI * 0.5f;
                float cos = Mathf.Cos(angle);
                float sin = Mathf.Sin(angle);
                // The 1.01 bound lets float rounding still include t = 1, giving five blocks at t
                // = −1, −0.5, 0, 0.5 and 1. Their height 3.6 + (1 − |t|)·0.8 peaks at 4.4 in the
                // middle.
                for (float t = -1f; t <= 1.01f; t += 0.5f)
                {
                    Cube(x + cos * 2.6f + sin * t * 2.2f, deckY + 3.6f + (1f - Mathf.Abs(t)) * 0.8f, z + sin * 2.6f + cos * t * 2.2f, 1f, 0.4f, 1f, EGold, false, false, false);
                }
            }
            Cube(x, deckY + 0.5f, z, 1f, 1.2f, 1f, ELamp, false, true, true);
            Cube(x, deckY + 5f, z, 7f, 0.5f, 7f, ETrim, false, false, false);

            float spireY = deckY + 5.5f;
            int layers = 22;
            for (int i = 0; i < layers; i++)
            {
                float t = (float)i / layers;
                // The sine term makes the spire swell before it tapers, and (1 − 0.55t) narrows it
                // overall. Width goes from about 2.0 at i = 0 to about 3.5 near i = 10 (where the
                // sine is 1) and about 0.52 at i = 21. The 0.3 floor below caps the thinnest
                // layer.
                float w = 4.6f * Mathf.Pow(Mathf.Max(0f, Mathf.Sin(Mathf.PI * (0.1f + 0.9f * t))), 0.7f) * (1f - 0.55f * t);
                w = Mathf.Max(0.3f, w);
                // The colour cycle repeats every four layers: stone, trim, stone, gold.
                Cube(x, spireY + i * 0.75f, z, w, 0.75f, w * 0.85f, i % 4 == 3 ? EGold : i % 2 == 0 ? EStone : ETrim, false, false, false);
            }
            // The needle starts at the spire top, 22 × 0.75 = 16.5 above spireY, and the lamp sits
            // on its 4-unit tip.
            Cube(x, spireY + layers * 0.75f, z, 0.2f, 4f, 0.2f, EGold, false, false, false);
            Cube(x, spireY + layers * 0.75f + 4f, z, 0.5f, 0.5f, 0.5f, ELamp, false, true, false);
            ElfVine(x + 3.7f, baseY, z - 2f, 10f);
            // The registered square reaches 7 each way, covering the 10-wide foundation with a
            // margin.
            ElfKeepRect(x - 7f, z - 7f, x + 7f, z + 7f);
        }

        // A slimmer tower with an open deck, a lamp and a small domed cupola.
        private void ElfCupolaTower(float lx, float lz)
        {
            Vector2 p = ElfP(lx, lz);
            float x = p.x;
            float z = p.y;
            if (ElfKept(x, z))
            {
                return;
            }
            // As with the spire tower, the highest of three samples sets the ground. Here the
            // corners sampled are only ±3, matching the smaller 8-wide foundation.
            float ground = Mathf.Max(Ground(x - 3f, z - 3f), Ground(x + 3f, z + 3f), Ground(x, z));
            Cube(x, ground - 5f, z, 8f, 5.6f, 8f, EStoneD, true, false, false);
            float baseY = ground + 0.6f;
            float bodyH = 18f;
            Cube(x, baseY, z, 5.6f, bodyH, 5.6f, EStone, true, false, false);
            // Bands fall at 4.5, 9 and 13.5, which gives three rings. Each ring has windows 3
            // units below it on the −z, −x and +x faces only. The windows sit at ±2.83, just
            // outside the 5.6-wide body.
            for (float band = 4.5f; band < bodyH; band += 4.5f)
            {
                Cube(x, baseY + band, z, 6f, 0.3f, 6f, ETrim, false, false, false);
                Cube(x, baseY + band - 3f, z - 2.83f, 0.8f, 2.2f, 0.12f, EWin, false, true, true);
                Cube(x - 2.83f, baseY + band - 3f, z, 0.12f, 2.2f, 0.8f, EWin, false, true, true);
                Cube(x + 2.83f, baseY + band - 3f, z, 0.12f, 2.2f, 0.8f, EWin, false, true, true);
            }
            float deckY = baseY + bodyH;
            bool oldBottoms = cubeBottoms;
            cubeBottoms = true;
            // The deck slab gets bottom faces while the cubeBottoms flag is forced on. The
            // caller's value is restored right after.
            Cube(x, deckY, z, 7f, 0.4f, 7f, ETrim, true, false, false);
            cubeBottoms = oldBottoms;
            foreach (float sx in new[] { -1f, 1f })
            {
                foreach (float sz in new[] { -1f, 1f })
                {
                    Cube(x + sx * 2.4f, deckY + 0.4f, z + sz * 2.4f, 1f, 4f, 1f, EStone2, true, false, false);
                }
            }
            Cube(x, deckY + 0.4f, z, 0.9f, 1f, 0.9f, ELamp, false, true, true);
            Cube(x, deckY + 4.4f, z, 6.6f, 0.5f, 6.6f, ETrim, false, false, false);
            // The two crossed blocks form the cupola's base, 1.2 tall, so the dome layers start at
            // deckY + 6.1.
            Cube(x, deckY + 4.9f, z, 5.6f, 1.2f, 3.4f, EStone, true, false, false);
            Cube(x, deckY + 4.9f, z, 3.4f, 1.2f, 5.6f, EStone, true, false, false);
            for (int i = 0; i < 7; i++)
            {
                float t = (i + 1f) / 8f;
                // Widths follow a quarter circle of radius 5.8: t = 0.125 gives 5.75 and t = 0.875
                // gives about 2.81. Seven 0.55-tall layers end near deckY + 10, where the gold
                // ball sits.
                float w = 5.8f * Mathf.Sqrt(1f - t * t);
                // Each layer is lerped 3% further toward white. Indexing ERoofs[1] requires that
                // array to hold at least two colours.
                Cube(x, deckY + 6.1f + i * 0.55f, z, w, 0.55f, w, Color.Lerp(ERoofs[1], Color.white, i * 0.03f), false, false, false);
            }
            Cube(x, deckY + 10f, z, 0.9f, 0.9f, 0.9f, EGold, false, false, false);
            Cube(x, deckY + 10.9f, z, 0.2f, 1.8f, 0.2f, EGold, false, false, false);
            ElfKeepRect(x - 6f, z - 6f, x + 6f, z + 6f);
        }

        // An open pavilion of eight posts under a ribbed lattice dome; only on level ground.
        private void ElfLatticeDome(float lx, float lz, float r)
        {
            Vector2 p = ElfP(lx, lz);
            float x = p.x;
            float z = p.y;
            if (ElfKept(x, z))
            {
                return;
            }
            float ground = Ground(x, z);
            // Flatness is judged only from the two diagonal corners at ±r. If either differs from
            // the centre by more than 1.5, nothing is built.
            if (Mathf.Abs(Ground(x + r, z + r) - ground) > 1.5f || Mathf.Abs(Ground(x - r, z - r) - ground) > 1.5f)
            {
                return;
            }
            Cube(x, ground - 3f, z, r * 2f + 2f, 3.6f, r * 2f + 2f, EStoneD, true, false, false);
            // The paved floor is 0.6 wider than the 2r ring of posts. It shares its base height
            // with the posts, which also stand at floorY.
            Cube(x, ground + 0.6f, z, r * 2f + 0.6f, 0.15f, r * 2f + 0.6f, EPath, false, false, false);
            float floorY = ground + 0.6f;
            float postH = 3.4f;
            for (int i = 0; i < 8; i++)
            {
                // The eight posts sit 45° apart on radius r.
                float angle = i * Mathf.PI / 4f;
                float cos = Mathf.Cos(angle);
                float sin = Mathf.Sin(angle);
                Cube(x + cos * r, floorY, z + sin * r, 0.45f, postH, 0.45f, EStone, true, false, false);
                // Each rib is a quarter ellipse of 13 blocks. Over arc 0..π/2 its horizontal
                // radius shrinks as r·cos(arc) and its height above the post tops grows to 1.15r.
                // All eight ribs meet at the centre at j = 12. Blocks at j = 0, 3, 6, 9 and 12 are
                // gold.
                for (int j = 0; j <= 12; j++)
                {
                    float arc = j / 12f * Mathf.PI * 0.5f;
                    float ribR = r * Mathf.Cos(arc);
                    Cube(x + cos * ribR, floorY + postH + r * 1.15f * Mathf.Sin(arc), z + sin * ribR, 0.35f, 0.5f, 0.35f, j % 3 == 0 ? EGold : ETrim, false, false, false);
                }
            }
            // Rings sit at the rib heights for arcs of 0, 0.4 and 0.85 radians.
            foreach (float arc in new[] { 0f, 0.4f, 0.85f })
            {
                float ringR = r * Mathf.Cos(arc);
                float ringY = floorY + postH + r * 1.15f * Mathf.Sin(arc);
                // About five blocks are placed per unit of ring radius, with at least 8. For r = 4
                // this gives 20, 18 and 13 blocks.
                int count = Mathf.Max(8, Mathf.RoundToInt(ringR * 5f));
                for (int i = 0; i < count; i++)
                {
                    float t = i * Mathf.PI * 2f / count;
                    Cube(x + Mathf.Cos(t) * ringR, ringY, z + Mathf.Sin(t) * ringR, 0.3f, 0.25f, 0.3f, EGold, false, false, false);
                }
            }
            Cube(x, floorY + postH + r * 1.15f, z, 0.25f, 1.8f, 0.25f, EGold, false, false, false);
            // The lamp hangs 1.2 below the apex, under the finial.
            Cube(x, floorY + postH + r * 1.15f - 1.2f, z, 0.7f, 0.7f, 0.7f, ELamp, false, true, true);
            Cube(x, floorY, z, r, 0.5f, 0.9f, EWood, true, false, false);
            for (int i = 0; i < 8; i += 2)
            {
                // Only the even-numbered posts (0, 2, 4, 6) get a vine, set 0.3 outside the post
                // ring.
                ElfVine(x + Mathf.Cos(i * Mathf.PI / 4f) * (r + 0.3f), floorY, z + Mathf.Sin(i * Mathf.PI / 4f) * (r + 0.3f), postH);
            }
            ElfKeepRect(x - r - 3f, z - r - 3f, x + r + 3f, z + r + 3f);
        }

        // A raised arcade along the lip: deck on piers, arches, colonnade and end ramps.
        // Returns the centre of the deck.
        private Vector3 ElfArcade(float lx0, float lx1, float lzLip)
        {
            // The deck stands 2.25 above the upper level. The span runs from 4 in front of the lip
            // to 9 behind it, so the depth is 13 and zMid is lzLip − 2.5.
            float top = ElfTop;
            float deckY = top + 2.25f;
            float zFront = lzLip + 4f;
            float zBack = lzLip - 9f;
            float zMid = (zFront + zBack) * 0.5f;
            float depth = zFront - zBack;

            bool oldBottoms = cubeBottoms;
            cubeBottoms = true;
            // Deck pieces are 2.05 wide on a 2-unit step, so neighbours overlap slightly. Colour
            // alternates by the parity of round(lx / 2); for example, lx = −104 gives slab −52,
            // which is even, so it gets EStone. cubeBottoms is on so the underside is drawn.
            for (float lx = lx0; lx < lx1; lx += 2f)
            {
                Vector2 p = ElfP(lx + 1f, zMid);
                int slab = Mathf.RoundToInt(lx / 2f);
                Cube(p.x, deckY - 0.6f, p.y, 2.05f, 0.6f, depth, (slab & 1) == 0 ? EStone : EStone2, true, false, false);
                // The second course is 1.4 narrower and ends at deckY − 1.2. The piers and arches
                // below measure up to that height.
                Cube(p.x, deckY - 1.2f, p.y, 2.05f, 0.6f, depth - 1.4f, EStoneD, true, false, false);
                Vector2 rail = ElfP(lx + 1f, zBack + 0.3f);
                Cube(rail.x, deckY, rail.y, 2.05f, 1f, 0.3f, EStone2, true, false, false);
                Cube(rail.x, deckY + 1f, rail.y, 2.05f, 0.18f, 0.4f, EGold, false, false, false);
            }
            cubeBottoms = oldBottoms;

            // The interior piers stand at fixed local x values 16 apart, between the given ends.
            // The list is expected to ascend. If a pair is out of order, its arch loop below sees
            // to < from and draws nothing.
            float[] piers = { lx0, -104f, -88f, -72f, -56f, lx1 };
            foreach (float lx in piers)
            {
                Vector2 p = ElfP(lx, zBack + 1.2f);
                float g = Ground(p.x, p.y);
                // Each shaft runs from one unit below the sampled ground up to the deck underside
                // at deckY − 1.2.
                Cube(p.x, g - 1f, p.y, 2.6f, deckY - 1.2f - g + 1f, 2.6f, EStone, true, false, false);
                Cube(p.x, g - 1f, p.y, 3.6f, 3f, 3.6f, EStoneD, true, false, false);
                // Trim rings start 10 above the ground and repeat every 12 while below deckY − 4,
                // so short piers get none.
                for (float y = g + 10f; y < deckY - 4f; y += 12f)
                {
                    Cube(p.x, y, p.y, 3f, 0.5f, 3f, ETrim, false, false, false);
                }
                Cube(p.x, deckY - 2.2f, p.y, 3.4f, 1f, 3.4f, ETrim, false, false, false);
                // The hash parity puts vines on roughly half of the piers, always the same ones
                // for the same lx.
                if (ElfH(lx, 3f, 51) % 2 == 0)
                {
                    ElfVine(p.x + 1.4f, deckY - 14f, p.y, 12f);
                }
                Vector2 front = ElfP(lx, zFront - 1.2f);
                float frontG = Ground(front.x, front.y);
                // A front pier is added only where the ground there is within 1 of the upper
                // level. Over the drop the deck stays unsupported in front.
                if (frontG > top - 1f)
                {
                    Cube(front.x, frontG - 1f, front.y, 2.2f, deckY - 1.2f - frontG + 1f, 2.2f, EStone2, true, false, false);
                }
            }

            for (int i = 0; i + 1 < piers.Length; i++)
            {
                // Arch openings begin 1.3 from each pier centre, which is the half-width of the
                // 2.6 pier shaft.
                float from = piers[i] + 1.3f;
                float to = piers[i + 1] - 1.3f;
                float mid = (from + to) * 0.5f;
                float half = (to - from) * 0.5f;
                for (float lx = from; lx < to; lx += 0.8f)
                {
                    float t = (lx - mid) / half;
                    // The spandrel depth grows as |t|^2.5 toward the piers, reaching 6 at |t| = 1.
                    // At |t| = 0.5 it is about 1.06. Below |t| ≈ 0.3 it stays under 0.3 and is
                    // skipped, leaving the crown open up to the deck.
                    float drop = 6f * Mathf.Pow(Mathf.Abs(t), 2.5f);
                    if (drop < 0.3f)
                    {
                        continue;
                    }
                    Vector2 p = ElfP(lx + 0.4f, zBack + 1.2f);
                    Cube(p.x, deckY - 1.2f - drop, p.y, 0.85f, drop, 1.6f, EStone2, false, false, false);
                }
            }

            // Columns stand every 8 units from lx0 along both rails. The +0.01 lets lx1 itself get
            // a column when the length is a multiple of 8.
            for (float lx = lx0; lx <= lx1 + 0.01f; lx += 8f)
            {
                foreach (float lz in new[] { zBack + 0.9f, zFront - 0.9f })
                {
                    Vector2 p = ElfP(lx, lz);
                    Cube(p.x, deckY, p.y, 0.5f, 4.4f, 0.5f, EStone, true, false, false);
                    Cube(p.x, deckY + 4.4f, p.y, 0.8f, 0.3f, 0.8f, EGold, false, false, false);
                    // A gold arch is drawn only toward a next column that exists. It has 13 blocks
                    // spanning lx + 4 ± 3.7, rising from 2.9 to 4.5 above the deck at its middle.
                    if (lx + 8f <= lx1 + 0.01f)
                    {
                        for (float t = -1f; t <= 1.01f; t += 1f / 6f)
                        {
                            Vector2 q = ElfP(lx + 4f + t * 3.7f, lz);
                            float y = deckY + 2.9f + 1.6f * (1f - Mathf.Pow(Mathf.Abs(t), 1.5f));
                            Cube(q.x, y, q.y, 0.7f, 0.3f, 0.25f, EGold, false, false, false);
                        }
                    }
                    // Only the back-row pass (lz < zMid) draws the cross arch, so each column pair
                    // is bridged once. Its 17 blocks follow a half ellipse 1.8 high over the deck
                    // depth. The Max(0) keeps the square root valid when rounding pushes t past 1.
                    if (lz < zMid)
                    {
                        for (float t = -1f; t <= 1.01f; t += 0.125f)
                        {
                            Vector2 q = ElfP(lx, zMid + t * (depth * 0.5f - 0.9f));
                            Cube(q.x, deckY + 4.6f + 1.8f * Mathf.Sqrt(Mathf.Max(0f, 1f - t * t)), q.y, 0.3f, 0.3f, 0.9f, ETrim, false, false, false);
                        }
                    }
                }
            }
            foreach (float lz in new[] { zBack + 0.9f, zFront - 0.9f })
            {
                Vector2 p = ElfP((lx0 + lx1) * 0.5f, lz);
                Cube(p.x, deckY + 4.7f, p.y, lx1 - lx0 + 0.6f, 0.25f, 0.3f, ETrim, false, false, false);
            }

            foreach (float side in new[] { -1f, 1f })
            {
                // Each end gets a ramp of nine 0.5-deep steps leading outward. Step heights go
                // from 3.0 down to 1.0, so the tops fall from top + 2 to top in 0.25 stages.
                float endX = side < 0f ? lx0 : lx1;
                for (int i = 0; i < 9; i++)
                {
                    Vector2 p = ElfP(endX + side * (i * 0.5f + 0.25f), zMid + 2f);
                    // Ramp steps over ground more than 1 below the upper level are skipped, so a
                    // ramp never hangs over the drop.
                    if (Ground(p.x, p.y) < top - 1f)
                    {
                        continue;
                    }
                    Cube(p.x, top - 1f, p.y, 0.5f, 3.25f - (i + 1) * 0.25f, 5f, i % 2 == 0 ? EStone : EStone2, true, false, false);
                }
            }
            for (float lx = lx0 + 4f; lx < lx1; lx += 16f)
            {
                Vector2 p = ElfP(lx, zFront - 0.9f);
                ElfLantern(p.x, deckY, p.y);
            }
            ElfKeepL(lx0 - 6f, zBack - 2f, lx1 + 6f, zFront + 2f);
            Vector2 centre = ElfP((lx0 + lx1) * 0.5f, zMid);
            // The returned point is the deck's centre, lifted 0.6 above the deck height.
            return new Vector3(centre.x, deckY + 0.6f, centre.y);
        }

        // A humped bridge across the gorge from c, running along x or z until both ends meet
        // the upper ground. Grand bridges stand on one great arch, others on piers.
        // Returns the middle of the deck; la and lb are its ends.
        private Vector3 ElfBridgeAcross(Vector2 c, bool alongX, bool grand, out Vector2 la, out Vector2 lb)
        {
            float len;
            float humpH;
            float top = ElfTop;
            Vector2 dir = alongX ? new Vector2(1f, 0f) : new Vector2(0f, 1f);

            // End walks outward from c one unit at a time, for at most 320 units, until the raw
            // height reaches within 0.6 of the upper level. It then adds 5 more units so the end
            // lands on firm ground. If no such ground is found, it falls back to 60 units from c.
            Vector2 End(float sign)
            {
                for (float step = 0f; step < 320f; step++)
                {
                    Vector2 pos = c + dir * step * sign;
                    Vector2 world = ElfP(pos.x, pos.y);
                    if (RawHeight(world.x, world.y) >= top - 0.6f)
                    {
                        return pos + dir * sign * 5f;
                    }
                }
                return c + dir * sign * 60f;
            }

            // Hump is 0 at both ends and humpH at mid-span. For len = 40 and dist = 10 it gives
            // sin(π/4)·1.6 ≈ 1.13. It reads len and humpH, so both must be set before the first
            // call.
            float Hump(float dist)
            {
                return Mathf.Sin(Mathf.Clamp01(dist / len) * Mathf.PI) * humpH;
            }

            la = End(-1f);
            lb = End(1f);
            // lb lies on the + side of c and la on the − side, so this dot product is the positive
            // span length.
            len = Vector2.Dot(lb - la, dir);
            humpH = grand ? 2.5f : 1.6f;

            for (float s = 0f; s < len; s += 2f)
            {
                // Each 2-long piece is centred at s + 1, and its height follows the hump at that
                // point.
                Vector2 along = la + dir * (s + 1f);
                Vector2 p = ElfP(along.x, along.y);
                float y = top + Hump(s + 1f);
                int slab = Mathf.RoundToInt(s / 2f);
                bool oldBottoms = cubeBottoms;
                cubeBottoms = true;
                if (alongX)
                {
                    // Deck pieces are 5 across and 2.05 along the span, swapping axes when the
                    // bridge runs along z. The under-course is narrowed to 4.2.
                    Cube(p.x, y - 0.35f, p.y, 2.05f, 0.6f, 5f, (slab & 1) == 0 ? EStone : EStone2, true, false, false);
                    Cube(p.x, y - 1.4f, p.y, 2.05f, 1.05f, 4.2f, EStoneD, true, false, false);
                }
                else
                {
                    Cube(p.x, y - 0.35f, p.y, 5f, 0.6f, 2.05f, (slab & 1) == 0 ? EStone : EStone2, true, false, false);
                    Cube(p.x, y - 1.4f, p.y, 4.2f, 1.05f, 2.05f, EStoneD, true, false, false);
                }
                cubeBottoms = oldBottoms;
                foreach (float side in new[] { -1f, 1f })
                {
                    // The parapets sit at ±2.35, inside the deck's 2.5 half-width. Only the offset
                    // across the span is non-zero.
                    float ox = alongX ? 0f : side * 2.35f;
                    float oz = alongX ? side * 2.35f : 0f;
                    if (alongX)
                    {
                        Cube(p.x, y + 0.25f, p.y + oz, 2.05f, 0.95f, 0.3f, EStone2, true, false, false);
                    }
                    else
                    {
                        Cube(p.x + ox, y + 0.25f, p.y, 0.3f, 0.95f, 2.05f, EStone2, true, false, false);
                    }
                    if (alongX)
                    {
                        Cube(p.x, y + 1.2f, p.y + oz, 2.05f, 0.18f, 0.4f, EGold, false, false, false);
                    }
                    else
                    {
                        Cube(p.x + ox, y + 1.2f, p.y, 0.4f, 0.18f, 2.05f, EGold, false, false, false);
                    }
                    // Lanterns go on every seventh slab (slab % 7 == 3), on both sides, pulled in
                    // to 85% of the parapet offset.
                    if (slab % 7 == 3)
                    {
                        ElfLantern(p.x + ox * 0.85f, y + 0.25f, p.y + oz * 0.85f);
                    }
                }
            }

            // underY is the underside of the deck's lower course at hump 0. first and last undo
            // the 5-unit overrun End added, so supports start near where the ground fell away.
            float underY = top - 1.4f;
            float first = 5f;
            float last = len - 5f;
            if (grand)
            {
                // One arch spans first..last. Its rise is capped at 1.1 times the half-span and at
                // 42.
                float half = (last - first) * 0.5f;
                float mid = (first + last) * 0.5f;
                float rise = Mathf.Min(half * 1.1f, 42f);
                for (float s = 0f; s < len; s++)
                {
                    Vector2 along = la + dir * (s + 0.5f);
                    Vector2 p = ElfP(along.x, along.y);
                    float deck = underY + Hump(s + 0.5f);
                    // Dividing by half + 2 carries the arch 2 units past first and last. Where |t|
                    // ≥ 1, the loop instead fills solid down to the ground.
                    float t = (s + 0.5f - mid) / (half + 2f);
                    float g = Ground(p.x, p.y);
                    // Inside the arch the intrados follows an ellipse with a 1.5 crown. For len =
                    // 60 (half 25, rise 27.5) the bottom is deck − 1.5 at mid-span and about deck
                    // − 5.2 at t = 0.5.
                    float bottom = Mathf.Abs(t) >= 1f ? g - 1f : deck - rise * (1f - Mathf.Sqrt(1f - t * t)) - 1.5f;
                    // Outside the arch no fill is needed where the ground already comes within 0.5
                    // of the deck.
                    if (Mathf.Abs(t) >= 1f && g > deck - 0.5f)
                    {
                        continue;
                    }
                    if (deck - bottom < 0.4f)
                    {
                        continue;
                    }
                    if (alongX)
                    {
                        Cube(p.x, bottom, p.y, 1.05f, deck - bottom, 4.4f, Mathf.Abs(t) < 1f ? EStone2 : EStoneD, true, false, false);
                        if (Mathf.Abs(t) < 1f)
                        {
                            Cube(p.x, bottom - 1.6f, p.y, 1.05f, 1.6f, 4.8f, EStoneD, false, false, false);
                        }
                    }
                    else
                    {
                        Cube(p.x, bottom, p.y, 4.4f, deck - bottom, 1.05f, Mathf.Abs(t) < 1f ? EStone2 : EStoneD, true, false, false);
                        if (Mathf.Abs(t) < 1f)
                        {
                            Cube(p.x, bottom - 1.6f, p.y, 4.8f, 1.6f, 1.05f, EStoneD, false, false, false);
                        }
                    }
                    // A hash on world position puts vines under roughly one in nine arch columns,
                    // and never near the springing.
                    if (Mathf.Abs(t) < 0.95f && ElfH(p.x, p.y, 61) % 9 == 0)
                    {
                        ElfVine(p.x + (alongX ? 0f : 2.5f), bottom - 6f, p.y + (alongX ? 2.5f : 0f), 6f);
                    }
                }
            }
            else
            {
                // The span count aims at about 22 units per span, with a minimum of 2. For last −
                // first = 50 this gives 2 spans of 25 and piers at 5, 30 and 55.
                int spans = Mathf.Max(2, Mathf.RoundToInt((last - first) / 22f));
                float spanLen = (last - first) / spans;
                for (int i = 0; i <= spans; i++)
                {
                    float s = first + i * spanLen;
                    Vector2 along = la + dir * s;
                    Vector2 p = ElfP(along.x, along.y);
                    float g = Ground(p.x, p.y);
                    float deck = underY + Hump(s);
                    // A pier is built only where the ground lies more than 1 below the deck. It
                    // runs from one below the ground to the deck underside, with trim every 14
                    // starting 12 up.
                    if (g < deck - 1f)
                    {
                        Cube(p.x, g - 1f, p.y, 3f, deck - g + 1f, 3f, EStone, true, false, false);
                        Cube(p.x, g - 1f, p.y, 4.2f, 3.2f, 4.2f, EStoneD, true, false, false);
                        for (float y = g + 12f; y < deck - 3f; y += 14f)
                        {
                            Cube(p.x, y, p.y, 3.5f, 0.5f, 3.5f, ETrim, false, false, false);
                        }
                    }
                }
                for (int i = 0; i < spans; i++)
                {
                    float a0 = first + i * spanLen + 1.5f;
                    float a1 = first + (i + 1) * spanLen - 1.5f;
                    float mid = (a0 + a1) * 0.5f;
                    float half = (a1 - a0) * 0.5f;
                    for (float s = a0; s < a1; s++)
                    {
                        float t = (s + 0.5f - mid) / half;
                        // The arch face is a quarter circle scaled by min(7, 0.7·half), so with
                        // half = 11 the depth reaches 7 beside each pier. Depths under 0.25 are
                        // skipped, which leaves the middle open. The Max(0) protects the square
                        // root at |t| near 1.
                        float drop = (1f - Mathf.Sqrt(Mathf.Max(0f, 1f - t * t))) * Mathf.Min(7f, half * 0.7f);
                        if (drop < 0.25f)
                        {
                            continue;
                        }
                        Vector2 along = la + dir * (s + 0.5f);
                        Vector2 p = ElfP(along.x, along.y);
                        float deck = underY + Hump(s + 0.5f);
                        if (alongX)
                        {
                            Cube(p.x, deck - drop, p.y, 1.05f, drop, 3f, EStone2, false, false, false);
                        }
                        else
                        {
                            Cube(p.x, deck - drop, p.y, 3f, drop, 1.05f, EStone2, false, false, false);
                        }
                    }
                }
            }

            Vector2 worldA = ElfP(la.x, la.y);
            Vector2 worldB = ElfP(lb.x, lb.y);
            // The two end records hold the world position and the outward direction: −dir at la
            // and +dir at lb.
            if (elfSolidOn)
            {
                elfBridgeEnds.Add(new Vector4(worldA.x, worldA.y, -dir.x, -dir.y));
                elfBridgeEnds.Add(new Vector4(worldB.x, worldB.y, dir.x, dir.y));
            }
            ElfKeepRect(Mathf.Min(worldA.x, worldB.x) - 4f, Mathf.Min(worldA.y, worldB.y) - 4f, Mathf.Max(worldA.x, worldB.x) + 4f, Mathf.Max(worldA.y, worldB.y) + 4f);
            Vector2 centre = (la + lb) * 0.5f;
            Vector2 worldCentre = ElfP(centre.x, centre.y);
            // The returned height is one unit above the hump peak, not the deck surface.
            return new Vector3(worldCentre.x, top + humpH + 1f, worldCentre.y);
        }

        // A paved path from a to b on either city level, with lanterns along one side.
        private void ElfPath(Vector2 a, Vector2 b)
        {
            float len = (b - a).magnitude;
            // Paths shorter than one unit are dropped. This also keeps the division below away
            // from near-zero lengths.
            if (len < 1f)
            {
                return;
            }
            Vector2 dir = (b - a) / len;
            // side is dir turned 90° anticlockwise. Lanterns go on that side.
            Vector2 side = new Vector2(-dir.y, dir.x);
            ElfNoteRoad(ElfP(a.x, a.y), ElfP(b.x, b.y));
            int pathIndex = elfPathN++;
            int step = 0;
            // step advances in the for header, so it still counts tiles skipped by continue.
            // Colour alternation and lantern spacing stay tied to distance across gaps.
            for (float s = 0f; s <= len; s += 2f, step++)
            {
                Vector2 along = a + dir * s;
                Vector2 p = ElfP(along.x, along.y);
                float g = Ground(p.x, p.y);
                // Tiles are laid only where the ground is within 1.5 of one of the two city
                // levels. Slopes between them are left bare.
                if (Mathf.Abs(g - ElfTop) > 1.5f && Mathf.Abs(g - ElfHigh) > 1.5f)
                {
                    continue;
                }
                // The lift ranges from 0.03 to 0.14. Alternate tiles, and paths whose index
                // differs mod 3, get different heights, so overlapping tiles do not share a plane.
                // For example, path 4 on an odd step gets 0.03 + 3·0.022 = 0.096.
                float lift = 0.03f + ((step & 1) + 2 * (pathIndex % 3)) * 0.022f;
                Cube(p.x, g + lift, p.y, 3.4f, 0.15f, 3.4f, (step & 1) == 0 ? EPath : EPath2, false, false, false);
                // A lantern goes at steps 4, 12, 20 and so on, 3 units to the side. It is placed
                // only if the ground there is within 1 of the tile.
                if (step % 8 == 4)
                {
                    Vector2 q = ElfP(along.x + side.x * 3f, along.y + side.y * 3f);
                    float qg = Ground(q.x, q.y);
                    if (Mathf.Abs(qg - g) < 1f)
                    {
                        ElfLantern(q.x, qg, q.y);
                    }
                }
                ElfKeepRect(p.x - 3f, p.y - 3f, p.x + 3f, p.y + 3f);
            }
        }

        // A straight stair from the capital level up to the high level, running along +z.
        private void ElfStairsUp(float lx, float lz0)
        {
            // 68 steps of 0.5 make a run of 34. All blocks rise from the fixed base 104, and each
            // is 0.25 taller than the last: 1.25 at the first step and 18 at the last.
            int steps = 68;
            for (int i = 0; i < steps; i++)
            {
                Vector2 p = ElfP(lx, lz0 + i * 0.5f + 0.25f);
                Cube(p.x, 104f, p.y, 4.2f, 1f + (i + 1) * 0.25f, 0.5f, i % 2 == 0 ? EStone : EStone2, true, false, false);
                // Every sixth step gets posts at ±2.3, just outside the 4.2-wide stair. Each post
                // is 1.2 taller than its step, and a gold cap tops it.
                if (i % 6 == 0)
                {
                    foreach (float side in new[] { -1f, 1f })
                    {
                        Cube(p.x + side * 2.3f, 104f, p.y, 0.4f, 2.2f + (i + 1) * 0.25f, 0.5f, ETrim, true, false, false);
                        Cube(p.x + side * 2.3f, 106.2f + (i + 1) * 0.25f, p.y, 0.5f, 0.2f, 3f, EGold, false, false, false);
                    }
                }
            }
            Vector2 foot = ElfP(lx, lz0 - 1f);
            Vector2 head = ElfP(lx, lz0 + steps * 0.5f + 1f);
            if (elfSolidOn)
            {
                // The foot's direction points toward −z and the head's toward +z, each outward
                // from the stair.
                elfStairEnds.Add(new Vector4(foot.x, foot.y, 0f, -1f));
                elfStairEnds.Add(new Vector4(head.x, head.y, 0f, 1f));
            }
            ElfLantern(foot.x - 3f, ElfTop, foot.y);
            ElfLantern(foot.x + 3f, ElfTop, foot.y);
            // The head lanterns stand on the high level, one unit beyond the top landing point.
            ElfLantern(head.x - 3f, ElfHigh, head.y + 1f);
            ElfLantern(head.x + 3f, ElfHigh, head.y + 1f);
            ElfKeepL(lx - 5f, lz0 - 3f, lx + 5f, lz0 + steps * 0.5f + 4f);
        }

        // Fills a district on a jittered 30-unit grid with houses, halls, towers, pavilions
        // and pools, keeping clear of the knoll and of anything already placed.
        private void ElfDistrict(float lx0, float lz0, float lx1, float lz1, Vector2 center, int salt)
        {
            // Both bounds are inclusive, so a 60-wide range gives three columns.
            for (float lz = lz0; lz <= lz1; lz += 30f)
            {
                for (float lx = lx0; lx <= lx1; lx += 30f)
                {
                    int hash = ElfH(lx * 7f + salt, lz * 3f, salt);
                    // hash % 11 − 5 jitters each site by −5..+5 on x for a non-negative hash. Bits
                    // from hash >> 4 jitter z the same way.
                    float x = lx + hash % 11 - 5f;
                    float z = lz + (hash >> 4) % 11 - 5f;
                    // Sites within 64 of ElfKnoll are skipped. This test uses the jittered local
                    // coordinates.
                    if ((new Vector2(x, z) - ElfKnoll).magnitude < 64f)
                    {
                        continue;
                    }
                    Vector2 p = ElfP(x, z);
                    if (ElfKept(p.x, p.y) || Mathf.Abs(Ground(p.x, p.y) - ElfTop) > 1.2f)
                    {
                        continue;
                    }
                    // Out of 20 kinds: 0–8 give houses, 9–10 halls, 11–13 towers, 14–15 pavilions
                    // and 16–17 pools. 18–19 leave the site empty.
                    int kind = (hash >> 8) % 20;
                    // Mathf.Sign returns 1 for zero, so facing is always ±1, turned toward center
                    // on x.
                    float facing = Mathf.Sign(center.x - x);
                    if (kind < 9)
                    {
                        ElfHouseAt(p, facing, 2 + (hash >> 12) % 2, hash);
                    }
                    else if (kind < 11)
                    {
                        ElfRivHall(x, z, 18f + hash % 3 * 3f, 11f, 7f, (hash & 2) == 0, hash);
                    }
                    else if (kind < 14)
                    {
                        float y;
                        // Towers need a 6-radius pad from ElfPadOk and two free diagonal corners.
                        // Heights run 18 to 33, and the footprint is registered right after.
                        if (ElfPadOk(p, 6f, out y) && !ElfKept(p.x + 6f, p.y + 6f) && !ElfKept(p.x - 6f, p.y - 6f))
                        {
                            ElfTower(p.x, y, p.y, 2.8f, 18f + hash % 4 * 5f, ERoofs[hash % ERoofs.Length]);
                            ElfKeepRect(p.x - 6f, p.y - 6f, p.x + 6f, p.y + 6f);
                        }
                    }
                    else if (kind < 16)
                    {
                        float y;
                        // Pavilions check a 7-radius pad and corners the same way, but no
                        // footprint is registered here.
                        if (ElfPadOk(p, 7f, out y) && !ElfKept(p.x + 7f, p.y + 7f) && !ElfKept(p.x - 7f, p.y - 7f))
                        {
                            ElfPavilion(p.x, y, p.y, 5.5f);
                        }
                    }
                    else if (kind < 18)
                    {
                        ElfPool(x, z, 8f + hash % 3 * 2f, 6f + (hash >> 3) % 3 * 2f);
                    }
                }
            }
        }
    }
}
