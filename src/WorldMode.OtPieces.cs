using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Animated piece: a child of dungeonRoot at `pos`, meshed from
        // `boxes`. The returned OpenThemeFx owns the pose after that.
        private OpenThemeFx OtAnimated(Vector3 pos, List<WorldGen.Box> boxes, string name)
        {
            GameObject go = new GameObject(name);
            // The parent is attached without keeping world position, and the world position is set
            // afterwards, so the piece lands exactly at `pos` whatever transform dungeonRoot has.
            go.transform.SetParent(dungeonRoot, false);
            go.transform.position = pos;
            WorldGen.BuildBoxMesh(go.transform, name + "Mesh", boxes, gen.LitMat, gen.GlowMat, false, true);
            // The component is added only after the mesh children exist, so OpenThemeFx starts
            // with the finished mesh under it.
            return go.AddComponent<OpenThemeFx>();
        }
        // A solid AABB child of dungeonRoot: a BoxCollider of `size` at
        // `center`, made solid by an ArenaWall.
        private void OtSolid(Vector3 center, Vector3 size)
        {
            GameObject g = new GameObject("OpenThemeSolid");
            g.transform.SetParent(dungeonRoot, false);
            g.transform.position = center;
            // The collider stays centred on the object's origin, so `center` is the middle of the
            // box and `size` is its full extent.
            g.AddComponent<BoxCollider>().size = size;
            g.AddComponent<ArenaWall>();
        }
        // A shadowless point light child of dungeonRoot; a positive `flick`
        // adds a CaveFlicker around the base intensity.
        private Light OtLight(Vector3 p, Color c, float range, float inten, float flick = 0f, float speed = 1f)
        {
            GameObject go = new GameObject("OpenThemeLight");
            go.transform.SetParent(dungeonRoot, false);
            go.transform.position = p;
            Light l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = c;
            l.range = range;
            l.intensity = inten;
            l.shadows = LightShadows.None;
            // A zero or negative `flick` leaves the light steady, and `speed` is then ignored.
            if (flick > 0f)
            {
                CaveFlicker f = go.AddComponent<CaveFlicker>();
                f.baseIntensity = inten;
                f.amount = flick;
                f.speed = speed;
            }
            return l;
        }
        // Recolour every cave light child of dungeonRoot. RoomLight moves
        // 45% of the way to the tint and RoomLightLow 25%; repeated calls
        // lerp from the last applied colour.
        private void OtRetintLights(Color tint)
        {
            // Before the dungeon root exists there are no cave lights to recolour, so the call
            // does nothing.
            if (dungeonRoot == null) return;
            foreach (Transform t in dungeonRoot)
            {
                // Only children named exactly "RoomLight" or "RoomLightLow" are touched; every
                // other child, including OpenTheme lights, is left as it is.
                bool key = t.name == "RoomLight";
                if (!key && t.name != "RoomLightLow") continue;
                Light l = t.GetComponent<Light>();
                if (l == null) continue;
                // Each call moves the colour a further fraction of the remaining gap. For example,
                // two calls on a RoomLight leave 0.55 × 0.55 ≈ 30% of the original colour.
                l.color = Color.Lerp(l.color, tint, key ? 0.45f : 0.25f);
            }
        }
        // A single rooted branching member — a quadratic curve dressed with
        // tapered bark cuboids, optionally with a slim glowing vein.
        private void OtRoot(Vector3 a, Vector3 ctrl, Vector3 b, float w0, float w1, Color bark, Color vein, bool veins)
        {
            // The number of segments follows the control-polygon length divided by a step that
            // grows with the thinner end. For a path of 10 and min(w0, w1) = 0.5, the step is 0.85
            // and V = ceil(11.76) = 12. The clamp keeps V between 3 and 48, so the division below
            // never divides by zero.
            int V = Mathf.Clamp(Mathf.CeilToInt(((ctrl - a).magnitude + (b - ctrl).magnitude)
                / (Mathf.Min(w0, w1) * 1.2f + 0.25f)), 3, 48);
            for (int i = 0; i <= V; i++)
            {
                // `f` runs from 0 to 1 inclusive, so V+1 boxes are placed and both endpoints get
                // one.
                float f = (float)i / V, mt = 1f - f;
                // This is a quadratic Bézier, so the curve passes through `a` and `b` but only
                // bends toward `ctrl`.
                Vector3 pc = a * (mt * mt) + ctrl * (2f * mt * f) + b * (f * f);
                float w = Mathf.Lerp(w0, w1, f);
                // Shades cycle light, base, dark every three boxes, which gives the bark visible
                // banding.
                Color col = CaveKit.Prop(i % 3 == 0 ? CaveKit.Mul(bark, 1.18f)
                                        : i % 3 == 1 ? bark : CaveKit.Mul(bark, 0.86f));
                otS.Box(otS.deco, new Vector3(pc.x - w, pc.y - w * 0.85f, pc.z - w),
                        new Vector3(pc.x + w, pc.y + w * 0.85f, pc.z + w), col, false, false);
                // The vein sits on the top face of each base-shade box, just over its upper
                // half-height (w × 0.85).
                if (veins && i % 3 == 1)      // a slim glowing vein down the ridge
                    otS.Box(otS.deco,
                        new Vector3(pc.x - w * 0.35f, pc.y + w * 0.85f - 0.02f, pc.z - w * 0.35f),
                        new Vector3(pc.x + w * 0.35f, pc.y + w * 0.85f + 0.03f, pc.z + w * 0.35f),
                        CaveKit.Mul(vein, 0.75f), false, true);
            }
        }

        // Small hanging lantern: an iron hanger, ring, base and four
        // shutters around a glowing flame and wick, with a bright cap glow
        // and a faint wider one. Cosmetic only.
        private void OtLantern(Vector3 p, Color flame, Color metal)
        {
            Vector3 f = Vector3.forward;
            Color iron = CaveKit.Prop(metal);
            OtC(p, f, 0f, 0f, 0.20f, 0.20f, 0.16f, 0.24f, iron, false);  // hanger
            OtC(p, f, 0f, 0f, 0.12f, 0.12f, 0.24f, 0.32f, iron, false);  // ring
            OtC(p, f, 0f, 0f, 0.20f, 0.20f, -0.24f, -0.17f, iron, false); // base
            foreach (var s in new (float dx, float dz)[] {
                (-0.17f, -0.17f), (0.17f, -0.17f), (-0.17f, 0.17f), (0.17f, 0.17f) })
                OtC(p, f, s.dx, s.dz, 0.03f, 0.03f, -0.17f, 0.16f, iron, false);   // shutters
            OtC(p, f, 0f, 0f, 0.12f, 0.12f, -0.15f, 0.13f, flame, true);           // flame
            OtC(p, f, 0f, 0f, 0.06f, 0.06f, -0.10f, 0.16f, Color.Lerp(flame, Color.white, 0.6f), true); // wick
            otS.Glow(p, CaveKit.A(flame, 0.6f), 0.8f, 3, 0f, OtF());                       // lit cap
            otS.Glow(p, CaveKit.A(flame, 0.18f), RippleSpeed, 0, 0f, OtF());               // faint reach
        }

        // Web sheet: eight radial spokes plus two faint rings. Cosmetic.
        // `f` forward, spokes on the local xz.
        private void OtWeb(Vector3 o, Vector3 f, float hc, float r)
        {
            Color w = OtPr("cfd0dc");
            for (int s = 0; s < 8; s++)
            {
                float an = s * Mathf.PI * 0.25f + 0.2f;
                // Each spoke gets at least 3 strand pieces and otherwise one per 0.2 of radius.
                // For example, r = 1 gives 5 pieces.
                for (int k = Mathf.Max(3, (int)(r / 0.2f)), q = 1; q <= k; q++)
                {
                    float t = (float)q / k * r, wx = Mathf.Cos(an) * t, wy = hc + Mathf.Sin(an) * t;
                    // Pieces that would sit within 0.1 of the floor are dropped, so the web never
                    // touches the ground.
                    if (wy < 0.1f) continue;
                    OtC(o, f, wx, 0f, 0.035f, 0.015f, wy - 0.035f, wy + 0.035f, w, false);
                }
            }
            foreach (float g in new[] { r * 0.4f, r * 0.75f })
                for (int i = 0; i < 16; i++)
                {
                    float an = i / 16f * Mathf.PI * 2f;
                    // The rings are squashed to 92% vertically.
                    float wx = Mathf.Cos(an) * g, wy = hc + Mathf.Sin(an) * g * 0.92f;
                    if (wy < 0.1f) continue;
                    OtC(o, f, wx, 0f, 0.05f, 0.012f, wy - 0.02f, wy + 0.02f, w, false);
                }
        }

        // ---------------------------------------------------- fault vein
        // A cracked-earth seam starting at `p`: a jittered run of dark scars
        // hugged by molten glow, with the odd glowing spark. It stops where
        // the floor ends. `p.x/z` start the run; the seam sits at `otY`.
        // Floor scars are decoration only, so mobs and the player cross them freely.
        private void OtCrack(Vector3 p, Color glow, int segs)
        {
            // The run starts in a random grid-aligned direction.
            Vector3 f = OtAxis(OtDir(OtF() * 6.28f));           // along-run axis
            Vector3 s = p;
            for (int i = 0; i < segs; i++)
            {
                float len = 0.5f + OtF() * 1.0f, w = 0.06f + OtF() * 0.07f;
                Vector3 nx = s + f * len;
                // The run ends at the first step that would leave the floor. It can therefore stop
                // before `segs` segments, or draw nothing at all.
                if (!OtFloor(nx)) break;           // seam along walkable floor only
                // Taking min and max here lets the boxes stay valid whichever way the run is
                // heading.
                float x0 = Mathf.Min(s.x, nx.x), x1 = Mathf.Max(s.x, nx.x);
                float z0 = Mathf.Min(s.z, nx.z), z1 = Mathf.Max(s.z, nx.z);
                // a flat dark seam + luminous fill: reads as cracked
                // earth, never a wall to cross
                otS.Box(otS.deco, new Vector3(x0 - w - 0.1f, otY, z0 - w - 0.1f),
                        new Vector3(x1 + w + 0.1f, otY + 0.015f, z1 + w + 0.1f), OtPr("1a0a18"), false);
                otS.Box(otS.deco, new Vector3(x0 - w, otY, z0 - w),
                        new Vector3(x1 + w, otY + 0.035f, z1 + w), CaveKit.Mul(glow, 0.85f), false, true);
                // Sparks appear on even segments only, at the far end of each one.
                if (i % 2 == 0)                // a hot spark of light breaking off the run
                    otS.Glow(new Vector3(nx.x, otY + 0.25f, nx.z), CaveKit.A(glow, 0.22f), 1.6f, 0, 0f, OtF());
                s = nx;
                // Swapping x and z of a grid axis gives the perpendicular axis. With the random
                // sign, the run turns left or right 90° on about 55% of steps.
                if (OtF() < 0.55f) { f = new Vector3(f.z, 0f, f.x) * (OtF() < 0.5f ? 1f : -1f); }
            }
        }

        // ---------------------------------------- per-theme spawn dressing
        // A coloured shroom palette picked from OtShroomCols
        // ({ capBottom, capTop, gill, glowA }), with a bright gill-glow edge.
        private static CaveKit.Pal OtShroomPal(CaveKit.Pal p, int i)
        {
            // The double modulo maps negative indices into range too. For example, with 7
            // palettes, -1 gives 6.
            string[] c = OtShroomCols[((i % OtShroomCols.Length) + OtShroomCols.Length) % OtShroomCols.Length];
            p.cap = OtH(c[0]); p.capTop = OtH(c[1]); p.gill = OtH(c[2]);
            p.glowA = OtH(c[3]);
            // The edge glow is derived from the gill colour, not taken from the table.
            p.glowB = Color.Lerp(OtH(c[2]), Color.white, 0.3f);   // bright gill-glow edge
            return p;
        }

        // Traversal per zone ---------------------------------------------
        // Dresses the leg from `a` to `b` along a meandering line; stations
        // inside either end room (radii `ra`/`rb`, scaled per check) are
        // skipped. `main`/`perp2` are the leg's grid axes.
        private void OtTunnel(Zone z, CaveKit.Pal pal, Vector3 a, Vector3 b,
                              float ra, float rb, float seed)
        {
            bool InTunnel(Vector3 dc, float dd)
            {
                return Combat.Flat(dc - a).magnitude > ra * dd
                    && Combat.Flat(dc - b).magnitude > rb * dd;
            }

            float y = otY;
            // The ends are flattened so that the leg length and the meander lie in the horizontal
            // plane. The height is put back from `otY` per station.
            a.y = 0f; b.y = 0f;
            Vector3 seg = b - a;
            // Legs shorter than 1 unit are skipped. This also keeps N at 1 or more for the
            // divisions below.
            if (seg.sqrMagnitude < 1f) return;
            // There is about one station per 1.5 units. For example, a leg of 15 gives N = 10 and
            // 11 points.
            int N = Mathf.CeilToInt(seg.magnitude / 1.5f);
            Vector3 perp = Vector3.Cross(Vector3.up, seg.normalized);
            Vector3 main = OtAxis(seg);
            // When `main` is a unit grid axis, swapping its components gives the other grid axis,
            // which runs across the leg.
            Vector3 perp2 = new Vector3(main.z, 0f, main.x);

            // The meandering line, sampled at N+1 stations.
            Vector3[] pt = new Vector3[N + 1];
            for (int i = 0; i <= N; i++)
            {
                float t = (float)i / N;
                // The sine covers one full period, so both ends are shifted by the same sin(seed)
                // × 4 sideways. The swing is at most 4 units.
                pt[i] = Vector3.Lerp(a, b, t) + perp * Mathf.Sin(t * Mathf.PI * 2f + seed) * 4.0f;
                pt[i].y = y;
            }

            switch (z)
            {
                // ------------------------------------- MEADOW: log hurdles
                case Zone.Meadow:
                    Color stone = OtPr("6a6460"), log = OtPr("5a4028"), bark = OtPr("47321f");
                    for (int i = 0; i < N; i++)
                    {
                        Vector3 p0 = pt[i], p1 = pt[i + 1];
                        // Both ends of a piece must lie outside the room radii, scaled by 0.42, so
                        // rails never enter a room.
                        if (!InTunnel(p0, 0.42f) || !InTunnel(p1, 0.42f)) continue;
                        // Stations are projected onto the grid axes. Min and max then build an
                        // axis-aligned rail whatever the sign of `main`.
                        float m0 = Vector3.Dot(p0, main), m1 = Vector3.Dot(p1, main);
                        float s0 = Vector3.Dot(p0, perp2), s1 = Vector3.Dot(p1, perp2);
                        // one rut-rail per flank
                        foreach (float off in new[] { -0.75f, 0.75f })
                            OtRail(main, perp2, Mathf.Min(m0, m1), Mathf.Max(m0, m1),
                                   Mathf.Min(s0, s1) + off - 0.07f, Mathf.Max(s0, s1) + off + 0.07f, y + 0.12f, y + 0.22f, stone);
                        if (i % 2 == 0)     // splinters skirting the wheels
                            OtRail(main, perp2, m0 - 0.2f, m0 + 0.2f, s0 - NormDmg, s0 + NormDmg, y, y + 0.12f, i % 4 == 0 ? log : bark);
                    }
                    // Log arches across the path every eighth station where
                    // the passage is at least 6 wide: two foot posts near the
                    // walls, a hanging beam under the ceiling with descending
                    // posts off each end, and a lantern hung from the beam.
                    for (int i = 4; i < N - 4; i += 8)
                    {
                        Vector3 p0 = pt[i];
                        if (!InTunnel(p0, 1.02f)) continue;
                        float f0 = OtEdge(p0, perp2, FarCell), f1 = OtEdge(p0, -perp2, FarCell);
                        // An arch is placed only where the wall-to-wall distance across the
                        // station is at least 6.
                        if (f0 + f1 < 6f) continue;
                        // Height is capped at 15, so very tall vaults still get a beam within
                        // reach.
                        float ht = Mathf.Min(OtCeil(p0), 15f);
                        Vector3 cL = p0 + perp2 * (f0 - RollTime), cR = p0 - perp2 * (f1 - RollTime);
                        // From back to front: foot posts, hanging span, arch.
                        foreach (Vector3 c in new[] { cL, cR })
                        {
                            otS.Post(c.x, c.z, 0.30f, 0.30f, y, y + ht - NarrOut, CaveKit.Prop(OtH("6a4a2c")));
                            otS.Post(c.x, c.z, 0.38f, 0.38f, y, y + NarrOut, CaveKit.Prop(OtH("3e2c1c")));
                        }
                        {
                            Vector3 ext = new Vector3(Mathf.Abs(perp2.x) + Mathf.Abs(main.x),
                                                       0f, Mathf.Abs(perp2.z) + Mathf.Abs(main.z)) * 0.34f;
                            Vector3 lo = Vector3.Min(cL, cR) - ext, hi = Vector3.Max(cL, cR) + ext;
                            otS.Box(otS.hang, new Vector3(lo.x, y + ht - 1f, lo.z),
                                    new Vector3(hi.x, y + ht - 0.35f, hi.z), CaveKit.Prop(OtH("74522f")));
                            // Three descending posts inward from each end of the beam.
                            for (int k = 1; k <= 3; k++)
                            {
                                Vector3 p = cL - perp2 * (k * 0.35f);
                                Vector3 q = cR + perp2 * (k * 0.35f);
                                float hk = y + ht - 1f - k * 0.35f;   // descending span, stays under the vault
                                otS.Post(p.x, p.z, 0.18f, 0.18f, hk - NarrOut, hk, CaveKit.Prop(OtH("5e4228")));
                                otS.Post(q.x, q.z, 0.18f, 0.18f, hk - NarrOut, hk, CaveKit.Prop(OtH("5e4228")));
                            }
                        }
                        {
                            {
                                Vector3 c = (cL + cR) * 0.5f;
                                // The lantern hangs at least 2.4 below the ceiling.
                                float hy = Mathf.Min(y + ht - 2.4f, y + 7.2f);
                                otS.Post(c.x, c.z, 0.03f, 0.03f, hy + NarrOut, y + ht - 1f, CaveKit.Prop(pal.metal));
                                OtLantern(new Vector3(c.x, hy, c.z), pal.torch, pal.metal);
                                // Stations step by 8 from 4, so every other arch (4, 20, 36 …)
                                // also gets a low side lantern.
                                if (i % 16 == 4)
                                    OtLantern(new Vector3(cL.x, y + 2.3f, cL.z) - perp2 * NarrIn, pal.torch, pal.metal);
                            }
                        }
                    }

                    // Wrecked ore carts beside the path, one or two per leg.
                    int sledges = 1 + otR.Next(2);
                    for (int n = 0; n < sledges; n++)
                    {
                        // Carts fall in the middle half of the leg, from N/4 up to N/4 + N/2 − 1.
                        // Max(1, …) keeps Next's bound positive on short legs.
                        int idx = N / 4 + otR.Next(Mathf.Max(1, N / 2));
                        if (idx < 0 || idx > N) continue;
                        Vector3 sl = pt[idx];
                        if (!InTunnel(sl, 0.90f)) continue;
                        OtMinecart(sl, main, pal);
                    }
                    break;
                // ------------------------------ DESERT: glowing floor plates
                case Zone.Desert:
                    // Flush plates with a glowing inset every other station.
                    for (int i = 0; i <= N; i += 2)
                    {
                        Vector3 p0 = pt[i];
                        if (!InTunnel(p0, 0.9f)) continue;
                        otS.Post(p0.x, p0.z, 0.55f, 0.55f, y, y + 0.02f, OtPr("7a5a30"));
                        otS.Post(p0.x, p0.z, 0.32f, 0.32f, y, y + 0.035f, CaveKit.Mul(pal.glowA, 0.6f), true);
                        if (i % 6 == 0)   // a shimmer of heat over the plate
                            otS.Glow(new Vector3(p0.x, y + NarrOut, p0.z), CaveKit.A(pal.glowA, 0.14f), RuneTrigger, 0, 0f, OtF());
                    }
                    break;
                // ---------------------------------- JUNGLE: a banked stream
                case Zone.Jungle:
                    float rv = (otR.NextDouble() < 0.5 ? 1f : -1f) * TrRibWide;  // stream side
                    otS.water.fallbackCol = new Color(pal.waterShallow.r, pal.waterShallow.g,
                                                      pal.waterShallow.b, 0.78f);
                    Color marker = OtPr("5c6a4c"), moss = CaveKit.Prop(pal.moss);
                    // Bank colour: deep water darkened toward black.
                    Color bank = CaveKit.Prop(Color.Lerp(pal.waterDeep, Color.black, 0.35f));
                    // When the leg runs along x, the pool and post footprints are swapped so they
                    // stay oriented to the leg.
                    bool skew = Mathf.Abs(main.x) > 0.5f;
                    for (int i = 0; i <= N; i++)
                    {
                        Vector3 p0 = pt[i];
                        Vector3 crest = p0 + perp2 * rv;
                        // A station is used only if its crest is outside the rooms and there is
                        // floor 1.6 to either side, so the banks never sit in a wall.
                        if (!InTunnel(crest, 1.0f) || !OtFloor(crest + perp2 * 1.6f) || !OtFloor(crest - perp2 * 1.6f)) continue;
                        otS.water.AddPool(new Vector3(crest.x, y + 0.06f, crest.z),
                                          skew ? 1.15f : RollTime, skew ? RollTime : 1.15f,
                                          OtF() * 6.28f, OtF() * 6.28f, 0f, false);
                        // Stream bed: a flat ground-colour plate under the pool.
                        otS.Post(crest.x, crest.z, skew ? 0.8f : 0.5f, skew ? 0.5f : 0.8f,
                                 y, y + 0.02f, bank, false);
                        foreach (float side in new[] { -0.98f, 0.98f })  // low bank shoulders
                        {
                            Vector3 bk = crest + perp2 * side;
                            otS.Post(bk.x, bk.z, skew ? 0.8f : 0.2f, skew ? 0.2f : 0.8f,
                                     y, y + 0.28f, i % 3 == 0 ? moss : marker);
                        }
                        if (i % 5 == 0)   // fireflies hanging over the stream
                            otS.Glow(new Vector3(crest.x, y + AltarStepRise, crest.z), CaveKit.A(pal.waterGlow, 0.12f), 2f, 0, 0f, OtF());
                    }
                    break;
                // ------------------------------------------- FOREST: roots
                case Zone.Forest:
                    // A root arching across the path from wall to wall, its
                    // curve bowed up past the ceiling height, every tenth station.
                    for (int i = 6; i < N - 6; i += 10)
                    {
                        Vector3 p0 = pt[i];
                        if (!InTunnel(p0, 1.02f)) continue;
                        float f0 = OtEdge(p0, perp2, FarCell), f1 = OtEdge(p0, -perp2, FarCell);
                        Vector3 cl = p0 + perp2 * (f0 - 0.4f), cr = p0 - perp2 * (f1 - 0.4f);
                        float ht = OtCeil(p0);
                        // The control point is raised 1.55 × the ceiling height. A Bézier reaches
                        // only half of a control offset at its middle, so the crown ends near 0.78
                        // × the ceiling above the floor, plus the lift at the ends.
                        Vector3 jit = main * ((OtF() - 0.5f) * 3f), ov = jit + Vector3.up * (ht * 1.55f);
                        OtRoot(cl + Vector3.up * NarrOut, p0 + ov, cr + Vector3.up * NarrOut - jit * 0.5f,
                               0.55f + OtF() * 0.2f, 0.4f, pal.root, pal.glowA, i % 20 == 6);
                    }
                    break;
                // ------------------------------------ SWAMP: mushroom patches
                case Zone.Swamp:
                    // A coloured mushroom cluster against a random side wall
                    // every fifth station.
                    for (int i = 3; i < N - 3; i += 5)
                    {
                        Vector3 p0 = pt[i];
                        if (!InTunnel(p0, 1.0f)) continue;
                        // The wall is chosen at random for each station, so consecutive clusters
                        // may sit on the same side.
                        float sh = (otR.NextDouble() < 0.5 ? 1f : -1f);
                        float f0 = OtEdge(p0, perp2 * sh, FarCell);
                        Vector3 cl = p0 + perp2 * sh * (f0 - NormDmg);
                        CaveKit.MushroomCluster(otS, cl, 0.9f, 3 + otR.Next(3), OtShroomPal(pal, otR.Next(7)), otR);
                    }
                    break;
                // ------------------------------------------ RUINS: candles
                case Zone.Ruins:
                    // Wall candles, alternating sides every sixth station.
                    for (int i = 4; i < N - 4; i += 6)
                    {
                        Vector3 p0 = pt[i];
                        if (!InTunnel(p0, 1.0f)) continue;
                        // Stations step by 6 from 4, so i % 12 alternates between 4 and 10, which
                        // puts candles on alternating walls.
                        float side = i % 12 == 4 ? 1f : -1f;
                        float wd = OtEdge(p0, perp2 * side, FarCell);
                        CaveKit.Candles(otS, p0 + perp2 * side * (wd - 0.8f), pal, otR);
                    }
                    break;
                // ------------------------------------ ICE: frost along the floor
                case Zone.Ice:
                    // Thin frost sheets with a faint glowing seam, scattered
                    // across the path — flush decals, nothing to trip on.
                    for (int i = 0; i <= N; i += 3)
                    {
                        // Sheets are scattered up to 4 units either side of the line. Spots off
                        // the floor are then rejected.
                        Vector3 p0 = pt[i] + perp2 * ((OtF() - 0.5f) * 8.0f);
                        if (!InTunnel(p0, 0.9f) || !OtFloor(p0)) continue;
                        float w = 0.6f + OtF() * 1.4f, dep = 0.4f + OtF() * 0.8f;
                        otS.Post(p0.x, p0.z, w, dep, y, y + 0.03f, CaveKit.Prop(OtH("c8e8ff")));
                        otS.Post(p0.x, p0.z, w * 0.5f, 0.04f, y + 0.03f, y + 0.04f, CaveKit.Mul(pal.glowA, 0.45f), true);
                    }
                    break;
            }
        }

        // A rut-rail for one side of a carved leg.
        private void OtRail(Vector3 main, Vector3 perp, float m0, float m1, float s0, float s1, float y0, float y1, Color col)
        {
            // The corners are mapped from axis space back to world space. Min and max fix the
            // order because `main` or `perp` may point negatively.
            Vector3 lo = main * m0 + perp * s0, hi = main * m1 + perp * s1;
            float x0 = Mathf.Min(lo.x, hi.x), x1 = Mathf.Max(lo.x, hi.x);
            float z0 = Mathf.Min(lo.z, hi.z), z1 = Mathf.Max(lo.z, hi.z);
            otS.Box(otS.deco, new Vector3(x0, y0, z0), new Vector3(x1, y1, z1), col, false);
        }

        // A wrecked ore cart facing `f`, loaded with crystal shards.
        private void OtMinecart(Vector3 p, Vector3 f, CaveKit.Pal pal)
        {
            Color dark = OtPr("3a3532"), loot = OtPr("7a5634"), plate = OtPr("4e4640");
            // Four wheels.
            foreach (var s in new[] { (-0.62f, -0.5f), (0.62f, -0.5f), (-0.62f, 0.5f), (0.62f, 0.5f) })
                OtC(p, f, s.Item1, s.Item2, 0.08f, 0.22f, 0.12f, 0.50f, dark, false);
            // Two-tone body: a dark lower skirt between the wheels, topped by
            // a stained upper body.
            OtC(p, f, 0f, 0f, 0.60f, 0.85f, 0.35f, 0.50f, dark, false);
            OtC(p, f, 0f, 0f, 0.66f, 0.92f, 0.50f, 1.20f, loot, false);
            OtC(p, f, 0f, 0f, 0.70f, 0.96f, 1.12f, 1.26f, plate, false);       // rim
            foreach (float s in new[] { -0.5f, 0.5f })                         // iron strapping
                OtC(p, f, 0f, s, 0.69f, 0.06f, 0.50f, 1.12f, plate, false);
            OtC(p, f, 0f, 0f, 0.55f, 0.80f, 1.12f, 1.36f, CaveKit.Prop(Color.Lerp(pal.crystal, OtH("5a4030"), 0.50f)), false); // crystal-stained load
            for (int i = 0; i < 4; i++)                                        // crystal shards in the load
            {
                float jx = (OtF() - 0.5f) * 0.8f, jz = (OtF() - 0.5f) * 1.2f, tall = 0.2f + OtF() * 0.35f;
                OtC(p, f, jx, jz, 0.1f, 0.1f, 1.30f, 1.36f + tall, i % 2 == 0 ? CaveKit.Prop(pal.crystal) : pal.crystalCore, i % 2 == 1);
            }
            otS.Glow(p + Vector3.up * 1.6f, CaveKit.A(pal.crystal, 0.30f), 2.4f, 0, 0f, OtF());  // crystal light over the load
            OtC(p, f, 0f, 1.05f, 0.08f, 0.15f, 0.38f, 0.48f, dark, false);                     // coupling
        }

        // ----------------------------------------------------- walls
        // Every solid cell that borders walkable floor gets a wall face:
        // the first open neighbour gives its facing, a cell hash gives two
        // stable random values, and faces close to a room centre are flagged.
        private void OtWalls(Zone z, CaveKit.Pal pal, List<Vector2Int> order,
                             Dictionary<Vector2Int, Vector3> centers, Dictionary<Vector2Int, float> radii)
        {
            float y = otY;
            // The outer ring of cells is skipped, so the ±1 neighbour lookups below always stay
            // inside the grid.
            for (int gz = 1; gz < GridN - 1; gz++)
                for (int gx = 1; gx < GridN - 1; gx++)
                {
                    if (dFloor[GI(gx, gz)]) continue;
                    int dx = 0, dz = 0;
                    // When several neighbours are floor, the facing is picked in the order +x, −x,
                    // +z, −z. Only one face per cell is produced.
                    if (dFloor[GI(gx + 1, gz)]) dx = 1;
                    else if (dFloor[GI(gx - 1, gz)]) dx = -1;
                    else if (dFloor[GI(gx, gz + 1)]) dz = 1;
                    else if (dFloor[GI(gx, gz - 1)]) dz = -1;
                    else continue;
                    uint h = OtHash(gx, gz);
                    // The low and high 16 bits of the hash give two independent values in 0..1
                    // that stay the same for a cell on every build.
                    float r0 = (h & 0xFFFFu) / 65535f, r1 = ((h >> 16) & 0xFFFFu) / 65535f;
                    Vector3 cw = CellWorld(gx, gz);
                    Vector3 face = new Vector3(dx, 0f, dz);
                    Vector3 at = new Vector3(cw.x, y, cw.z) + face;
                    // The ceiling height is read from the open neighbour, since the solid cell's
                    // own value is not walkable space.
                    float ceil = dCeil[GI(gx + dx, gz + dz)];
                    bool nearRoom = false;
                    foreach (Vector2Int k in order)
                        if (Combat.Flat(at - centers[k]).magnitude < radii[k] * 1.2f) { nearRoom = true; break; }
                    OtWallCell(z, pal, at, face, ceil, nearRoom, r0, r1, h, gx + gz);
                }
        }
    }
}
