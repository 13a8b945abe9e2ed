/*
 * Places and presents the world-side pieces of imperial territory sites. It searches near a
 * territory core for a flat, walkable spot using the world generator's walkability and ground
 * height. It assembles a tavern and a produce cart from voxel cubes under a given parent
 * transform. It draws floating labels and minimap badges for guild boards, contracts boards and
 * architects, and renders the contracts board window. That window reads a territory from
 * WorldTerritories by terrUiId and passes hire clicks to TerrHire with a length of 7 or 30 days.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Multiplayer;
using Unity.Services.Leaderboards;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// True only when the shrine position array exists and holds exactly one entry per
        /// territory, so a length that no longer matches WorldTerritories.Count reads as not ready.
        /// </summary>
        bool TerrShrineReady { get { return terrShrinePos != null && terrShrinePos.Length == WorldTerritories.Count; } }
        /// <summary>
        /// Tries rings at radius 11, 14, 17 and 20 (r steps by 3 and 23 exceeds 22), each sampled
        /// at 16 evenly spaced angles, and returns the first candidate that passes both the
        /// walkability and slope tests, so nearer rings win. If all 64 candidates fail, it falls
        /// back to a point 12 units along +x from the core, snapped to ground height with no
        /// walkability check.
        /// </summary>
        Vector3 FindTerrShrineSpot(Vector3 core)
        {
            for (float r = 11f; r <= 22f; r += 3f)
                for (int tries = 0; tries < 16; tries++)
                {
                    // The 0.4 rad offset rotates the whole sample pattern: tries 0 gives 0.4 rad,
                    // and tries 4 gives 0.4 + π/2.
                    float a = tries / 16f * Mathf.PI * 2f + 0.4f;
                    float x = core.x + Mathf.Cos(a) * r, z = core.z + Mathf.Sin(a) * r;
                    // Flooring maps world coordinates to grid cells, so x = -0.5 lands in cell -1,
                    // not 0.
                    int ix = Mathf.FloorToInt(x), iz = Mathf.FloorToInt(z);
                    // The centre cell and the four cells two steps away must all be walkable,
                    // which keeps the spot away from the rim of a walkable patch.
                    if (!gen.Walkable(ix, iz) || !gen.Walkable(ix + 2, iz) || !gen.Walkable(ix - 2, iz) || !gen.Walkable(ix, iz + 2) || !gen.Walkable(ix, iz - 2)) continue;
                    float y = gen.Ground(x, z);
                    // The slope is sampled only toward +x and +z, 2 units out. Either height
                    // difference above NormDmg rejects the spot.
                    if (Mathf.Abs(gen.Ground(x + 2f, z) - y) > NormDmg || Mathf.Abs(gen.Ground(x, z + 2f) - y) > NormDmg) continue;
                    return new Vector3(x, y, z);
                }
            // Fallback used only when the search loop found nothing.
            float gy = gen.Ground(core.x + 12f, core.z);
            return new Vector3(core.x + 12f, gy, core.z);
        }

        /// <summary>
        /// Every part is a cube parented to p at a local offset, so the whole building moves and
        /// rotates with p. colA tints the roof tiers, and colB tints the ridge beam and the
        /// entrance cloth. The rest uses the fixed palette below.
        /// </summary>
        void TerrTavernModel(Transform p, Color colA, Color colB)
        {
            // The palette is rebuilt through C on every call. The same few colours are shared
            // across many cubes.
            var wood = C("a87448"); var gl = C("b8e8ff"); var wl = C("b88a58"); var dk = C("a07848"); var stone = C("8c8780");
            // Floor planks
            for (int x = 0; x < 9; x++) VoxelFactory.Cube(p, new Vector3(-2.8f + x * RollTime, 0.08f, 0.2f), new Vector3(RollTime, 0.16f, 5.6f), x % 2 == 0 ? wl : dk, false, x == 4, true);
            // The foundation sits at the same height and depth as the nine planks and overlaps
            // them.
            VoxelFactory.Cube(p, new Vector3(0, 0.08f, 0.2f), new Vector3(6.3f, 0.15f, 5.6f), dk, false, true, true); // foundation

            // Bar counter
            VoxelFactory.Cube(p, new Vector3(0, 0.6f, 0f), new Vector3(3.2f, 0.9f, 0.6f), wood, false, true, true);
            VoxelFactory.Cube(p, new Vector3(0, NormDmg, -0.04f), new Vector3(GalHoldY, 0.1f, 0.8f), C("c08a52"), false, false, true); // counter top
            // The three panels sit at x = -1.2, 0 and 1.2. The indoor tables reuse these x
            // positions.
            for (int i = 0; i < 3; i++) VoxelFactory.Cube(p, new Vector3(-1.2f + i * 1.2f, 0.6f, -0.31f), new Vector3(0.8f, 0.6f, 0.02f), gl, false, false, true); // front panels
            // bar stools
            for (int s = 0; s < 4; s++)
            {
                // The stools step 0.72 apart: x = -1.1, -0.38, 0.34, 1.06.
                var sb = new Vector3(-1.1f + s * 0.72f, 1.25f, TrSitBack);
                VoxelFactory.Cube(p, sb, new Vector3(0.16f, 0.2f, 0.16f), C("c08a52"), false, false, true);
                // The seat sits 0.11 above the stool block's centre.
                VoxelFactory.Cube(p, sb + new Vector3(0f, 0.11f, 0f), new Vector3(0.14f, 0.03f, 0.14f), C("6a5a4a"), false, false, true);
            }

            // Tables
            for (int t = 0; t < 3; t++)
            {
                var tq = new Vector3(-1.2f + t * 1.2f, 0.62f, 2.15f);
                VoxelFactory.Cube(p, tq, new Vector3(0.9f, 0.9f, 0.9f), wood, false, false, true); // table
                VoxelFactory.Cube(p, tq + new Vector3(0, 0, -0.46f), new Vector3(RollTime, RollTime, 0.02f), wl, false, false, true); // top lip
                // Two side pieces per table, offset along x by HomeSeaLevel and NarrOut.
                foreach (float lx in new[] { HomeSeaLevel, NarrOut }) VoxelFactory.Cube(p, tq + new Vector3(lx, 0f, 0f), new Vector3(0.06f, 0.94f, 0.94f), C("3e434c"), false, false, true);
                VoxelFactory.Cube(p, tq + new Vector3(0, TrSitBack, -0.52f), new Vector3(0.08f, 0.08f, 0.1f), C("c9a24a"), false, false, true);
            }

            // Window fronts with mullions + sill
            VoxelFactory.Cube(p, new Vector3(0, 0.12f, 2.15f), new Vector3(RippleSpeed, 0.16f, 0.9f), gl, false, false, true); // front step sill
            // The back wall is 6.3 wide, matching the foundation, and sits at z = 2.85 behind the
            // tables.
            VoxelFactory.Cube(p, new Vector3(0f, 1.6f, 2.85f), new Vector3(6.3f, 3f, 0.2f), C("303a48"), false, true, true); // frame wall
            // Five mullions 1.5 apart at x = -3, -1.5, 0, 1.5 and 3, set just in front of the wall
            // at z = 2.74.
            for (int i = 0; i < 5; i++)
                VoxelFactory.Cube(p, new Vector3(-3f + i * 1.5f, 1.6f, 2.74f), new Vector3(0.18f, 3f, 0.06f), gl, false, false, true);
            // low ledge along the wall
            VoxelFactory.Cube(p, new Vector3(0f, 0.35f, 2.74f), new Vector3(6.3f, 0.5f, 0.06f), stone, false, false, true);
            // corner walls
            foreach (int s in new[] { -1, 1 })
            {
                // s = -1 and 1 mirror each side wall and its two posts to x = ±3.05.
                VoxelFactory.Cube(p, new Vector3(s * 3.05f, 1.6f, 1.6f), new Vector3(0.2f, 3f, 2.5f), C("303a48"), false, true, true);
                VoxelFactory.Cube(p, new Vector3(s * 3.05f, 1.6f, GalHBx1), new Vector3(0.22f, 3f, 0.22f), gl, false, false, true);
                VoxelFactory.Cube(p, new Vector3(s * 3.05f, 1.6f, NarrOut), new Vector3(0.22f, 3f, 0.22f), gl, false, false, true);
            }

            // Stepped roof
            for (int s = 0; s < 6; s++)
            {
                // There are six tiers. Each rises 0.28, from y = 3.15 at s = 0 to 4.55 at s = 5,
                // and narrows by NormDmg per step, giving a stepped silhouette.
                float y = 3.15f + s * 0.28f, w = 6.9f - s * NormDmg;
                // Even tiers use colA. Odd tiers use colA darkened 15% toward black, which makes
                // the steps read as stripes.
                var col = s % 2 == 0 ? colA : Color.Lerp(colA, Color.black, 0.15f);
                VoxelFactory.Cube(p, new Vector3(0, y, NarrOut), new Vector3(w, 0.28f, 6.2f), col, false, false, true);
            }
            VoxelFactory.Cube(p, new Vector3(0, QdHold, NarrOut), new Vector3(NarrOut, 0.12f, 6.3f), colB, false, false, true); // ridge beam

            // Chimney + sign rod
            VoxelFactory.Cube(p, new Vector3(RuneTrigger, 4.1f, 1.6f), new Vector3(0.5f, 1.4f, 0.5f), stone, false, false, true); // chimney
            // The rod and the cloth below it hang at the entrance side, z = -2.75, opposite the
            // back wall.
            VoxelFactory.Cube(p, new Vector3(-2.6f, 2.95f, -2.75f), new Vector3(1.2f, 0.08f, 0.08f), gl, false, false, true); // rod

            // Noren (cloth curtain) at the entrance
            VoxelFactory.Cube(p, new Vector3(-2.3f, 2.5f, -2.75f), new Vector3(0.9f, 0.62f, 0.06f), colB, false, false, true);
            // The emblem pieces pass true as the first flag, unlike the cloth behind them. They
            // sit slightly further out in z so they render in front of it.
            VoxelFactory.Cube(p, new Vector3(-2.3f, 2.5f, -2.79f), new Vector3(0.26f, NarrOut, 0.02f), C("c08a52"), true, false, false); // emblem
            VoxelFactory.Cube(p, new Vector3(-2.3f, 2.68f, -2.8f), new Vector3(0.24f, 0.06f, 0.02f), C("ffd2b0"), true, false, false);

            // Outdoor tables with benches
            foreach (float ox in new[] { -1.7f, KPersp })
            {
                // Two outdoor sets at x = -1.7 and KPersp, both at z = -1.7 on the entrance side.
                var q = new Vector3(ox, 0f, -1.7f);
                VoxelFactory.Cube(p, q + new Vector3(0f, 0.78f, 0f), new Vector3(1.3f, 0.08f, 0.8f), wl, false, true, true); // table top
                VoxelFactory.Cube(p, q + new Vector3(0f, NarrIn, 0f), new Vector3(0.14f, 0.66f, 0.14f), gl, false, false, true); // leg
                VoxelFactory.Cube(p, q + new Vector3(0f, 0.16f, 0f), new Vector3(0.6f, 0.06f, 0.4f), gl, false, false, true); // foot
                // One bench on each side of the table, at z = ±0.75.
                foreach (float bz in new[] { -0.75f, 0.75f }) VoxelFactory.Cube(p, q + new Vector3(0f, NarrIn, bz), new Vector3(1.2f, 0.08f, NarrOut), wood, false, false, true); // benches
                VoxelFactory.Cube(p, q + new Vector3(NarrOut, 0.9f, 0.1f), new Vector3(0.14f, 0.18f, 0.14f), C("c08a52"), false, false, true);
                VoxelFactory.Cube(p, q + new Vector3(HomeSeaLevel, TrSitHeight, TrSitBack), new Vector3(NarrOut, 0.06f, NarrOut), C(""), false, false, true);
                VoxelFactory.Cube(p, q + new Vector3(HomeSeaLevel, 0.9f, TrSitBack), new Vector3(0.16f, 0.06f, 0.16f), C("c86a3a"), false, false, true);
            }

            // Lanterns
            foreach (int s in new[] { -1, 1 })
                VoxelFactory.Cube(p, new Vector3(s * 2.9f, 2.4f, GalHAz0), new Vector3(0.22f, 0.28f, 0.22f), C("ffe0a0"), true, false, true);
        }

        /// <summary>
        /// Builds the cart from cubes under p, in the same way as the tavern. colA and colB
        /// alternate across the canopy slats. The rest uses the fixed palette.
        /// </summary>
        void TerrCartModel(Transform p, Color colA, Color colB)
        {
            var wood = C("a87448"); var dk = C("a07848"); var wh = C("d8c49a");
            // Low bed, rails and a tail board on the same deck
            VoxelFactory.Cube(p, new Vector3(0, TrSitHeight, 0f), new Vector3(GainLife, 0.12f, 1.3f), wood, false, true, true);
            // Side rails at z = ±0.62, just inside the 1.3-deep bed.
            foreach (int s in new[] { -1, 1 }) VoxelFactory.Cube(p, new Vector3(0, 1.08f, s * 0.62f), new Vector3(GainLife, HouseFloorY, 0.08f), dk, false, false, true); // side rails
            // End boards at x = ±1.28, closing the bed's length.
            foreach (int s in new[] { -1, 1 }) VoxelFactory.Cube(p, new Vector3(s * 1.28f, 1.08f, 0f), new Vector3(0.08f, HouseFloorY, 1.3f), dk, false, false, true); // tail + nose boards

            // Two big wheels with spokes
            foreach (int s in new[] { -1, 1 })
            {
                // Wheels at z = ±0.78 sit outside the bed's 0.65 half-depth, so they show beside
                // it.
                var q = new Vector3(0.2f, 0.5f, s * 0.78f);
                VoxelFactory.Cube(p, q, new Vector3(0.9f, 0.9f, 0.1f), dk, false, false, true); // tyre
                VoxelFactory.Cube(p, q, new Vector3(RollTime, RollTime, 0.12f), wood, false, false, true); // rim
                VoxelFactory.Cube(p, q, new Vector3(0.16f, 0.16f, 0.16f), wh, false, false, true); // hub
                // Each wheel gets a single spoke, turned 45 degrees about z.
                VoxelFactory.Cube(p, q, new Vector3(0.08f, 0.8f, 0.13f), dk, false, false, true).transform.localRotation = Quaternion.Euler(0, 0, 45); // spoke
            }
            // Both shafts sit ahead of the bed at x = -1.9 and tilt by AltarTopR degrees about z.
            foreach (int s in new[] { -1, 1 }) // shafts
                VoxelFactory.Cube(p, new Vector3(-1.9f, 0.55f, s * NarrIn), new Vector3(1.6f, 0.08f, 0.08f), dk, false, false, true).transform.localRotation = Quaternion.Euler(0, 0, AltarTopR);

            // Produce crates on top
            var crate = C("c8925a");
            // Five fruit colours. The crate index is added to the slot index, so each crate's
            // pattern shifts by one colour.
            var fruit = new[] { C("e8862a"), C("f08a30"), C("e8c850"), C("f4ecd8"), C("8ac850") };
            for (int i = 0; i < 4; i++)
            {
                // Four crates 0.6 apart: x = -0.9, -0.3, 0.3, 0.9.
                var q = new Vector3(-0.9f + i * 0.6f, 1.12f, -0.2f);
                VoxelFactory.Cube(p, q, new Vector3(0.5f, 0.4f, 0.5f), crate, false, false, true);
                // f % 2 and f / 2 lay out a 2×2 grid at ±0.1. For crate i = 1, slot f = 3 sits at
                // (+0.1, +0.1) and takes fruit[4].
                for (int f = 0; f < 4; f++) VoxelFactory.Cube(p, q + new Vector3(f % 2 * 0.2f - 0.1f, 0.24f, f / 2 * 0.2f - 0.1f), new Vector3(0.17f, 0.14f, 0.17f), fruit[(i + f) % fruit.Length], false, false, true);
            }
            // Sacks form a second row behind the crates, at z = 0.38 against the crates' -0.2.
            foreach (float fx in new[] { -0.7f, 0.1f, 0.8f })
                VoxelFactory.Cube(p, new Vector3(fx, 1.2f, 0.38f), new Vector3(0.5f, 0.55f, 0.4f), wh, false, false, true); // sacks

            // Canvas bow over the whole deck
            foreach (int s in new[] { -1, 1 }) foreach (int f in new[] { -1, 1 }) VoxelFactory.Cube(p, new Vector3(s * 1.2f, 1.75f, f * 0.58f), new Vector3(0.08f, KPersp, 0.08f), dk, false, false, true);
            // Seven slats 0.44 wide span x = -1.32 to 1.32. The sine term arches them from 2.66 at
            // both ends to 2.82 at i = 3.
            for (int i = 0; i < 7; i++)
                VoxelFactory.Cube(p, new Vector3(-1.32f + i * 0.44f, 2.66f + Mathf.Sin(i / 6f * Mathf.PI) * 0.16f, 0f), new Vector3(0.44f, 0.08f, 1.5f), i % 2 == 0 ? colA : colB, false, false, true);

            // Seat up front + a stand beside it
            VoxelFactory.Cube(p, new Vector3(StageH, NarrOut, 0.6f), new Vector3(0.5f, 0.6f, 0.4f), wh, false, false, true);
            // The stand sits beside the seat at x = 1.75, and the pieces below are stacked on it.
            VoxelFactory.Cube(p, new Vector3(1.75f, 0.35f, -0.4f), new Vector3(GlBallR, RollTime, GlBallR), dk, false, false, true);
            VoxelFactory.Cube(p, new Vector3(1.75f, 0.74f, -0.4f), new Vector3(0.6f, 0.04f, 0.04f), C("c9a24a"), false, false, true);
            foreach (int s in new[] { -1, 1 })
                VoxelFactory.Cube(p, new Vector3(1.75f + s * 0.28f, 0.66f, -0.4f), new Vector3(0.2f, 0.03f, 0.2f), C("c9a24a"), false, false, true);
        }

        /// <summary>
        /// Draws screen-space labels above guild boards and imperial site props. Nothing is drawn
        /// while a big panel or the map is open, when there is no player, or inside a dungeon.
        /// Distances are horizontal, taken through Combat.Flat.
        /// </summary>
        void DrawTerrSiteTags()
        {
            if (BigPanel || showMap || player == null || inDungeon) return;
            var cam = Camera.main;
            // Projection needs a main camera. Without one, no labels are drawn this call.
            if (cam == null) return;
            var pp = player.transform.position;

            // Guild boards
            foreach (var b in guildBoardSpots)
                if (b != null) TerrTag(cam, b.position + Vector3.up * 7.2f, Combat.Flat(b.position - pp).magnitude, "QUADRO DE GUILDAS", "ver guildas e pedir para entrar  •  F", new Color(.55f, .85f, 1f));

            // Imperial sites: contracts board + architect
            if (inSky) return;
            // Guild board labels still show in the sky, but the return above drops the imperial
            // site labels there.
            foreach (var site in terrSites.Values)
            {
                // Sites whose root is gone get no labels. The architect label also needs an
                // architect object.
                if (site.root == null) continue;
                // The contracts label floats 9.2 units up, and the architect label floats 3.6
                // units up.
                TerrTag(cam, site.board + Vector3.up * 9.2f, Combat.Flat(site.board - pp).magnitude, "QUADRO DE CONTRATOS", "contratar NPCs do império  •  F", new Color(1f, .85f, .4f));
                if (site.architect != null) TerrTag(cam, site.arch + Vector3.up * 3.6f, Combat.Flat(site.arch - pp).magnitude, "ARQUITETO IMPERIAL", "Projetos do Império  •  F", new Color(.65f, .85f, 1f));
            }
        }

        /// <summary>
        /// Draws one label only when its distance d lies between 2.5 and ExploreRadius. Opacity
        /// ramps linearly over the last 15 units: at d = ExploreRadius - 7.5 it is 0.5, and at
        /// ExploreRadius - 15 or closer it is full.
        /// </summary>
        void TerrTag(Camera cam, Vector3 w, float d, string title, string sub, Color c)
        {
            if (d > ExploreRadius || d < 2.5f) return;
            var sp = cam.WorldToScreenPoint(w);
            // A point behind the camera projects with z ≤ 0, so it is skipped to avoid a mirrored
            // label.
            if (sp.z <= 0) return;
            var px = sp.x / Gui.Scale;
            // Screen y grows upward but GUI y grows downward, so y is flipped. Both axes are
            // divided by Gui.Scale into GUI units.
            var py = (Screen.height - sp.y) / Gui.Scale;
            float a = Mathf.Clamp01((ExploreRadius - d) / 15f);
            // The box width fits the wider of the title at size 16 and the subtitle at size 12,
            // plus 30 padding. The box is centred on the projected point.
            float wdt = Mathf.Max(Gui.TextWidth(title, 16), Gui.TextWidth(sub, 12)) + 30;
            var rr = new Rect(px - wdt / 2, py - 22, wdt, 42);
            // Background, frame and text alpha all scale by a, so the whole label fades as one.
            Gui.RoundRect(rr, new Color(.04f, .05f, .1f, .62f * a), 12);
            Gui.RoundFrame(rr, new Color(c.r, c.g, c.b, .7f * a), 1.4f, 12);
            Gui.Text(new Rect(rr.x, rr.y + 3, rr.width, GalHoldZ1), title, 16, new Color(c.r, c.g, c.b, a), TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(rr.x, rr.y + 22, rr.width, FarCell), sub, 12, new Color(1, 1, 1, .8f * a), TextAnchor.MiddleCenter, 1);
        }

        /// <summary>
        /// Adds badges to the minimap rect r, whose world origin is x0 and z0. MiniAt gives the
        /// badge point only when the world position falls inside the map. Guild boards are marked
        /// anywhere outside dungeons. Crowns and imperial sites are marked only in realm 0, outside
        /// the sky, once territory cores are ready.
        /// </summary>
        void DrawTerrMiniMarks(Rect r, float x0, float z0)
        {
            if (gen == null || inDungeon) return;
            foreach (var b in guildBoardSpots)
                if (b != null && MiniAt(r, x0, z0, b.position, out var p)) MapIcons.LandmarkBadge(p, new Color(.55f, .85f, 1f), 16, "guild");

            if (gen.realm != 0 || inSky || !WorldTerritories.CoresReady) return;
            for (int i = 0; i < WorldTerritories.Count; i++)
            {
                var t = WorldTerritories.Get(i);
                if (MiniAt(r, x0, z0, t.corePos, out var p))
                {
                    AltarColors(t, out var c, out _);
                    // The badge colour is AltarColors' first output. Protected territories get a
                    // 16 badge, and other states get 20.
                    MapIcons.LandmarkBadge(p, c, (t.state == TerritoryState.Protected) ? 16 : 20, "crown");
                }
            }

            // Imperial sites
            foreach (var site in terrSites.Values)
            {
                // Unlike the floating labels, board badges do not check site.root.
                if (MiniAt(r, x0, z0, site.board, out var p)) MapIcons.LandmarkBadge(p, new Color(1f, .85f, .4f), 17, "quest");
                if (site.architect != null && MiniAt(r, x0, z0, site.arch, out var ap)) MapIcons.LandmarkBadge(ap, new Color(.65f, .85f, 1f), 16, "hammer");
            }
        }

        /// <summary>
        /// Renders the contracts window, or the imperial shop when terrUiMode is 1. A missing or
        /// unowned territory clears homeUi and draws nothing. When HomeFrame reports bad, drawing
        /// stops.
        /// </summary>
        void DrawTerrContractsUi()
        {
            if (terrUiMode == 1) { DrawImpShop(); return; }
            var c = WorldTerritories.Get(terrUiId);
            if (c == null || c.owner == null) { homeUi = 0; return; }
            var r = HomeFrame(1280, 790, "Quadro de Contratos", c.name + "  •  domínio de " + c.owner.guildName + "  •  contratos de 7 ou 30 dias", out bool bad);
            if (bad) return;

            Gui.Gold(new Rect(r.xMax - TravHubR, r.y - ExploreRadius, HeroRaidDrop, 28), Save.gold, 16, TextAnchor.UpperLeft);
            // Hiring needs ownership. A GM skips the GuildCan(ExploreCell) permission check but
            // not the ownership check.
            bool mine = MyGuildOwns(terrUiId);
            bool can = mine && (WorldNet.IsGM || GuildCan(ExploreCell));

            var acc = c.owner.ColorA;
            // One timestamp read per frame serves every contract's remaining-time calculation
            // below.
            long now = TerritoryRules.Now();
            Gui.PillTab(new Rect(r.x, r.y, 200, GlHalf), "Contratos", "quest", C("e0a94a"), true, 15);
            // Switching tabs opens the shop and returns at once, so the rest of this window is not
            // drawn in the same frame.
            if (Gui.PillTab(new Rect(r.x + 210, r.y, 250, GlHalf), "Projetos do Império", "crown", Gui.Accent, false, 15)) { OpenImpShop(0); return; }
            // Counters
            {
                int tot = c.npcs.Count;
                var cnt = new Rect(r.x + CorruptRunTime, r.y + 2, 210, 32);
                Gui.RoundRect(cnt, new Color(acc.r, acc.g, acc.b, .22f), 16);
                Gui.TextFit(cnt, "Contratos ativos: " + tot, 14, Color.white, TextAnchor.MiddleCenter, 1);
                // The second counter reuses the rect, shifted right by SideBuildR and widened to
                // 250.
                cnt.x += SideBuildR; cnt.width = 250;
                Gui.RoundRect(cnt, new Color(.85f, .65f, .35f, .22f), 16);
                Gui.TextFit(cnt, "Armazém: " + c.crates + " / " + IceRaidLevel + " caixotes", 14, Color.white, TextAnchor.MiddleCenter, 1);
                // The status line gives one of three texts: not the owner, owner without
                // permission, or owner who may hire.
                Gui.TextFit(new Rect(cnt.xMax + TunnelCeil, r.y + 2, r.xMax - cnt.xMax - TunnelCeil, 32), mine ? (!can ? "Seu cargo não contrata (permissão do estandarte: Mestre e Comandante)." : "Os contratos acabam se o território mudar de dono.") : "Só a guilda dona contrata aqui.", 12, (mine && can ? Gui.GlassHint : C("ffd2b0")), TextAnchor.MiddleRight, 0);
            }

            float top = r.y + 48f;
            // A 4×2 grid of cards. GlHalf is taken out of the width for the gaps, and cells are
            // placed bw + 12 apart.
            float bw = (r.width - GlHalf) / 4f;
            float bh = (r.yMax - top - 12f) / 2f;
            var ev = Event.current;

            // Slot i indexes every TerritoryNpcRules array. col = i % 4 and row = i / 4, so i = 5
            // lands at column 1, row 1.
            for (int i = 0; i < 8; i++)
            {
                int col = i % 4, rows = i / 4;
                var rr = new Rect(r.x + col * (bw + 12f), top + rows * (bh + 12f), bw, bh);
                int have = c.NpcCount(i);
                int max  = TerritoryNpcRules.Max[i];
                bool hover = rr.Contains(ev.mousePosition);

                // The card is drawn as active whenever at least one NPC of this type is hired.
                HomeCard(rr, acc, have > 0, false);
                if (hover) Gui.SoftGlow(rr, new Color(acc.r, acc.g, acc.b, .18f), 8f);

                // Retratinho do NPC (medalhão da casa, 52px)
                Gui.VGrad(new Rect(rr.x + 1, rr.y + 1, rr.width - 2, ExploreRadius), new Color(acc.r * .55f, acc.g * .55f, acc.b * .55f, .75f), new Color(acc.r * .2f, acc.g * .2f, acc.b * .2f, .25f), 12);
                var ph = new Rect(rr.x + 12, rr.y + 10, 52, 52);
                Gui.RoundRect(ph, new Color(.05f, .06f, .12f, .80f), 26f);
                Gui.RoundFrame(ph, Color.Lerp(acc, Color.white, .3f), 2f, 26f);
                Gui.Glyph(new Rect(ph.x + 12, ph.y + 12, 28, 28), TerritoryNpcRules.Icons[i], Color.Lerp(acc, Color.white, .55f));
                Gui.TextFit(new Rect(ph.xMax + 10, rr.y + 10, rr.xMax - ph.xMax - 20, 26), TerritoryNpcRules.Names[i], 20, Color.white, TextAnchor.MiddleLeft, 1);

                // Operador pips
                for (int s = 0; s < max; s++) Gui.RoundRect(new Rect(ph.xMax + 10 + s * 14f, rr.y + 42, 10, 10), s < have ? C("8ae06a") : new Color(1, 1, 1, .16f), 5);
                // The count text starts just after the last pip, at ph.xMax + 14 + max·14.
                Gui.TextFit(new Rect(ph.xMax + 14 + max * 14f, rr.y + 37, 60, GalHoldZ1), have + "/" + max, 13, have > 0 ? C("8ae06a") : Gui.GlassHint, TextAnchor.MiddleLeft, 1);

                // Benefit
                float ly = rr.y + DomeDown;
                Gui.TextFit(new Rect(rr.x + 12, ly, rr.width - SvmFogCell, FarCell), "BENEFÍCIO", PTile, new Color(1f, .85f, .5f), TextAnchor.MiddleLeft, 1);
                ly += 17;
                float h = Gui.Para(new Rect(rr.x + 12, ly, rr.width - SvmFogCell, 56), TerritoryNpcRules.Desc[i], 12, Gui.GlassSub);
                // The description height is clamped between AltarTopR and 56, so a long text
                // cannot push the contract list into the buttons.
                ly += Mathf.Clamp(h, AltarTopR, 56f) + 6;

                // Registered contracts
                float ey = rr.yMax - 92f;
                // total is counted first so that the overflow line can report how many contracts
                // were left unshown.
                int shown = 0, total = 0;
                foreach (var n in c.npcs) if (n.type == i) total++;
                if (total == 0) Gui.TextFit(new Rect(rr.x + 12, ly, rr.width - SvmFogCell, AltarTopR), "nenhum contratado", 12, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
                foreach (var n in c.npcs)
                {
                    if (n.type != i) continue;
                    // Stops when the next 26-high row would cross ey, 92 above the card's bottom,
                    // and prints the remainder: with total 5 and shown 3 it prints "+2".
                    if (ly + 22 > ey) { Gui.TextFit(new Rect(rr.x + 12, ly, rr.width - SvmFogCell, FarCell), "+" + (total - shown) + " contrato(s)", 12, Gui.GlassHint, TextAnchor.MiddleLeft, 0); break; }
                    // Expired contracts clamp to 0 instead of going negative.
                    long left = Math.Max(0, n.until - now);
                    // 604800 s is 7 days and 2592000 s is 30 days. The span is chosen from the
                    // time remaining, so a 30-day contract with under 7 days left is measured
                    // against the 7-day bar.
                    long span = left > 604800 ? 2592000 : 604800; // 30d contracts get the long bar
                    Gui.TextFit(new Rect(rr.x + 12, ly, 90, FarCell), "Contrato " + (shown + 1), 12, Color.white, TextAnchor.MiddleLeft, 0);
                    // Under 86400 s, one day, the time text and the bar switch to the warning
                    // colour.
                    Gui.TextFit(new Rect(rr.xMax - 92, ly, EgAnimR, FarCell), TerrLeftText(left), 12, left < 86400 ? C("ffb090") : C("c9c4da"), TextAnchor.MiddleRight, 1);
                    Bar(new Rect(rr.x + 12, ly + 17, rr.width - SvmFogCell, 5), (float)left / span, left < 86400 ? C("ffb090") : C("8ae06a"));
                    ly += 26; shown++;
                }

                // Hire buttons
                var b1 = new Rect(rr.x + 10, rr.yMax - 84, rr.width - GalHoldZ1, 34);
                var b2 = new Rect(rr.x + 10, rr.yMax - 46, rr.width - GalHoldZ1, 34);
                // Reasons are checked in order: ownership, then permission, then the per-type
                // limit. Any reason replaces both buttons with a message.
                string why = !mine ? "só a guilda dona" : (!can ? "sem permissão" : (have >= max ? "limite do território" : null));
                if (why != null) { Gui.RoundRect(new Rect(b1.x, b1.y, b1.width, b2.yMax - b1.y), new Color(0, 0, 0, .25f), 10); Gui.TextFit(new Rect(b1.x, b1.y, b1.width, b2.yMax - b1.y), why, 14, C("ffb090"), TextAnchor.MiddleCenter, 1); }
                else
                {
                    int p7 = TerritoryNpcRules.Price7[i], p30 = TerritoryNpcRules.Price30[i];
                    // Affordability only picks the button colour. A click calls TerrHire whatever
                    // the gold balance.
                    bool a7 = WorldNet.IsGM || Save.gold >= p7, a30 = WorldNet.IsGM || Save.gold >= p30;
                    if (Gui.Button(b1, "Contratar 7 dias  •  " + p7.ToString("N0"), a7 ? C("e0a94a") : new Color(.45f, .45f, .5f), 14)) TerrHire(terrUiId, i, 7);
                    if (Gui.Button(b2, "Contratar 30 dias  •  " + p30.ToString("N0"), a30 ? C("d08a3a") : new Color(.45f, .45f, .5f), 14)) TerrHire(terrUiId, i, 30);
                }
            }
        }
    }
}
