/*
 * Builds the floating plaza at height 170: the tiled floor and its colliders, the layered rock
 * beneath it, the outer rail, the central fountain with its hovering crystal, and the ring of
 * benches, lamps, trees and gateways. Most pieces are described as boxes through SB, SBAbs and
 * RingBoxes, with x and z measured from the plaza centre; lights placed beside those boxes use
 * world heights that add 170 to the box heights. The canopyTarget field decides which list SBAbs
 * fills, so BuildSkyUnderside and ElvenTree switch it and then restore or clear it. ElvenTree
 * draws all its variation from the SkyH hash, so a given seed always yields the same tree.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    /// <summary>Hub/praça: piso, base, parapeito, fonte, bancos, postes e árvores.</summary>
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Lays the floor as 2.4-thick prisms on a 4-unit grid that starts at -376, which is 373
        /// rounded up to a multiple of 4. Cells whose nearest point lies within 119 of the centre
        /// are split into four 2-unit cells, and so are 4-unit cells that are not wholly inside
        /// radius 373. Every 2-unit cell goes into the single sides mesh and reaches 2 below the
        /// floor, while each whole 4-unit cell gets its own part object. Walking collision comes
        /// from the box strips built at the end, not from these meshes.
        /// </summary>
        void BuildSkyFloor()
        {
            var parts = new Dictionary<long, WorldGen.MB>();
            var sides = new WorldGen.MB();
            float y = 170f, R2 = 139129f;
            float half = Mathf.Ceil(373f / 4f) * 4f;
            for (float zz = -half; zz < SkyRadius; zz += 4f)
                for (float xx = -half; xx < SkyRadius; xx += 4f)
                {
                    // fx and fz are the distances from the centre axes to the cell's nearest edge,
                    // so the test below compares the cell's closest point against 119 squared.
                    float fx = Mathf.Min(Mathf.Abs(xx), Mathf.Abs(xx + 4f));
                    float fz = Mathf.Min(Mathf.Abs(zz), Mathf.Abs(zz + 4f));
                    if (xx < 0f && xx + 4f > 0f) fx = 0f;
                    if (zz < 0f && zz + 4f > 0f) fz = 0f;
                    if (fx * fx + fz * fz >= 14161f)
                    {
                        Floor4(xx, zz, 4f);
                        continue;
                    }
                    for (int s = 0; s < 4; s++)
                        Floor4(xx + (s & 1) * 2f, zz + (s >> 1) * 2f, 2f);
                }
            // A 4-unit cell stays whole only when its farthest corner is within radius 373 (R2 is
            // 373 squared). Its key packs x0+768 above bit 20 and z0+768 below it, so x0=-376,
            // z0=0 gives (392<<20)|768. Cells of size 2 or less go to sides with their bottom at
            // y-s; any other cell recurses into quarters.
            void Floor4(float x0, float z0, float s) { if (s == 4f) { float mx = Mathf.Max(Mathf.Abs(z0), Mathf.Abs(z0 + 4f)), mz = Mathf.Max(Mathf.Abs(x0), Mathf.Abs(x0 + 4f)); if (mx * mx + mz * mz <= R2) { long k = ((long)(x0 + 768f) << 20) | (long)(z0 + 768f); if (!parts.ContainsKey(k)) parts.Add(k, new WorldGen.MB()); WorldGen.Prism(parts[k], x0, y, z0, x0 + 4f, y + 2.4f, z0 + 4f, 0.16f, 7, -1, -1, 0); return; } } if (s <= 2f + 1e-3f) { WorldGen.Prism(sides, x0, y - s, z0, x0 + s, y + 2.4f, z0 + s, 0.16f, 7, -1, -1, 0); return; } float hh = s / 2f; Floor4(x0, z0, hh); Floor4(x0 + hh, z0, hh); Floor4(x0, z0 + hh, hh); Floor4(x0 + hh, z0 + hh, hh); }
            GameObject pc = new GameObject("SkyFloor"); pc.transform.SetParent(skyRoot, false);
            // Builds one mesh object per kept cell, each from its own box list, with shadow
            // casting switched off.
            foreach (var kv in parts) { GameObject part3 = WorldGen.MakeObject(pc.transform, "SkyFloorPart", kv.Value, new WorldGen.MB(), gen.LitMat, gen.GlowMat, false); part3.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; }
            WorldGen.MakeObject(skyRoot, "SkyEdge", sides, new WorldGen.MB(), gen.LitMat, gen.GlowMat, false);
            // Adds collision as strips 8 deep along z. Each strip's width is the chord of the
            // SkyRadius circle at whichever of its centre or edges lies nearest z=0, so it spans
            // the disc over its whole depth; for cz=-8, cz2=-4 and h2=0, giving tHalf=SkyRadius.
            // Strips narrower than 2 are skipped. Each box is 2 tall and centred at y-1, so its
            // top meets the floor at 170.
            for (float cz = -SkyRadius; cz < SkyRadius; cz += 8f)
            {
                float cz2 = cz + 4f;
                float h2 = Mathf.Min(cz * cz, (cz + 8f) * (cz + 8f));
                float tHalf = Mathf.Sqrt(Mathf.Max(0f, SkyRadius * SkyRadius - Mathf.Min(cz2 * cz2, h2)));
                if (tHalf < 1f) continue;
                var seg = new GameObject("FloorCol");
                seg.transform.SetParent(skyRoot, false);
                seg.transform.position = new Vector3(0f, y - 1f, cz2);
                var certight = seg.AddComponent<BoxCollider>();
                certight.size = new Vector3(tHalf * 2f, 2f, 8f);
            }
        }
        /// <summary>
        /// Points canopyTarget at skyUnder while BuildSkyUndersideBoxes runs, so boxes routed
        /// through it, as SBAbs does, collect there; the previous target is then restored.
        /// </summary>
        void BuildSkyUnderside()
        {
            var prev = canopyTarget;
            canopyTarget = skyUnder;
            BuildSkyUndersideBoxes();
            canopyTarget = prev;
        }

        void BuildSkyUndersideBoxes()
        {
            string[] unc = { "d8d0c0", "c9c0ae", "b8ae9a", "a89e8a", "8a7a66", "6b5a48" };
            // Nine tiers lose 10.5% of SkyRadius each, so tier 8 keeps 16%, and sink 4.5 each,
            // from -6.7 down to -42.7. Cells are 27.975 wide (12 times 2.33125). A jitter of 0 to
            // 3 from srng trims the disc edge and lowers and thickens the box. The colour index is
            // k/2 plus jit/2, clamped to the last of six entries, so k=8 with jit 2.5 gives 5.
            for (int k = 0; k < 9; k++)
            {
                float R = SkyRadius * (1f - k * 0.105f);
                float yT = -2.2f - (k + 1) * 4.5f;
                float s = 12f * Mathf.Max(1f, 2.33125f);
                for (float z = -R; z < R; z += s)
                    for (float x = -R; x < R; x += s)
                    {
                        float bcx = x + s / 2f, bcz = z + s / 2f;
                        float jit = (float)srng.NextDouble() * 3f;
                        if (bcx * bcx + bcz * bcz > (R - jit) * (R - jit)) continue;
                        SB(bcx, yT - jit, bcz, s + 0.5f, 4.6f + jit, s + 0.5f, C(unc[k / 2 + (int)(jit / 2f) < unc.Length ? k / 2 + (int)(jit / 2f) : unc.Length - 1]), false);
                    }
            }
            // Ten spokes of ten boxes, each step moving 2.4 inward, 5.5 down and 0.15 thinner; the
            // last box (d=9) sits at radius 8.4 and y -59.5 and is 2.05 wide. Colours alternate
            // with d.
            for (int k = 0; k < 10; k++)
            {
                float rad = k / 10f * Mathf.PI * 2f + 0.3f;
                for (int d = 0; d < 10; d++)
                    SB(Mathf.Cos(rad) * (30f - d * 2.4f), -10f - d * 5.5f, Mathf.Sin(rad) * (30f - d * 2.4f),
                        3.4f - d * 0.15f, 6f, 3.4f - d * 0.15f, d % 2 == 0 ? C("") : C("5e4030"), false);
            }
            // Fourteen columns on a radius-7 ring offset by 0.5, each a stack of six boxes with
            // bottoms at y 74 to 114 in steps of 8; since each is 8.2 tall, neighbours overlap by
            // 0.2.
            for (int k = 0; k < 14; k++)
            {
                float ang = k / 14f * Mathf.PI * 2f;
                for (float zz = 74f; zz < 120f; zz += 8f)
                {
                    SBAbs(Mathf.Cos(ang) * 7f + 0.5f, zz, Mathf.Sin(ang) * 7f + 0.5f, 3.6f, 8.2f, 3.6f, (k & 1) == 0 ? C("") : C("7a5640"));
                }
            }
            // Six rim points at 15 degrees plus multiples of 60, set 0.6 outside SkyRadius. Each
            // gets a 40-tall glowing pillar starting at -40, a cap just below floor level, and
            // four thin glowing plates stepping inward by 2.2.
            for (int k = 0; k < 6; k++)
            {
                float ang = (k * 60f + 15f) * Mathf.Deg2Rad;
                float rcx = Mathf.Cos(ang) * (SkyRadius + 0.6f), rcz = Mathf.Sin(ang) * (SkyRadius + 0.6f);
                SB(rcx, -40f, rcz, 3f, 40f, 3f, C("bfeaff"), glow: true);
                SB(rcx, -0.4f, rcz, 4.4f, 0.5f, 4.4f, C(""), glow: true);
                for (int v = 1; v < 5; v++)
                {
                    float r = SkyRadius - v * 2.2f;
                    SB(Mathf.Cos(ang) * r, 0f, Mathf.Sin(ang) * r, 2.2f, 0.08f, 2.2f, C(""), glow: true);
                }
            }
        }

        /// <summary>
        /// Makes a non-colliding box centred on cx and cz, with y0 as its bottom and y0+sy as its
        /// top, and appends it to canopyTarget, or to skyDeco when no target is set.
        /// </summary>
        private void SBAbs(float cx, float y0, float cz, float sx, float sy, float sz, Color col)
        {
            var b = new WorldGen.Box { min = new Vector3(cx - sx / 2f, y0, cz - sz / 2f), max = new Vector3(cx + sx / 2f, y0 + sy, cz + sz / 2f), col = col, collide = false };
            (canopyTarget ?? skyDeco).Add(b);
        }
        /// <summary>
        /// Rounds to 569 ring segments.
        /// </summary>
        private static int RailSegs { get { return Mathf.RoundToInt(568.98303f); } }
        void BuildRail()
        {
            // Two rings at radius 372.4: a collidable base from 0 to 1.2, then a 0.18 gold band
            // that starts at 1.2 and so sits on top of it.
            RingBoxes(0f, 0f, 372.4f, RailSegs, 2.3f, 0f, 1.2f, C(""), true, false, -999f, 0f, C("ece6d8"));
            RingBoxes(0f, 0f, 372.4f, RailSegs, 2.5f, 1.2f, 0.18f, C("d9b75a"), false);
            // Places 114 posts at half-step angles, (i+0.5)/114 of a turn. Each post stacks a
            // shaft from 0 to 3.2, a cap from 3.2 to 3.5 and a glowing cube from 3.5, so the
            // pieces meet exactly.
            int rn = Mathf.RoundToInt(113.79661f);
            for (int i = 0; i < rn; i++)
            {
                float ang = (i + 0.5f) / rn * Mathf.PI * 2f;
                float rx = Mathf.Cos(ang) * 372.4f, rz = Mathf.Sin(ang) * 372.4f;
                SB(rx, 0f, rz, 1f, 3.2f, 1f, C("f8f4ec"), true, false);
                SB(rx, 3.2f, rz, 1.3f, 0.3f, 1.3f, C("d9b75a"), false);
                SB(rx, 3.5f, rz, 0.6f, 0.6f, 0.6f, C("ffe8a0"), false, true);
            }
        }

        void BuildFountain()
        {
            // The basin wall has radius 9.2 and 44 segments. The floor tiles are 1.7 wide and kept
            // only when their grid point lies within 8.3, since 68.89 is 8.3 squared.
            RingBoxes(0f, 0f, 9.2f, 44, StageH, 0f, 1f, C("f8f4ec"), true, false, -999f, 0f, C("efe9dc"));
            RingBoxes(0f, 0f, 9.2f, 44, 2f, 1f, 0.16f, C("d9b75a"), false);
            for (float z = -8.5f; z <= GalHalfW; z += 1.7f)
                for (float x = -8.5f; x <= GalHalfW; x += 1.7f)
                    if (x * x + z * z < 68.89f) SB(x, 0f, z, 1.7f, GlBallR, 1.7f, C(""), false);
            // The central pieces sit on one another: plinth to 3.2, bowl from 3.2 to 3.7, column
            // from 3.8 to 7.0, cap from 7.0 to 7.4, and a glowing water plate from 7.4.
            RingBoxes(0f, 0f, 2f, 16, 1.6f, 0f, 3.2f, C(""), true);
            SB(0f, 0f, 0f, 3f, 3.2f, 3f, C("ece6d8"), true, false);
            RingBoxes(0f, 0f, 4.2f, 28, 1.4f, 3.2f, 0.6f, C("f8f4ec"), false);
            SB(0f, 3.2f, 0f, 7.2f, 0.5f, 7.2f, C("efe9dc"));
            SB(0f, 3.8f, 0f, 1.2f, 3.2f, 1.2f, C(""));
            SB(0f, 7f, 0f, 3.2f, 0.4f, 3.2f, C("d9b75a"));
            SB(0f, 7.4f, 0f, 2.6f, 0.1f, 2.6f, C("9ae6ff"), false, true);
            // i steps by 2, so the four statues stand on the rim at 0, 90, 180 and 270 degrees.
            for (int i = 0; i < 8; i += 2)
            {
                float ang = i * 45f * Mathf.Deg2Rad;
                float sx = Mathf.Cos(ang) * 9.2f, sz = Mathf.Sin(ang) * 9.2f;
                SB(sx, 1f, sz, 1.4f, 0.6f, 1.4f, C(""));
                SB(sx, 1.6f, sz, 0.8f, 2f, 0.6f, C("f8f4ec"));
                SB(sx, 3.6f, sz, 0.6f, 0.6f, 0.6f, C("f8f4ec"));
                SB(sx, 2f, sz, 1.8f, 0.3f, 0.3f, C("d9b75a"));
            }
            fountainTop = new Vector3(0f, 177.6f, 0f);
            FountainFx.Build(skyRoot, new Vector3(0f, 170f, 0f));
            // The crystal pivot hangs at world height 185. The core has zero spin but bobs by 0.6
            // at speed 0.8. Eight shards circle top at radius 6.5, their heights waving by 1.2
            // twice per lap, and the Orbit pivot spins them at (0, -24, 0). Shards take indices 1
            // to 8 after the core's 0.
            Transform flyer = VoxelFactory.Pivot(skyRoot, new Vector3(0f, 185f, 0f), "EnergyCrystal");
            Vector3 top = flyer.position;
            Transform core = VoxelFactory.Pivot(flyer, Vector3.zero, "Core");

            CrystalFx.Create(core, top, GalHalfW, C("63e6ff"), 0, true);
            var spinner = core.gameObject.AddComponent<Spinner>();
            spinner.speed = new Vector3(0f, 0f, 0f);
            spinner.bobAmount = 0.6f;
            spinner.bobSpeed = 0.8f;
            Transform orbit = VoxelFactory.Pivot(flyer, Vector3.zero, "Orbit");
            for (int i = 0; i < 8; i++)
            {
                float ang = i / 8f * Mathf.PI * 2f;
                Vector3 op = top + new Vector3(Mathf.Cos(ang) * 6.5f, Mathf.Sin(ang * 2f) * 1.2f, Mathf.Sin(ang) * 6.5f);
                CrystalFx.Create(orbit, op, 1.2f, i % 2 == 0 ? C("") : C(""), i + 1, false);
            }
            orbit.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, -24f, 0f);
            // The rune ring sits 4.5 below the crystal. The point light is parented to flyer, so
            // it follows the crystal.
            RuneCircle.Create(flyer, top + new Vector3(0f, -4.5f, 0f), 4.2f, new Color(0.55f, 0.95f, 1f, 0.6f), 30f);
            LightPillar.Create(skyRoot, new Vector3(0f, 177.8f, 0f), 4.6f, 1.4f, C(""));
            GameObject cl = new GameObject("CrystalLight"); cl.transform.SetParent(flyer, false);
            Light l = cl.AddComponent<Light>();
            l.type = LightType.Point; l.color = C("8af0ff"); l.range = 42; l.intensity = 1.6f;
            skyCrystal = flyer;
            // The interaction point lies at z -10.5, 1.3 beyond the basin rim at 9.2, and triggers
            // within radius 3.2.
            interactables.Add(new Interactable { pos = new Vector3(0f, 170f, -10.5f), radius = 3.2f, prompt = "Fonte da Luz Eterna", use = OpenFountainDialog });
        }

        void BuildPlazaRing()
        {
            // Sixteen benches stand on radius 22.5, offset by 11.25 degrees so none falls on an
            // axis. xv is true when a bench lies within about 45 degrees of the z axis (|cos|
            // below 0.7). Such a bench runs along x; any other runs along z. The gold backrest is
            // pushed 0.45 outward along the bench's radial axis.
            for (int i = 0; i < 16; i++)
            {
                float ang = (i * 22.5f + 11.25f) * Mathf.Deg2Rad;
                float R = 22.5f;
                float x = Mathf.Cos(ang) * R, z = Mathf.Sin(ang) * R;
                bool xv = Mathf.Abs(Mathf.Cos(ang)) < 0.7f;
                SB(x, 0f, z, xv ? 2.6f : 0.9f, 0.5f, xv ? 0.9f : 2.6f, C(""));
                SB(x + (xv ? 0f : Mathf.Sign(x) * 0.45f), 0.5f, z + (xv ? Mathf.Sign(z) * 0.45f : 0f), xv ? 2.6f : 0.2f, 0.7f, xv ? 0.2f : 2.6f, C("d9b75a"));
                float faceYaw = Mathf.Atan2(-x, -z) * Mathf.Rad2Deg;
                // Benches near the z axis take TreeGuideArtS when z is positive and 0 otherwise;
                // the others take -90 for positive x and 90 otherwise.
                if (xv) faceYaw = z > 0 ? TreeGuideArtS : 0f; else faceYaw = x > 0 ? -90f : 90f;
                seats.Add(new Seat { pos = new Vector3(x, 170f, z), yaw = faceYaw, label = "Sentar no banco" });
                {
                    // Each bench has a planter behind it at radius 26. Its two flowers take
                    // colours i%4 and (i+1)%4 from fc.
                    float lR = 26f;
                    SB(Mathf.Cos(ang) * lR, 0f, Mathf.Sin(ang) * lR, 2.4f, 0.5f, 2.4f, C(""), true);
                    SB(Mathf.Cos(ang) * lR, 0.5f, Mathf.Sin(ang) * lR, 2f, 0.35f, 2f, C("7cc45f"));
                    string[] fc = { "ff8fc0", "ffd23f", "ffffff", "b88aff" };
                    SB(Mathf.Cos(ang) * lR + 0.4f, 0.85f, Mathf.Sin(ang) * lR, 0.3f, 0.3f, 0.3f, C(fc[i % 4]));
                    SB(Mathf.Cos(ang) * lR - 0.5f, 0.85f, Mathf.Sin(ang) * lR + 0.3f, 0.3f, 0.3f, 0.3f, C(fc[(i + 1) % 4]));
                }
            }
            // Eight lamps stand at radius 15.5 between the axes. Each night light sits at 174,
            // near the glowing head that starts at 170+3.6.
            for (int p = 0; p < 8; p++)
            {
                float ang = (p * 45f + 22.5f) * Mathf.Deg2Rad;
                float lx = Mathf.Cos(ang) * 15.5f, lz = Mathf.Sin(ang) * 15.5f;
                SB(lx, 0f, lz, 0.4f, 3.6f, 0.4f, C("d9b75a"), true);
                SB(lx, 3.6f, lz, 0.7f, 0.7f, 0.7f, C(""), glow: true, collide: false);
                AddNightLight(new Vector3(lx, 174f, lz), C(""), 11f, 1.3f);
            }

            // Posts line both sides of four avenues, 5.4 off the axis, from GlHalf outward in
            // steps of 13 while below 108. Every avenue skips distances between 52 and 68, and the
            // +z avenue also skips 50 to 112, so it has no posts beyond 50. postN counts each post
            // placed on any avenue, so alternate posts get a light.
            int postN = 0;
            Vector2[] crossDirs = { new Vector2(1f, 0f), new Vector2(-1f, 0f), new Vector2(0f, 1f), new Vector2(0f, -1f) };
            for (int c = 0; c < 4; c++)
            {
                Vector2 perp = new Vector2(-crossDirs[c].y, crossDirs[c].x);
                for (float dist = GlHalf; dist < 108f; dist += 13f)
                {
                    if (dist > 52f && dist < 68f) continue;
                    for (int side = -1; side <= 1; side += 2)
                    {
                        Vector2 p = crossDirs[c] * dist + perp * 5.4f * side;
                        if (crossDirs[c].y > 0f && dist > 50f && dist < 112f) continue;
                        SB(p.x, 0f, p.y, 0.35f, 3.2f, 0.35f, C("d9b75a"), true);
                        SB(p.x, 3.2f, p.y, 0.9f, 0.15f, 0.9f, C("d9b75a"));
                        SB(p.x, 3.35f, p.y, 0.55f, 0.55f, 0.55f, C("ffe8a0"), glow: true, collide: false);
                        if ((postN++ & 1) == 0)
                            AddNightLight(new Vector3(p.x, 173.6f, p.y), C("ffe0a0"), 10f, 1.2f);
                    }
                }
            }

            // Eight trees on radius TrSpeed at the lamp angles, scale 1.5, each seeded with p.
            for (int p = 0; p < 8; p++)
            {
                float a8 = (p * 45f + 22.5f) * Mathf.Deg2Rad;
                ElvenTree(Mathf.Cos(a8) * TrSpeed, Mathf.Sin(a8) * TrSpeed, 1.5f, p);
            }

            // A gate stands 29.5 out on each axis. Two pillars of height TrRibWide sit 4.6 to
            // either side of the avenue. The 10.4 lintel runs across the avenue, which is along z
            // when the avenue runs along x (pX).
            for (int c = 0; c < 4; c++)
            {
                Vector2 dlc = crossDirs[c];
                Vector2 perp = new Vector2(-dlc.y, dlc.x);
                Vector2 mp = dlc * 29.5f;
                for (int side = -1; side <= 1; side += 2)
                {
                    Vector2 p = mp + perp * 4.6f * side;
                    SB(p.x, 0f, p.y, 1.2f, TrRibWide, 1.2f, C("f8f4ec"), true);
                    SB(p.x, TrRibWide, p.y, 1.5f, 0.4f, 1.5f, C("d9b75a"));
                }

                bool pX = dlc.x != 0f;
                SB(mp.x, TrRibWide, mp.y, pX ? 1.2f : 10.4f, 1f, pX ? 10.4f : 1.2f, C("f8f4ec"), false);
                SB(mp.x, RWallH, mp.y, pX ? 0.8f : 6f, 0.8f, pX ? 6f : 0.8f, C("d9b75a"), false);
                SB(mp.x, 8.3f, mp.y, 0.6f, 0.6f, 0.6f, C(""), false, true);
            }
        }
        /// <summary>
        /// Mixes seed and k with multiplies, xors and shifts, keeps the low 24 bits and divides by
        /// 2^24, giving a value in [0, 1) whose maximum is 16777215/16777216. The same inputs
        /// always give the same value.
        /// </summary>
        static float SkyH(int seed, int k)
        {
            int h = seed * 73856093 ^ k * 19349663 ^ unchecked((int)0x9E3779B9);
            h = (h ^ (int)((uint)h >> 13)) * 1540483477;
            return (uint)((h ^ (int)((uint)h >> 15)) & 0xFFFFFF) / 16777216f;
        }
        static Color Leafy(Color c) { c.a = 0.42f; return c; }

        /// <summary>
        /// SkyH keys used here: 77 to 79 for colour, 1 for height, 2 for twig count, 10+ and 20+
        /// for each twig's angle and start height, and 30+, 40+, 50+ and 60+ for each twig tip.
        /// </summary>
        void ElvenTree(float x, float z, float s, int seed, bool fade = true)
        {
            Color bark = C("f0eee8"); bark.a = 0.8f;
            Color bark2 = C("dedad2"); bark2.a = 0.8f;
            Color gold = C("d9b75a");
            string[][] palettes = {
                new[]{ "6fc49a","8fd6b0","c8f0d8" }, new[]{ "e0b850","f0d880","fff0b8" },
                new[]{ "f0a0c8","ffc8e0","ffe8f2" }, new[]{ "7ab8e0","a8d8f6","e0f4ff" },
                new[]{ "3f8a4a","5aa85a","8fd070" }, new[]{ "c86a3a","e89a4a","f6c870" },
                new[]{ "9a7ad0","b8a0e8","e0d0ff" }, new[]{ "d8d8e8","f0f0f8","ffffff" },
                new[]{ "4a9a8a","6ac0a8","a8e8d0" } };
            // hueJ lies in [-0.5, 0.5) and valJ in [0.88, 1.08). Tw scales a palette colour by
            // valJ plus or minus 0.06, raises red by up to 0.04 and lowers blue by up to 0.03
            // (reversed for negative hueJ), and forces alpha to 1.
            string[] pal = palettes[(int)(SkyH(seed, 77) * palettes.Length) % palettes.Length];
            float hueJ = SkyH(seed, 78) - 0.5f;
            float valJ = 0.88f + SkyH(seed, 79) * 0.2f;
            Color Tw(string hex, int k) { Color cc = C(hex) * (valJ + (SkyH(seed, 90 + k) - 0.5f) * 0.12f); cc.r += hueJ * 0.08f; cc.b -= hueJ * 0.06f; cc.a = 1f; return cc; }
            Color dark = Tw(pal[0], 0), mid = Tw(pal[1], 1), light = Tw(pal[2], 2);
            // top ranges from 4.2 to 5.8 times s, so from 6.3 to 8.7 at s=1.5.
            float top = (4.2f + SkyH(seed, 1) * 1.6f) * s;


            Vector2[] cd = { new Vector2(1f, 0f), new Vector2(-1f, 0f), new Vector2(0f, 1f), new Vector2(0f, -1f) };
            // Four roots sit 0.7s out from the trunk, each longer along its own direction.
            for (int c = 0; c < 4; c++)
                SB(x + cd[c].x * 0.7f * s, 0f, z + cd[c].y * 0.7f * s, (cd[c].x != 0 ? 0.9f : 0.5f) * s, 0.45f * s, (cd[c].y != 0 ? 0.9f : 0.5f) * s, bark2, false);
            // The trunk has three segments, spanning 0 to 0.35, 0.35 to 0.70 and 0.70 to 1.02 of
            // top, with a gold band at 0.33 of top.
            SB(x, 0f, z, 1.2f * s, top * 0.35f, 1.2f * s, bark, true);
            SB(x, top * 0.35f, z, 1f * s, top * 0.35f, 1f * s, bark, true);
            SB(x, top * 0.7f, z, 0.8f * s, top * 0.32f, 0.8f * s, bark, true);
            SB(x, top * 0.33f, z, 1.26f * s, 0.18f * s, 1.26f * s, gold);

            var twigs = new List<Vector3>();
            {
                // Three or four twigs, evenly spaced plus up to a fifth of a turn of jitter. Each
                // is three cubes stepping 0.75s outward and 0.35s up from a start at 0.6 to 0.9 of
                // top. The tip recorded for the leaf clumps lies 2.6s out and 1.2s above the
                // start.
                int twN = 3 + (int)(SkyH(seed, 2) * 2f);
                for (int t = 0; t < twN; t++)
                {
                    float ang = ((float)t / twN + SkyH(seed, 10 + t) * 0.2f) * Mathf.PI * 2f;
                    Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                    float start = top * (0.6f + SkyH(seed, 20 + t) * 0.3f);
                    for (int j = 1; j <= 3; j++)
                    {
                        Vector2 q = new Vector2(x, z) + dir * j * 0.75f * s;
                        SB(q.x, start + j * 0.35f * s, q.y, NarrIn * s, NarrIn * s, NarrIn * s, bark2, false);
                    }
                    Vector2 end = new Vector2(x, z) + dir * 2.6f * s;
                    twigs.Add(new Vector3(end.x, start + 1.2f * s, end.y));
                }
            }
            // With fade, a fresh list registered in canopyLists becomes canopyTarget, so the
            // leaves and lanterns below collect separately from the trunk.
            if (fade) { canopyTarget = new List<WorldGen.Box>(); canopyLists.Add(canopyTarget); }
            int roi = 0; UnityEngine.Color ros = UnityEngine.Color.black;
            // Five translucent canopy layers, stacked from top-0.2s upward, mostly narrowing and
            // slightly offset.
            SB(x, top - 0.2f * s, z, 4.6f * s, 0.9f * s, 4.6f * s, Leafy(UnityEngine.Color.Lerp(dark, UnityEngine.Color.black, 0.12f)), glow: false);
            SB(x, top + 0.7f * s, z, 5.4f * s, 1.3f * s, 5.4f * s, Leafy(dark));
            SB(x + 0.3f * s, top + 2f * s, z - 0.2f * s, 4.2f * s, 1.2f * s, 4.2f * s, Leafy(mid), false);
            SB(x - 0.2f * s, top + 3.2f * s, z + 0.2f * s, 2.8f * s, 1f * s, 2.8f * s, Leafy(mid));
            SB(x, top + 4.2f * s, z, 1.6f * s, 0.8f * s, 1.6f * s, Leafy(light));
            for (int tIdx = 0; tIdx < twigs.Count; tIdx++)
            {
                Vector3 tip = twigs[tIdx];
                // Each tip gets two leaf clumps of size 1.4 to 2.6 times s.
                float s2 = (1.4f + SkyH(seed, 30 + tIdx) * 1.2f) * s;
                var ccK = UnityEngine.Color.Lerp(dark, mid, SkyH(seed, 50 + tIdx));
                SB(tip.x, tip.y - 0.3f * s, tip.z, s2, s2 * 0.55f, s2, Leafy(UnityEngine.Color.Lerp(ccK, UnityEngine.Color.black, 0.1f)), false);
                SB(tip.x, tip.y + s2 * 0.25f, tip.z, s2 * 0.8f, s2 * 0.5f, s2 * 0.8f, Leafy(UnityEngine.Color.Lerp(mid, light, SkyH(seed, 60 + tIdx))), false);
                // With a 0.55 chance, a lantern hangs from the tip: a thin gold cord, a glowing
                // cube, and a small glow at the cube's world centre, 0.19 being half its 0.38
                // height.
                if (SkyH(seed, 40 + tIdx) < 0.55f)
                {
                    SB(tip.x, tip.y - 0.9f * s, tip.z, 0.06f, 0.6f * s, 0.06f, gold, glow: false);
                    UnityEngine.Color pc = C(tIdx % 2 == 0 ? "ffe8a0" : "bff6ff");
                    SB(tip.x, tip.y - 1.25f * s, tip.z, 0.32f, 0.38f, 0.32f, pc, glow: true);
                    AddNightGlow(new UnityEngine.Vector3(tip.x, 170f + tip.y - 1.25f * s + 0.19f, tip.z), pc, 4f, 0f, false, 1.4f, 0f, (UnityEngine.Vector3?)null, 0f, 0.85f, 0.55f);
                    roi++; ros += pc;
                }
            }
            // Clears canopyTarget, so SBAbs falls back to skyDeco afterwards.
            canopyTarget = null;
            // When there is at least one lantern, adds one wide glow at 0.8 of top, coloured with
            // the mean of the lantern colours; for example, one of each colour gives their
            // average.
            if (roi > 0) AddNightGlow(new UnityEngine.Vector3(x, 170f + top * 0.8f, z), ros / roi, 8f * Mathf.Max(0.8f, s), 0.75f, true, 0f, 7.5f * s, new UnityEngine.Vector3(x, 170f, z), 0f, 0f, 0.42f);
        }
    }
}
