/*
 * Builds two board decorations, a harbor and a volcano, out of many placed boxes. It also chooses
 * fog, sky and time-of-day values for each board theme, runs the per-frame theme effects, and
 * plays the host's theme event as a coroutine. Both decor methods draw every random value from the
 * System.Random they are passed, so the same seed and the same call order rebuild the same layout.
 * They store anchor points in mapLighthouse and mapSmoke, and UpdateThemeFx reads mapSmoke to
 * place the volcano plume. UpdateThemeFx shares two countdown fields and stops itself whenever a
 * minigame or an extra mode is active.
 */
using System;
using System.Collections;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Multiplayer;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Builds the harbor in order: a lighthouse, then houses, trees, crates and barrels, two
        /// galleons, small boats and piers. Each Scatter call and each Rf call takes values from r,
        /// so adding, removing or reordering draws changes every placement that follows.
        /// </summary>
        void DecorHarbor(System.Random r)
        {
            Color wood = Hex("8a5a32"), woodD = Hex("6a4224");
            // The lighthouse base sits at the ground height sampled at (-57, -46), and Keep is
            // called with radius 4 around it before any of the Scatter calls run.
            Vector3 lp = new Vector3(-57, GroundAt(-57, -46), -46);
            Keep(lp.x, lp.z, 4f);
            // Six tiers, each 1.5 tall, are centred at 0.75, 2.25 … 8.25, so the tower tops out at
            // 9.0. Each tier is 0.18 narrower than the one below, shrinking from 2.6 to 1.7, and
            // the two colours alternate on even and odd i.
            for (int i = 0; i < 6; i++)
                MapBox(lp + Vector3.up * (0.75f + i * 1.5f), new Vector3(2.6f - i * 0.18f, 1.5f, 2.6f - i * 0.18f),
                    i % 2 == 0 ? Hex("f4f0e6") : Hex("e85a4a"));
            // The platform at 9.3 and the boxes above it are placed from the same base point, so
            // they follow the tower if lp moves.
            MapBox(lp + Vector3.up * 9.3f, new Vector3(2.4f, 0.3f, 2.4f), woodD);
            MapBox(lp + Vector3.up * 10.2f, new Vector3(1.3f, 1.4f, 1.3f), Hex("fff0a0"), true);
            MapBox(lp + Vector3.up * 11.1f, new Vector3(1.8f, 0.4f, 1.8f), Hex("e85a4a"));
            MapBox(lp + Vector3.up * 11.5f, new Vector3(0.6f, 0.4f, 0.6f), Hex("e85a4a"));
            // Records the centre of the lantern box drawn at the same 10.2 height.
            mapLighthouse = lp + Vector3.up * 10.2f;

            // Houses take their roof colour by k % 4, so consecutive houses cycle through these
            // four.
            Color[] roofs = { Hex("e85a4a"), Hex("4a8ad8"), Hex("e8a83a"), Hex("5ab06a") };
            Scatter(r, ItSteal, 3.6f, 6f, (p, k) =>
            {
                // Facing steps through four quarter-turns by k, then adds a value from Rf(r, -8,
                // 8), so the houses do not line up exactly.
                Quaternion rot = Quaternion.Euler(0, k % 4 * 90f + Rf(r, -8f, 8f), 0);
                float w = Rf(r, 3f, 4.2f), d = Rf(r, 2.6f, 3.4f), h = Rf(r, 2.2f, 3f);
                // The body is centred at half its height so it stands on p, and the plinth is 0.1
                // larger so its edges show around the walls.
                MapOBox(p + Vector3.up * (h * 0.5f), new Vector3(w, h, d), rot, Hex("f4ecd8"));
                MapOBox(p + Vector3.up * 0.25f, new Vector3(w + 0.1f, 0.5f, d + 0.1f), rot, woodD);
                Color roof = roofs[k % roofs.Length];
                // The two roof slabs sit ±0.24·d from the centre along the house's local z and are
                // pitched ∓28° about local x, so they meet over a ridge at h + 0.55. For d = 3,
                // each slab is offset 0.72 and is 1.86 deep. The second slab uses Shade(roof, 0.9)
                // so the two slopes read differently.
                MapOBox(p + Vector3.up * (h + 0.55f) + rot * new Vector3(0, 0, -d * 0.24f), new Vector3(w + 0.4f, 0.25f, d * 0.62f),
                    rot * Quaternion.Euler(-28, 0, 0), roof);
                MapOBox(p + Vector3.up * (h + 0.55f) + rot * new Vector3(0, 0, d * 0.24f), new Vector3(w + 0.4f, 0.25f, d * 0.62f),
                    rot * Quaternion.Euler(28, 0, 0), Shade(roof, 0.9f));
                // The window and door are pushed 0.03 beyond the front face at -d/2, so they sit
                // just in front of the wall instead of sharing its surface.
                MapOBox(p + Vector3.up * (h * 0.55f) + rot * new Vector3(-w * 0.25f, 0, -d * 0.5f - 0.03f), new Vector3(0.6f, 0.6f, 0.06f),
                    rot, Hex("ffd27a"), true);
                MapOBox(p + Vector3.up * 0.75f + rot * new Vector3(w * 0.2f, 0, -d * 0.5f - 0.03f), new Vector3(0.7f, 1.4f, 0.06f), rot, woodD);
            }, 0);
            // Trees have a trunk of six slices, each h/6 tall plus 0.02 of overlap. Each slice is
            // shifted lean·0.2 further along x, so the trunk bends: with lean = 0.5 the top slice
            // is offset by 0.5.
            Scatter(r, 30, 2.6f, 6f, (p, k) =>
            {
                float h = Rf(r, 4f, 6.5f), lean = Rf(r, -0.5f, 0.5f);
                for (int i = 0; i < 6; i++)
                    MapBox(p + new Vector3(lean * i * 0.2f, i * h / 6f + h / 12f, 0), new Vector3(0.36f, h / 6f + 0.02f, 0.36f),
                        i % 2 == 0 ? Hex("a87a4a") : Hex("8a6038"));
                // The crown sits at lean·1.2, one step past the top slice's offset of lean·1.0,
                // and at the full trunk height h.
                Vector3 crown = p + new Vector3(lean * 1.2f, h, 0);
                for (int i = 0; i < 6; i++)
                {
                    // Six fronds at 60° steps cover the full circle, and each is tilted 18° by the
                    // extra Euler rotation.
                    Vector3 dir = Quaternion.Euler(0, i * 60f, 0) * Vector3.forward;
                    MapOBox(crown + dir * 0.9f + Vector3.down * 0.2f, new Vector3(0.5f, 0.08f, 1.9f),
                        Quaternion.LookRotation(dir) * Quaternion.Euler(18, 0, 0), Jit(r, Hex("4aa83a"), 0.06f), false, 0.3f);
                }
                MapBox(crown + new Vector3(0, -0.3f, 0.2f), new Vector3(0.24f, 0.24f, 0.24f), Hex("6a4a2a"));
            }, 0);
            // Even k builds a crate whose band draws its own yaw from Rf, so the band usually
            // turns away from the box beneath it. Odd k builds a barrel with bands at heights 0.25
            // and 0.6.
            Scatter(r, 40, 1.8f, 1.5f, (p, k) =>
            {
                if (k % 2 == 0)
                {
                    MapOBox(p + Vector3.up * 0.35f, new Vector3(0.7f, 0.7f, 0.7f), Quaternion.Euler(0, Rf(r, 0, 90), 0), wood);
                    MapOBox(p + Vector3.up * 0.35f, new Vector3(0.74f, 0.12f, 0.74f), Quaternion.Euler(0, Rf(r, 0, 90), 0), woodD);
                }
                else
                {
                    MapBox(p + Vector3.up * 0.4f, new Vector3(0.6f, 0.8f, 0.6f), Hex("9a6a3e"));
                    MapBox(p + Vector3.up * 0.25f, new Vector3(0.64f, 0.08f, 0.64f), Hex("4a4a4a"));
                    MapBox(p + Vector3.up * 0.6f, new Vector3(0.64f, 0.08f, 0.64f), Hex("4a4a4a"));
                }
            }, 0);

            // Two galleons are placed at fixed positions, with yaw 90 and -20 and scale 1 and 1.2;
            // they start at y = -0.7.
            BuildGalleon(new Vector3(-12, -0.7f, -34), 90, 1f, r);
            BuildGalleon(new Vector3(30, -0.7f, -70), -20, 1.2f, r);
            // Five boats sit on an ellipse with radii 18 by 11 around (0, -28), starting 0.5
            // radians in; 6.28 stands in for a full turn. A boat skipped by NearPath never calls
            // Rf, so a skip also shifts every later random draw.
            for (int i = 0; i < 5; i++)
            {
                float ang = i / 5f * 6.28f + 0.5f;
                Vector3 b = new Vector3(Mathf.Cos(ang) * 18f, -0.7f, -28f + Mathf.Sin(ang) * 11f);
                if (NearPath(b, 3f)) continue;
                Quaternion rot = Quaternion.Euler(0, Rf(r, 0, 180), 0);
                MapOBox(b + Vector3.up * 0.25f, new Vector3(1.2f, 0.5f, 2.6f), rot, wood);
                MapOBox(b + Vector3.up * 0.5f, new Vector3(1f, 0.1f, 2.3f), rot, woodD);
            }
            for (int i = 0; i < 6; i++)
            {
                float ang = i / 6f * 6.28f;
                // Six piers start on a wider ellipse, 26 by 17, around the same centre. d is the
                // flattened, normalized direction from each root toward that centre, so every pier
                // points inward.
                Vector3 root = new Vector3(Mathf.Cos(ang) * 26f, 0, -28f + Mathf.Sin(ang) * 17f);
                Vector3 d = (new Vector3(0, 0, -28f) - root);
                d.y = 0;
                d.Normalize();
                // The path test uses a point 3 units along the pier rather than its root, so a
                // pier is dropped when its body would cross a path.
                if (NearPath(root + d * 3f, 3f)) continue;
                Quaternion rot = Quaternion.LookRotation(d);
                // Eight planks spaced 0.8 apart give a deck about 6.3 long, and three posts at 0,
                // 2.6 and 5.2 are set 0.6 below the surface.
                for (int k = 0; k < 8; k++)
                    MapOBox(root + d * (k * 0.8f) + Vector3.up * 0.05f, new Vector3(1.6f, 0.12f, 0.7f), rot,
                        k % 2 == 0 ? wood : Hex("9a6a3e"));
                for (int k = 0; k < 3; k++)
                    MapBox(root + d * (k * 2.6f) + Vector3.down * 0.6f, new Vector3(0.24f, 1.6f, 0.24f), woodD);
            }
        }

        /// <summary>
        /// Builds a ship by multiplying every size and offset by sc and rotating every offset by
        /// rot, so one layout serves any scale and heading. The five hull layers are each 0.6·sc
        /// tall; width peaks at the middle layer (3.6) and drops to 3.0 at both ends, while length
        /// shrinks from 12 to 10.8 going up.
        /// </summary>
        void BuildGalleon(Vector3 hull, float yaw, float sc, System.Random r)
        {
            Quaternion rot = Quaternion.Euler(0, yaw, 0);
            for (int i = 0; i < 5; i++)
                MapOBox(hull + Vector3.up * (i * 0.6f * sc), new Vector3((3.6f - Mathf.Abs(i - 2) * 0.3f) * sc, 0.6f * sc, (12f - i * 0.3f) * sc),
                    rot, i % 2 == 0 ? Hex("7a4e2c") : Hex("8a5a32"));
            MapOBox(hull + Vector3.up * 3.2f * sc, new Vector3(3.8f * sc, 0.2f * sc, 12.4f * sc), rot, Hex("e8c060"));
            MapOBox(hull + Vector3.up * 3.6f * sc + rot * new Vector3(0, 0, -5 * sc), new Vector3(3.4f * sc, 1f * sc, 2.2f * sc),
                rot, Hex("6a4224"));
            // The main mast is 8·sc tall and centred at 7·sc, so it spans 3·sc to 11·sc, rising
            // from the deck at 3.2·sc. The sail is offset 0.2·sc along local x, and the thin panel
            // at 0.27·sc sits just past the sail's face.
            MapOBox(hull + Vector3.up * 7f * sc, new Vector3(0.4f * sc, 8f * sc, 0.4f * sc), rot, Hex("6a4224"));
            MapOBox(hull + Vector3.up * 7.5f * sc + rot * new Vector3(0.2f * sc, 0, 0), new Vector3(0.12f * sc, 4f * sc, 5f * sc),
                rot, Hex("f4f0e6"), false, 0.45f);
            MapOBox(hull + Vector3.up * 8.4f * sc + rot * new Vector3(0.27f * sc, 0, 0), new Vector3(0.04f * sc, 1.4f * sc, 1.4f * sc),
                rot, Hex("4aa8ff"), true);
            // The second mast and its sail sit 3.5·sc toward local -z. The small box at -5.6·sc is
            // just beyond the stern cabin, which is centred at -5·sc with depth 2.2·sc.
            MapOBox(hull + Vector3.up * 5f * sc + rot * new Vector3(0, 0, -3.5f * sc), new Vector3(0.3f * sc, 5f * sc, 0.3f * sc),
                rot, Hex("6a4224"));
            MapOBox(hull + Vector3.up * 5.6f * sc + rot * new Vector3(0.2f * sc, 0, -3.5f * sc), new Vector3(0.12f * sc, 2.6f * sc, 3f * sc),
                rot, Hex("f4f0e6"), false, 0.45f);
            MapOBox(hull + Vector3.up * 4.4f * sc + rot * new Vector3(0, 0, -5.6f * sc), new Vector3(0.4f * sc, 0.4f * sc, 0.4f * sc),
                rot, Hex("ffd27a"), true);
        }

        /// <summary>
        /// Rings the cone at (-50, 8, -22) with 18 blocks on an ellipse with radii 6.2 by 7.2. Each
        /// block is turned by its own angle converted to degrees, its height comes from Rf, and the
        /// two colours alternate.
        /// </summary>
        void DecorVolcano(System.Random r)
        {
            Vector3 cone = new Vector3(-50, 8, -22);
            for (int i = 0; i < 18; i++)
            {
                float ang = i / 18f * 6.28f;
                Vector3 p = cone + new Vector3(Mathf.Cos(ang) * 6.2f, 0, Mathf.Sin(ang) * 7.2f);
                float h = Rf(r, 0.8f, 2.4f);
                MapOBox(p + Vector3.up * h * 0.5f, new Vector3(1.8f, h, 1.8f), Quaternion.Euler(0, ang * Mathf.Rad2Deg, 0),
                    i % 2 == 0 ? Hex("4e4242") : Hex("5e504c"));
            }
            Keep(cone.x, cone.z, 9f);
            // mapSmoke is set one unit above the cone, which makes it non-zero; UpdateThemeFx only
            // places its plume when mapSmoke is non-zero.
            mapSmoke = cone + Vector3.up * 1f;
            for (int i = 0; i < ItMeteor; i++)
            {
                // The variable named z actually feeds the x coordinate. Each block of the ItMeteor
                // run moves 0.45 along x and 0.12 along z and drops 0.58, so the run slopes down
                // from 7.6.
                float z = -44f + i * 0.45f, y = 7.6f - i * 0.58f;
                MapBox(new Vector3(z, y, -16f + i * 0.12f), new Vector3(0.9f, 0.5f, 1.4f), i % 2 == 0 ? Hex("ff7a1a") : Hex("ffb030"), true);
            }
            Vector3 pit = new Vector3(55, GroundAt(55, -16), -16);
            Keep(pit.x, pit.z, 3f);
            // Twelve logs at 30° steps sit 1.4 out from the pit centre. LookRotation of Cross(d,
            // up) turns each log sideways to its radius so they form a ring, and each gets a
            // random tilt of up to ±20°.
            for (int i = 0; i < 12; i++)
            {
                Vector3 d = Quaternion.Euler(0, i * 30f, 0) * Vector3.forward;
                MapOBox(pit + d * 1.4f + Vector3.up * 0.3f, new Vector3(0.25f, 0.25f, 1.6f),
                    Quaternion.LookRotation(Vector3.Cross(d, Vector3.up)) * Quaternion.Euler(Rf(r, -20, 20), 0, 0), Hex("4a3428"));
            }
            MapBox(pit + new Vector3(-0.3f, 0.45f, 0.1f), new Vector3(0.6f, 0.8f, 0.6f), Hex("ff8a3a"), true);
            MapBox(pit + new Vector3(0.4f, 0.4f, -0.2f), new Vector3(0.55f, 0.7f, 0.55f), Hex("ffd06a"), true);
            // Calls PathArch for path indices starting at 9 and stepping by ItCage while below
            // mainCount.
            for (int idx = 9; idx < mainCount; idx += ItCage)
                PathArch(idx, Hex("e8dcc4"), Hex("cfc2a8"), Hex("ff8a3a"), r, false);
            // Five pairs of posts, spaced 0.9 apart from -1.8 to 1.8 along x, are tilted -28° and
            // +28° about x from opposite sides at z = ±0.7. They stand over a 4.6-long bar that
            // spans the row.
            Scatter(r, 6, 3f, 4f, (p, k) =>
            {
                for (int i = 0; i < 5; i++)
                {
                    Vector3 b = p + new Vector3(i * 0.9f - 1.8f, 0, 0);
                    MapOBox(b + new Vector3(0, 1.0f, -0.7f), new Vector3(0.22f, 2.2f, 0.22f), Quaternion.Euler(-28, 0, 0), Hex("e8dcc4"));
                    MapOBox(b + new Vector3(0, 1.0f, 0.7f), new Vector3(0.22f, 2.2f, 0.22f), Quaternion.Euler(28, 0, 0), Hex("e8dcc4"));
                }
                MapBox(p + new Vector3(0, 0.2f, 0), new Vector3(4.6f, 0.3f, 0.4f), Hex("d8ccb4"));
            }, 0);
            Scatter(r, 36, 3f, 5f, (p, k) =>
            {
                // The trunk is h·0.9 tall and centred at h·0.45, so it stands on p. A single
                // branch comes out at a random yaw, and every third k adds a small box flagged
                // true on the trunk face.
                float h = Rf(r, 2.5f, 4.5f);
                MapOBox(p + Vector3.up * h * 0.45f, new Vector3(0.4f, h * 0.9f, 0.4f), Quaternion.Euler(0, 0, Rf(r, -8, 8)), Hex("3e302a"));
                Vector3 dir = Quaternion.Euler(0, Rf(r, 0, 360), 0) * Vector3.forward;
                MapOBox(p + Vector3.up * h * 0.7f + dir * 0.5f, new Vector3(0.18f, 0.18f, 1.1f),
                    Quaternion.LookRotation(dir) * Quaternion.Euler(-30, 0, 0), Hex("3e302a"));
                if (k % 3 == 0)
                    MapBox(p + new Vector3(0, h * 0.3f, 0.21f), new Vector3(0.06f, 0.4f, 0.04f), Hex("ff7a2a"), true);
            }, 0);
            Scatter(r, 30, 2.5f, 4f, (p, k) =>
            {
                // r.Next(4) returns 0–3, so each cluster has 3 to 6 columns. Index i % 3 picks the
                // column and i / 3 the row, so columns beyond the third start a second row 0.62
                // further along z.
                int boulders = 3 + r.Next(4);
                for (int i = 0; i < boulders; i++)
                {
                    float sz = Rf(r, 1.0f, 3.5f);
                    Vector3 b = p + new Vector3((i % 3) * 0.62f - 0.6f, 0, (i / 3) * 0.62f - 0.3f);
                    MapOBox(b + Vector3.up * sz * 0.5f, new Vector3(0.6f, sz, 0.6f), Quaternion.Euler(0, 30f, 0),
                        i % 2 == 0 ? Hex("5e5254") : Hex("504648"), false, 1f);
                    // The cap is raised 0.02 above each column's random height sz so it sits on
                    // top instead of inside the column.
                    MapBox(b + Vector3.up * (sz + 0.02f), new Vector3(0.5f, 0.04f, 0.5f), Hex("6a5e60"));
                }
            }, 0);
            // crystal field
            Scatter(r, 30, 2.0f, 2.5f, (p, k) =>
            {
                // Each crystal spot gets three shards with random offset, height and tilt, and
                // even k adds a base box flagged true.
                for (int i = 0; i < 3; i++)
                    MapOBox(p + new Vector3(Rf(r, -0.5f, 0.5f), Rf(r, 0.4f, 1f), Rf(r, -0.5f, 0.5f)),
                        new Vector3(0.3f, Rf(r, 1f, 2.2f), 0.3f),
                        Quaternion.Euler(Rf(r, -20, 20), Rf(r, 0, 90), Rf(r, -20, 20)), Hex("3a2e48"));
                if (k % 2 == 0)
                    MapBox(p + Vector3.up * 0.1f, new Vector3(0.5f, 0.12f, 0.5f), Hex("ff6a1a"), true);
            }, 0);
        }

        /// <summary>
        /// Maps boardTheme 1–5 to fixed fog, sky and time-of-day values; any other value, including
        /// 0, takes the default branch. Every branch assigns all three outputs, as out parameters
        /// require.
        /// </summary>
        void ThemeMood(out Color fog, out Color sky, out float tod)
        {
            switch (boardTheme)
            {
                case 1: fog = Hex("dcecff"); sky = Hex("8ac8ff"); tod = 0.45f; break;
                case 2: fog = Hex("e0eef8"); sky = Hex("a8d8ff"); tod = 0.40f; break;
                case 3: fog = Hex("9a7ac0"); sky = Hex("b07ae8"); tod = 0.58f; break;
                case 4: fog = Hex("c8e6f4"); sky = Hex("7ac8ff"); tod = 0.55f; break;
                case 5: fog = Hex("d0987a"); sky = Hex("ff9a6a"); tod = 0.60f; break;
                default: fog = Hex("d4ecdc"); sky = Hex("ffd8a0"); tod = 0.56f; break;
            }
        }

        void UpdateThemeFx(float dt)
        {
            // Effects run only while a game is on or the state is PSt.Wait, and never during
            // mgExt, duelExt or any of the four minigame states.
            if (!gameOn && st != PSt.Wait) return;
            if (mgExt || duelExt || st == PSt.MgIntro || st == PSt.MgCount || st == PSt.MgPlay || st == PSt.MgResults) return;
            UpdateLavaCrusts(dt);
            // Both timers are reset to a fixed interval rather than having it added back. A long
            // frame therefore fires each block at most once: with dt = 0.2, the 0.09 s block fires
            // once, not twice.
            themeFxT -= dt;
            themeFx2T -= dt;
            if (themeFx2T <= 0 && mapDef != null)
            {
                themeFx2T = 0.09f;
                // Samples a point in a 36 by 24 area around camFocus. On a non-sky map, a point
                // off land is treated as open water: wk is forced to 0 and the height is fixed at
                // -0.62 instead of GroundAt.
                Vector3 pt = camFocus + new Vector3(UnityEngine.Random.Range(-18f, 18f), 0, UnityEngine.Random.Range(-12f, 12f));
                bool island = !mapDef.sky && !IsLand(pt.x, pt.z);
                int wk = island ? 0 : WaterAt(pt.x, pt.z);
                // Only wk values 0, 2 and 3 produce anything, and 3 does so only half the time;
                // any other value produces nothing on that tick.
                if (wk == 0)
                    Fx.Mote(new Vector3(pt.x, island ? -0.62f : GroundAt(pt.x, pt.z) - 0.48f, pt.z), new Vector3(0, 0.05f, 0),
                        new Color(1f, 1f, 1f, 0.9f), new Color(0.7f, 0.9f, 1f, 0f), 0.14f, 0.7f, 0f);
                else if (wk == 3 && UnityEngine.Random.value < 0.5f)
                    Fx.Burst(new Vector3(pt.x, GroundAt(pt.x, pt.z) - 0.6f, pt.z), Hex("ff9a2a"), 4, 2.4f, 0.12f, 0.6f, 14f, 0.6f);
                else if (wk == 2)
                    Fx.Mote(new Vector3(pt.x, -8f, pt.z), new Vector3(0, 3.2f, 0), Hex("e0a0ff"), Hex("8a3ac8"), 0.16f, 2.6f, 0f);
            }
            // The themed block has its own 0.06 s timer and returns early without affecting the
            // water sampling above, which keeps its own 0.09 s rhythm.
            if (themeFxT > 0) return;
            themeFxT = 0.06f;
            Vector3 focus = camFocus + new Vector3(UnityEngine.Random.Range(-16f, 16f), 0, UnityEngine.Random.Range(-11f, 11f));
            switch (boardTheme)
            {
                case 1:
                    Fx.Mote(focus + Vector3.up * UnityEngine.Random.Range(1f, 4f), new Vector3(0.6f, 0.4f, 0),
                        Hex("ffffff"), Hex("fff2b0"), 0.12f, 2.2f, 0f);
                    // Theme 1 adds a second, lower and wider Mote on a quarter of ticks.
                    if (UnityEngine.Random.value < 0.25f)
                        Fx.Mote(focus + new Vector3(0, UnityEngine.Random.Range(-6f, -2f), 0), new Vector3(1.4f, 0.2f, 0),
                            new Color(1f, 1f, 1f, 0.5f), new Color(1f, 1f, 1f, 0f), 0.6f, 3f, 0f);
                    break;
                case 2: // neve
                    Fx.Mote(focus + Vector3.up * 8f, new Vector3(0.6f, -1.6f, 0.2f), Hex("ffffff"), Hex("dff4ff"), 0.10f, 4f, 0f);
                    break;
                case 3: // fenda
                    Fx.Mote(focus + Vector3.up * 0.3f, new Vector3(0, 1.4f, 0), Hex("e0a0ff"), Hex("8a3ac8"), 0.12f, 2.4f, 0f);
                    break;
                case 4:
                    Fx.Mote(focus + Vector3.up * UnityEngine.Random.Range(0.5f, 2f), new Vector3(1.2f, 0.2f, 0.3f),
                        Hex("e8f8ff"), Hex("8fd8ff"), 0.1f, 1.8f, 0f);
                    break;
                case 5: // vulcão
                    Fx.Mote(focus + Vector3.up * UnityEngine.Random.Range(0.2f, 1.5f),
                        new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), 1.6f, 0), Hex("ffd06a"), Hex("ff4a1a"), 0.10f, 2.4f, 0f);
                    // Theme 5 layers three chances each tick: the rising Mote every time, a
                    // falling one from 9 units up 40% of the time, and a large plume near
                    // mapSmoke, within ±3 on x and z, 8% of the time.
                    if (UnityEngine.Random.value < 0.4f)
                        Fx.Mote(focus + Vector3.up * 9f, new Vector3(0.4f, -0.7f, 0.1f), Hex("6a6060"), Hex("3a3434"), 0.12f, 5f, 0f);
                    if (UnityEngine.Random.value < 0.08f && mapSmoke != Vector3.zero)
                        // plume densa perto do vulcão
                        Fx.Mote(mapSmoke + new Vector3(UnityEngine.Random.Range(-3f, 3f), 0, UnityEngine.Random.Range(-3f, 3f)),
                            new Vector3(0.3f, 2.4f, 0), Hex("4a4040"), Hex("2a2424"), 1.6f, 5f, 0f);
                    break;
                default:
                    Fx.Mote(focus + Vector3.up * UnityEngine.Random.Range(0.4f, 2.6f),
                        new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), UnityEngine.Random.Range(0.05f, 0.35f), UnityEngine.Random.Range(-0.3f, 0.3f)),
                        UnityEngine.Random.value < 0.5f ? Hex("f4ffb0") : Hex("bff4ff"), new Color(0.8f, 1f, 0.5f, 0f), 0.10f, 2.8f, 0f);
                    // The default theme adds a falling Mote from 7 units up on 35% of ticks, on
                    // top of the rising one whose colour is chosen 50/50.
                    if (UnityEngine.Random.value < 0.35f)
                        Fx.Mote(focus + Vector3.up * 7f, new Vector3(0.8f, -0.9f, 0.3f), Hex("ffd86a"), Hex("fff2c0"), 0.12f, 4f, 0f);
                    break;
            }
        }

        /// <summary>
        /// Runs for the seat index s that triggered the event. Each case shows its banner, waits,
        /// and then applies its effect, so changes land after the banner is already on screen.
        /// </summary>
        IEnumerator HostThemeEvent(int s)
        {
            PSeat by = seats[s];
            switch (boardTheme)
            {
                case 1:
                    Banner(2, 2.2f, "VENTANIA CELESTE!", "o vento de Himmelstor leva todo mundo 2 casas para a frente");
                    yield return new WaitForSeconds(0.8f);
                    for (int i = 0; i < seatCount; i++) Emit(ItCage, i, 0, AheadSpace(seats[i].space, 2));
                    break;
                case 2:
                    Banner(2, 2.2f, "NEVASCA!", "todos perdem 2 moedas  •  " + by.name + " acha um baú congelado (+4)");
                    yield return new WaitForSeconds(0.6f);
                    // Every seat except s has 2 coins taken, then s gets 4.
                    for (int i = 0; i < seatCount; i++) if (i != s) HostCoins(i, -2, false);
                    HostCoins(s, 4, true);
                    break;
                case 3:
                    // The strict comparisons keep the lowest index on ties. When every seat has
                    // the same coins, both indices stay 0 and the swap is skipped.
                    int richIx = 0, poorIx = 0;
                    for (int i = 1; i < seatCount; i++)
                    {
                        if (seats[i].coins > seats[richIx].coins) richIx = i;
                        if (seats[i].coins < seats[poorIx].coins) poorIx = i;
                    }
                    Banner(4, 2.4f, "FENDA CORROMPIDA!", seats[richIx].name + " e " + seats[poorIx].name + " trocam as moedas");
                    yield return new WaitForSeconds(0.9f);
                    if (richIx != poorIx)
                    {
                        // Swaps coins through deltas: with 10 and 3, the richest seat gets -7,
                        // ending at 3, and the poorest gets +7, ending at 10.
                        int a2 = seats[richIx].coins, bb = seats[poorIx].coins;
                        HostCoins(richIx, bb - a2, false);
                        HostCoins(poorIx, a2 - bb, true);
                    }
                    break;
                case 4:
                    Banner(1, 2.2f, "MARÉ DE MOEDAS!", by.name + " ganha 2 moedas por jogador na festa");
                    yield return new WaitForSeconds(0.6f);
                    // Pays 2 per seat, so with 4 seats s gets 8.
                    HostCoins(s, 2 * seatCount, true);
                    break;
                case 5:
                    Banner(3, 2.2f, "ERUPÇÃO!", "pedras de fogo caem: todo mundo menos " + by.name + " perde 1 coração");
                    yield return new WaitForSeconds(0.8f);
                    // Every seat except s receives the Emit call and loses 1 through HostHurt.
                    for (int i = 0; i < seatCount; i++)
                        if (i != s) { Emit(33, i, 12, 1); HostHurt(i, 1, true); }
                    break;
                default:
                    Banner(4, 2.2f, "BÊNÇÃO DA ÁRVORE!", "todo mundo recupera 1 coração");
                    yield return new WaitForSeconds(0.6f);
                    // Every seat, including s, gets HostHeal(i, 1).
                    for (int i = 0; i < seatCount; i++) HostHeal(i, 1);
                    break;
            }
        }
    }
}
