using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldGen
    {
        // ------------------------- working docks & moored boats ----------------------

        /// A dock laid out along `dir`: planks on paired legs, or solid stone blocks down to the sea bed.
        void Pier(Vector2 start, Vector2 dir, float len, float width, float top, Color wood, Color wood2, bool stone)
        {
            var side = new Vector2(-dir.y, dir.x);
            int segs = Mathf.CeilToInt(len / 2f);
            for (int s = 0; s <= segs; s++)
            {
                var p = start + dir * (s * 2f);
                bool alongX = Mathf.Abs(dir.x) > Mathf.Abs(dir.y);
                if (stone)
                {
                    Cube(p.x, -2.5f, p.y, alongX ? 2.05f : width, top + 2.5f, alongX ? width : 2.05f,
                        s % 2 == 0 ? wood : wood2, true);
                }
                else
                {
                    Cube(p.x, top - 0.30f, p.y, alongX ? 2.05f : width, 0.30f, alongX ? width : 2.05f, s % 2 == 0 ? wood : wood2, true);
                    if (s % 2 == 0)
                    {
                        foreach (int sd in new[] { -1, 1 })
                        {
                            var leg = p + side * sd * (width / 2f - 0.2f);
                            Cube(leg.x, -1.5f, leg.y, 0.4f, top + 1.4f, 0.4f, C("4a3424"));
                        }
                    }
                }
            }
        }

        /// A small boat tied off a mooring, the bow toward the waves.
        void MooredBoat(float x, float z, bool alongX, int kind, Color hull, Color sail)
        {
            const float g = 0.65f;
            float len = kind == 0 ? 4.2f : 7f, beam = kind == 0 ? 1.6f : 2.6f;
            float dx = alongX ? len : beam, dz = alongX ? beam : len;
            bool cb = cubeBottoms;
            cubeBottoms = true;
            Cube(x, g, z, dx * 0.8f, 0.5f, dz * 0.8f, Color.Lerp(hull, Color.black, 0.2f));
            Cube(x, g + 0.5f, z, dx, 0.55f, dz, hull);
            Cube(x, g + 1.05f, z, dx - 0.4f, 0.1f, dz - 0.4f, C("b08050"));
            // raked bow toward the waves
            if (alongX) Cube(x + len / 2f + 0.3f, g + 0.6f, z, 0.6f, 0.45f, beam * 0.5f, hull);
            else Cube(x, g + 0.6f, z + len / 2f + 0.3f, beam * 0.5f, 0.45f, 0.6f, hull);
            if (kind == 1)
            {
                Cube(x, g + 1.1f, z, 0.25f, 6f, 0.25f, C("6a4828"));
                if (alongX) Cube(x, g + 2.6f, z, 0.08f, 3.4f, beam * 1.5f, sail);
                else Cube(x, g + 2.6f, z, beam * 1.5f, 3.4f, 0.08f, sail);
                Cube(x, g + 7.1f, z, 0.6f, 0.4f, 0.08f, C("e8402a"));
            }
            cubeBottoms = cb;
        }
        void BuildPortEast(Settlement s)
        {
            Vector2 c = s.c, f = s.front;
            Vector2 rdir = new Vector2(-f.y, f.x);
            float g = s.g;
            var stripes = new[] { C("c8643c"), C("f4efe4"), C("e0a030"), C("fafafa"), C("b8322f") };

            // the grand plaza: a chequered quay around a harbour fountain, stalls ringing it
            for (float a = -16f; a <= 16f; a += 4f)
            {
                for (float b = -16f; b <= 16f; b += 4f)
                {
                    bool dark = ((Mathf.RoundToInt(a / 4f) + Mathf.RoundToInt(b / 4f)) % 2) == 0;
                    Cube(c.x + a, g - 0.02f, c.y + b, 4f, 0.08f, 4f, dark ? C("8a5a38") : C("dccfae"));
                }
            }
            Fountain(c.x, g, c.y);
            for (int i = 0; i < 8; i++)
            {
                float th = i * Mathf.PI / 4f + 0.39f;
                var sp = c + new Vector2(Mathf.Cos(th), Mathf.Sin(th)) * 11f;
                Vector2 to = sp - c;
                if (Vector2.Dot(to.normalized, f) > 0.9f) continue;   // keep the lane clear
                StripedStall(sp.x, g, sp.y, stripes[i % stripes.Length]);
            }

            // two rows of houses behind the plaza, then a warehouse on either side toward the sea
            int ci = 0;
            for (int row = 0; row < 2; row++)
                for (int k = -3; k <= 3; k++)
                {
                    var hp = c - f * (22f + row * 13f) + rdir * (k * LotHalf);
                    if (row == 0 && k == 0) continue;
                    House(hp.x, SettleG(hp.x, hp.y), hp.y, C("f4efe4"), stripes[(ci++ + row) % stripes.Length], f);
                }
            foreach (int sd in new[] { -1, 1 })
            {
                var wp = c + f * 30f + rdir * sd * 26f;
                Warehouse(wp.x, g, wp.y, f, sd < 0 ? C("c8643c") : C("b8322f"));
            }

            // a pier on each side with its berthed boats and a beacon at its end
            Color[] hulls = { C("f4efe4"), C("3a6a90"), C("e8c878"), C("a07a48") };
            Color[] sails = { C("fafafa"), C("e8b030"), C("f4efe4"), C("c8b090") };
            foreach (int sd in new[] { -1, 1 })
            {
                var bp = c + f * (s.r - 6f) + rdir * sd * 30f;
                Pier(bp, f, 46f, 4f, 1.7f, C("b08050"), C("9a7048"), false);
                for (int b = 0; b < 3; b++)
                {
                    var bt = bp + f * (12f + b * 13f) + rdir * sd * 4.6f;
                    MooredBoat(bt.x, bt.y, Mathf.Abs(f.x) > 0.5f, b == 1 ? 0 : 1, hulls[(b + (sd > 0 ? 1 : 0)) % hulls.Length], sails[(b * 2 + (sd > 0 ? 1 : 0)) % sails.Length]);
                }
                var beacon = bp + f * 46f;                        // at the end of the pier
                for (int h = 0; h < 5; h++)
                    Cube(beacon.x, 1.7f + h * 1.1f, beacon.y, 1.4f - h * 0.1f, 1.1f, 1.4f - h * 0.1f, h % 2 == 0 ? C("fafafa") : C("c83a2a"), true);
                Cube(beacon.x, 7.2f, beacon.y, 1f, 0.9f, 1f, C("ffe08a"), false, true);       // the lit lantern
            }

            // two strings of pennants across the plaza, each hung between two posts
            for (int lane = 0; lane < 2; lane++)
            {
                var aw = c + rdir * (lane == 0 ? -16f : 16f) - f * 16f;
                var bw = c + rdir * (lane == 0 ? 16f : -16f) + f * 16f;
                foreach (var e in new[] { aw, bw })
                    Cube(e.x, g, e.y, 0.3f, 6f, 0.3f, C("6a4828"), true);
                for (int i = 1; i < 16; i++)
                {
                    var w = Vector2.Lerp(aw, bw, i / 16f);
                    float sag = Mathf.Sin(i / 16f * Mathf.PI) * 1.2f;
                    Cube(w.x, g + 5.6f - sag, w.y, 0.45f, 0.5f, 0.45f, stripes[i % stripes.Length]);
                }
            }

            // a ring of lamps round the plaza, leaving the landward lane open
            for (int i = 0; i < 8; i++)
            {
                float th = i * Mathf.PI / 4f;
                var lamp = c + new Vector2(Mathf.Cos(th), Mathf.Sin(th)) * 18.5f;
                if (Vector2.Distance(lamp, c - f * 16f) < 5f) continue;
                Lamp(lamp.x, g, lamp.y);
            }

            // crate stacks on either side toward the sea
            foreach (int sd in new[] { -1, 1 })
                for (int k = 0; k < 4; k++)
                {
                    var cr = c + f * (24f + (k / 2) * 2f) + rdir * sd * (18f + (k % 2) * 1.6f);
                    Crate(cr.x, g, cr.y, k % 2 == 0);
                }
            // palms on either side of the plaza
            foreach (int sd in new[] { -1, 1 })
                for (int k = 0; k < 2; k++)
                {
                    var pp = c + rdir * sd * 19f + f * (k == 0 ? -5f : 6f);
                    Palm(pp.x, g, pp.y, 0.85f);
                }
        }

        /// A little striped market stall on four posts.
        void StripedStall(float x, float g, float z, Color roof)
        {
            Cube(x, g, z, 3.2f, 1f, 2f, C("8a6040"), true);
            foreach (var p in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(1, 1) })
                Cube(x + p.x * 1.5f, g, z + p.y * 0.9f, 0.18f, 2.6f, 0.18f, C("6a4828"), true);
            for (int i = 0; i < 5; i++)
                Cube(x - 1.6f + i * 0.8f + 0.4f, g + 2.6f, z, 0.8f, 0.25f, 2.8f, i % 2 == 0 ? roof : C("fafafa"));
            // a row of coloured wares along the counter
            var skulls = new[] { C("ff7a5a"), C("ffd34d"), C("7cc45f"), C("ff8fc0"), C("8ad8ff"), C("e8a050") };
            for (int i = 0; i < 4; i++)
            {
                var q = skulls[(i + Mathf.Abs((int)x)) % skulls.Length];
                Cube(x - 1.1f + i * 0.72f, g + 1f, z, 0.5f, 0.35f, 0.5f, q);
            }
        }

        /// A gabled timber barn beside the berths, with a loading door toward the sea.
        void Warehouse(float x, float g, float z, Vector2 sea, Color roof)
        {
            float dx = 11f, dz = 8f, wall = 5f;
            bool nside = Mathf.Abs(sea.x) > 0.5f;
            float ew = nside ? dz : dx, ed = nside ? dx : dz;
            Cube(x, g, z, ew, wall, ed, C("c8b090"), true);
            for (int k = 0; k < 3; k++)
                Cube(x, g + 1.2f + k * 1.4f, z, ew + 0.05f, 0.12f, ed + 0.05f, C("8a6040"));   // pilaster bands
            // stepped gable roof
            StepRoof(x, g + wall, z, ew, ed, 3, 0.6f, roof, Color.Lerp(roof, Color.black, 0.2f), 0.7f);
            if (nside) Cube(x + Mathf.Sign(sea.x) * (ew / 2f + 0.05f), g, z, 0.2f, 3.2f, 3f, C("3a2618"));   // loading door
            else Cube(x, g, z + Mathf.Sign(sea.y) * (ed / 2f + 0.05f), 3f, 3.2f, 0.2f, C("3a2618"));
        }

        /// The fishing-village port: a flagstone quay round a lit well, log houses, a quay edge
        /// with a stone dock and a stepped lighthouse, a slipway, moored skiffs, a row of lanterns,
        /// two hanging boards and pines along the back.
        void BuildPortWest(Settlement s)
        {
            Vector2 c = s.c, f = s.front;
            Vector2 rdir = new Vector2(-f.y, f.x);

            // the quay: chequered flagstones
            for (float a = -14f; a <= 14f; a += 3.5f)
                for (float b = -14f; b <= 14f; b += 3.5f)
                {
                    bool dark = ((Mathf.RoundToInt(a / 3.5f) + Mathf.RoundToInt(b / 3.5f)) % 2) == 0;
                    Cube(c.x + a, s.g - 0.02f, c.y + b, 3.5f, 0.08f, 3.5f, dark ? C("566038") : C("4e525a"));
                }
            Cube(c.x, s.g, c.y, 2.4f, 0.8f, 2.4f, C("6a4828"), true);                 // well curb
            Cube(c.x, s.g + 0.8f, c.y, 1.8f, 0.4f, 1.8f, C("8a6040"), true);
            Cube(c.x, s.g + 1.2f, c.y, 1.2f, 0.8f, 1.2f, C("4e525a"), false, true);          // stone-tube core above the curb
            Cube(c.x, s.g + 2.0f, c.y, 0.7f, 0.6f, 0.7f, C("ff8a30"), false, true);   // lantern
            lock (lampSpots)
                lampSpots.Add(new Vector3(c.x, s.g + 2.6f, c.y));

            // the log houses of the fishing village
            int vi = 0;
            for (int row = 0; row < 2; row++)
            {
                for (int k = -3; k <= 3; k++)
                {
                    var hp = c - f * (20f + row * 14f) + rdir * (k * 11f);
                    if (row == 0 && k == 0) continue;                          // keep the lane clear
                    NordicHouse(hp.x, SettleG(hp.x, hp.y), hp.y, f, vi++);
                }
            }
            // flanking houses on either side, facing the centre
            foreach (int sd in new[] { -1, 1 })
                for (int k = 0; k < 2; k++)
                {
                    var hp = c + rdir * sd * (20f + k * 12f) + f * 6f;
                    NordicHouse(hp.x, SettleG(hp.x, hp.y), hp.y, -rdir * sd, vi++);
                }
            // the quay edge: a row of blocks from the sea bed up to the deck
            for (int k = -7; k <= 7; k++)
            {
                if (k == 0) continue;
                var fp = c + f * (s.r - 2f) + rdir * (k * 4f);
                Cube(fp.x, -2.5f, fp.y, Mathf.Abs(f.x) > 0.5f ? 4f : 4.05f, s.g + 2.5f + 0.30f, Mathf.Abs(f.x) > 0.5f ? 4.05f : 4f, k % 2 == 0 ? C("6a4828") : C("42464e"), true);
            }

            // a stone dock out from the quay edge, with a stepped lighthouse at its end
            var tip = c + f * (s.r + 6f) + rdir * 26f;
            var pend = c + f * (s.r - 2f) + rdir * 26f;
            Pier(pend, f, 8f, 6f, s.g + 0.30f, C("2a4858"), C("42464e"), true);
            for (int k = 0; k < 8; k++)
            {
                float sz = 4.2f - k * 0.22f;
                Cube(tip.x, s.g + k * 2.2f, tip.y, sz, 2.2f, sz, k % 3 == 2 ? C("3a3a44") : C("50545c"), true);
            }
            Cube(tip.x, s.g + 17.6f, tip.y, 2.6f, 0.4f, 2.6f, C("2a2228"), true);   // deck crowning the stack
            Cube(tip.x, s.g + 18.0f, tip.y, 1.8f, 1.6f, 1.8f, C("ffe08a"), false, true);   // lantern
            Cube(tip.x, s.g + 19.6f, tip.y, 2.2f, 0.6f, 2.2f, C("2a2228"));
            Cube(tip.x, s.g + 20.2f, tip.y, 1.2f, 0.6f, 1.2f, C("2a2228"));

            // the slipway — stone ramp into the sea, keel cradles along it and a hoist beside it
            var capAt = c + f * (s.r - 10f) - rdir * FKTowerOfs;
            BuildSlipway(capAt, f, rdir);

            // three sailing skiffs moored off the quay
            for (int k = 0; k < 3; k++)
            {
                var bt = c + f * (s.r + 4f) + rdir * (-6f + k * 9f);
                MooredBoat(bt.x, bt.y, Mathf.Abs(f.x) < 0.5f, 1, C("2a2228"), k % 2 == 0 ? C("b8322f") : C("e0e4ee"));
            }

            // a row of lanterns along the quay
            for (int k = 0; k < 6; k++)
            {
                var lp = c + f * (s.r - 7f) + rdir * (-20f + k * 8f);
                Cube(lp.x, s.g, lp.y, 0.7f, 1f, 0.7f, C("4a3424"), true);
                Cube(lp.x, s.g + 1f, lp.y, 0.55f, 0.45f, 0.55f, C("ff5a30"), false, true);
                lock (lampSpots)
                    lampSpots.Add(new Vector3(lp.x, s.g + 1.8f, lp.y));
            }

            // two boards hung between posts
            for (int k = 0; k < 2; k++)
            {
                var wp = c + rdir * (k == 0 ? -10f : LotHalf) + f * 14f;
                foreach (int sd in new[] { -1, 1 })
                    Cube(wp.x + rdir.x * sd * 2f, s.g, wp.y + rdir.y * sd * 2f, 0.2f, 2.2f, 0.2f, C("4a3424"), true);
                Cube(wp.x, s.g + 0.6f, wp.y, Mathf.Abs(rdir.x) > 0.5f ? 4f : 0.06f, 1.5f, Mathf.Abs(rdir.x) > 0.5f ? 0.06f : 4f, C("6a4828"));
            }

            // pines along the back of the village
            for (int k = 0; k < 8; k++)
            {
                var tp = c - f * (s.r - 2f) + rdir * (-30f + k * 8.5f);
                Pine(tp.x, SettleG(tp.x, tp.y), tp.y, 1f, C("4a3424"), C("3e5258"), false);
            }
        }

        /// Log house on a plinth: lit windows, a stepped roof, coloured trim panels on the
        /// front and a chimney.
        void NordicHouse(float x, float g, float z, Vector2 face, int v)
        {
            float hw = 7f, hd = 6f, wall = 2.8f;
            Cube(x, g, z, hw + 0.4f, 0.8f, hd + 0.4f, C("c8b090"), true);   // plinth
            Cube(x, g + 0.8f, z, hw, wall, hd, v % 2 == 0 ? C("6a4828") : C("50545c"), true);
            foreach (var p in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(1, 1) })
                Cube(x + p.x * (hw / 2f), g + 0.8f, z + p.y * (hd / 2f), 0.4f, wall + 0.1f, 0.4f, C("3a2618"), true);   // log corner stacks
            Cube(x, g + 2.4f, z, hw + 0.1f, 0.25f, hd + 0.1f, C("5a3a20"));   // plank band round the walls
            var tall = face;
            DoorAndWindows(x, g + 0.8f, z, hw, hd, tall, C("3a2618"), C("ffb860"), 1.2f);
            StepRoof(x, g + 0.8f + wall, z, hw, hd, 6, 0.55f, C("2a3040"), C("1e2430"), 0.9f);
            FrontAxis(tall, out bool along, out float fs);
            var trim = new[] { C("b8322f"), C("e0c060"), C("c8c8c8") };
            for (int t = -1; t <= 1; t += 2)
            {
                var tc = trim[(v + t + 3) % 3];
                if (along) Cube(x + fs * (hw / 2f + 0.12f), g + 2.6f, z + t * 2.6f, 0.12f, 0.8f, 0.8f, tc);
                else Cube(x + t * 2.6f, g + 2.6f, z + fs * (hd / 2f + 0.12f), 0.8f, 0.8f, 0.12f, tc);
            }
            Cube(x - hw * 0.3f, g + 4f, z + 1f, 0.8f, 3f, 0.8f, C("5a3a20"), true);
        }

        /// A slipway ramping down into the sea, with keel cradles along it and a hoist beside it.
        void BuildSlipway(Vector2 at, Vector2 sea, Vector2 side)
        {
            bool nside = Mathf.Abs(sea.x) > 0.5f;
            for (int i = 0; i < 12; i++)                      // the ramp, from the deck down into the water
            {
                var p = at + sea * (i * 2f - 6f);
                float top = Mathf.Lerp(2f, -0.6f, i / 11f);
                Cube(p.x, -1.5f, p.y, nside ? 2.05f : 10f, top + 1.5f, nside ? 10f : 2.05f, i % 2 == 0 ? C("6a4828") : C("50545c"), true);
            }
            // keel cradles along the ramp, ribbed with posts and cross-beams
            for (int i = 0; i < 9; i++)
            {
                var p = at + sea * (i * 2.2f - 8f);
                float top = Mathf.Lerp(2.6f, 1f, i / 8f);
                Cube(p.x, top, p.y, nside ? 2.2f : 0.6f, 0.6f, nside ? 0.6f : 2.2f, C("8a6040"), true);
                if (i % 2 == 0)
                    foreach (int sd in new[] { -1, 1 })
                    {
                        var q = p + side * sd * 2.4f;
                        Cube(q.x, top + 0.4f, q.y, 0.45f, 3.6f - Mathf.Abs(i - 4) * 0.25f, 0.45f, C("6a4828"), true);
                        var r = p + side * sd * 1.6f;
                        Cube(r.x, top + 3.6f - Mathf.Abs(i - 4) * 0.25f, r.y, nside ? 0.45f : 1.4f, 0.35f, nside ? 1.4f : 0.45f, C("3a2618"));
                    }
            }
            // hoist: a mast, its boom and a hanging rope
            var cs = at + side * 7f;
            Cube(cs.x, 2f, cs.y, 0.6f, 9f, 0.6f, C("4a3424"), true);
            var bw2 = cs - side * 3f;
            Cube(bw2.x, 11f, bw2.y, nside ? 0.5f : 6.5f, 0.5f, nside ? 6.5f : 0.5f, C("4a3424"), false);
            Cube(bw2.x - side.x * 2.4f, 7.5f, bw2.y - side.y * 2.4f, 0.08f, 3.5f, 0.08f, C("c8b090"));
        }

        // ----------------------------------------------------------- terrain shaping

        /// Distance from the island centre, roughened by two noise scales in proportion to
        /// the island's radius.
        static float TerrCoastD(Island isl, float x, float z)
        {
            float s = WorldTerritories.Seed(isl.terr);
            float dx = x - isl.c.x, dz = z - isl.c.y;
            float d = Mathf.Sqrt(dx * dx + dz * dz);
            float rag = (Fbm(x * 0.0009f + s, z * 0.0009f - s, 3) - 0.5f) * 2f;
            float wob = (Perlin(x * 0.0040f - s, z * 0.0040f + s) - 0.5f) * 2f;
            float k = isl.theme == 6 ? 0.11f : 0.06f;   // theme 6 gets a more wobbly coast
            return d + (rag * 0.34f + wob * k) * isl.r;
        }

        /// The lagoon, set off the centre at a seeded angle.
        static Vector2 TerrLagoon(Island isl, out float ang)
        {
            ang = WorldTerritories.Seed(isl.terr) * 0.53f;
            return isl.c + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * isl.r * 0.3f;
        }

        /// One of the island's three oases.
        static Vector2 TerrOasis(Island isl, int i)
        {
            float a = WorldTerritories.Seed(isl.terr) * 0.37f + i * 2.2f;
            return isl.c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * isl.r * (0.28f + 0.12f * i);
        }

        static float TerrOasisDist(Island isl, float x, float z)
        {
            float d = float.MaxValue;
            for (int i = 0; i < 3; i++) d = Mathf.Min(d, Vector2.Distance(new Vector2(x, z), TerrOasis(isl, i)));
            return d;
        }

        static float TerrMesa(Island isl, float x, float z)
        {
            float s = WorldTerritories.Seed(isl.terr);
            return Smooth(0.685f, 0.70f, Perlin(x * 0.0042f + s, z * 0.0042f - s));
        }

        static float TerrFrozen(Island isl, float x, float z)
        {
            float s = WorldTerritories.Seed(isl.terr);
            return Smooth(0.655f, 0.685f, Perlin(x * 0.0052f - s, z * 0.0052f + s));
        }
    }
}
