/*
 * Builds the voxel models for board obstacles and monsters. Every model hangs under boardRoot and
 * is assembled from pivots made by VoxelFactory.Pivot plus boxes from Cb. BuildTroll places a
 * troll beside an obstacle and stores its root and arm pivots on the MapOb. BuildSweeper aims a
 * pivot from sweepA toward sweepB and puts theme-dependent pieces on a child pivot. BuildMonster
 * must run first for a monster: it sets m.root and m.body, which every kind builder then reads,
 * and it picks the builder by m.kind; each builder stores the part pivots it creates (head, jaw,
 * legs, tail, wings, segs) on the MapMon.
 */
using Newtonsoft.Json;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using Unity.Services.Multiplayer;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        void BuildTroll(MapOb ob, MapBr b)
        {
            // The offset axis is the obstacle's yaw turned 90 degrees. For obstYaw 0,
            // Euler(0,90,0)*forward is (1,0,0), so the troll stands at obstPos + (1.9,0,0), and
            // its height is then snapped to the terrain with GroundAt.
            Vector3 dr = Quaternion.Euler(0, b.obstYaw + 90, 0) * Vector3.forward;
            Vector3 p = b.obstPos + dr * 1.9f; p.y = GroundAt(p.x, p.z);
            var t = VoxelFactory.Pivot(boardRoot, p, "Troll");
            // Yaw minus 90 points the troll back along the offset axis toward the obstacle: for
            // obstYaw 0 its forward is (-1,0,0).
            t.rotation = Quaternion.Euler(0, b.obstYaw - 90, 0);
            // Skin has special cases for themes 2, 5 and 4 and a fallback for all others. Cloth
            // only has cases for themes 2 and 4, so theme 5 uses the fallback cloth.
            Color skin = boardTheme == 2 ? Hex("bcd8e8") : (boardTheme == 5 ? Hex("5a4a48") : (boardTheme == 4 ? Hex("6a9a8a") : Hex("6aa05a")));
            Color cloth = boardTheme == 2 ? Hex("6a5a8a") : (boardTheme == 4 ? Hex("a83a3a") : Hex("7a5a3a"));
            // Every body piece goes under this pivot rather than directly under t.
            var c = VoxelFactory.Pivot(t, Vector3.zero, "Corpo");
            Cb(c, new Vector3(-0.4f, 0.55f, 0), new Vector3(0.5f, 1.1f, 0.55f), Shade(skin, 0.9f));
            Cb(c, new Vector3(0.4f, 0.55f, 0), new Vector3(0.5f, 1.1f, 0.55f), Shade(skin, 0.9f));
            Cb(c, new Vector3(0, 1.3f, 0), new Vector3(1.5f, 0.6f, 1f), cloth);
            Cb(c, new Vector3(0, 1.95f, 0.05f), new Vector3(1.7f, 1.1f, 1.2f), skin);
            Cb(c, new Vector3(0, 1.75f, 0.62f), new Vector3(1.2f, 0.7f, 0.1f), Shade(skin, 1.1f));
            Cb(c, new Vector3(0, 2.75f, 0.2f), new Vector3(1.05f, 0.85f, 0.95f), skin);
            Cb(c, new Vector3(0, 2.62f, 0.7f), new Vector3(0.5f, 0.4f, 0.2f), Shade(skin, 0.85f));
            Cb(c, new Vector3(-0.28f, 2.95f, 0.68f), new Vector3(0.16f, 0.12f, 0.06f), Hex("ffe06a"), true);
            Cb(c, new Vector3(0.28f, 2.95f, 0.68f), new Vector3(0.16f, 0.12f, 0.06f), Hex("ffe06a"), true);
            Cb(c, new Vector3(-0.2f, 2.42f, 0.72f), new Vector3(0.1f, 0.22f, 0.08f), Hex("fff6e0"));
            Cb(c, new Vector3(0.2f, 2.42f, 0.72f), new Vector3(0.1f, 0.22f, 0.08f), Hex("fff6e0"));
            Cb(c, new Vector3(0, 3.2f, 0.1f), new Vector3(0.4f, 0.12f, 0.6f), Shade(skin, 0.8f));
            // The left arm is a fixed box. The right arm below gets its own pivot at the shoulder,
            // so rotating that pivot swings the arm and the club together.
            Cb(c, new Vector3(-0.98f, 1.6f, 0.1f), new Vector3(0.4f, 1.5f, TileTop), skin);
            var arm = VoxelFactory.Pivot(c, new Vector3(0.98f, 2.3f, 0.1f), "Braco");
            // Arm and club pieces sit at negative y under the shoulder pivot, so the pivot acts as
            // the hinge at their top.
            Cb(arm, new Vector3(0, -0.7f, 0), new Vector3(TileTop, 1.5f, 0.44f), skin);
            Cb(arm, new Vector3(0, -1.4f, 0.55f), new Vector3(0.36f, 0.36f, 1.4f), Hex("6a4428"));
            Cb(arm, new Vector3(0, -1.4f, 1.3f), new Vector3(0.6f, 0.6f, 0.6f), Hex("5a3a20"));
            Cb(arm, new Vector3(0.2f, -1.2f, 1.4f), new Vector3(0.14f, 0.14f, 0.14f), Hex("b8b8c4"));
            // These two pieces are parented to t rather than the body pivot, so they sit at the
            // troll's side outside the body hierarchy.
            Cb(t, new Vector3(-0.9f, StepTime, 0.6f), new Vector3(0.6f, 0.6f, 0.6f), Hex("c8a878"));
            Cb(t, new Vector3(-0.9f, 0.64f, 0.6f), new Vector3(StepTime, 0.12f, StepTime), Hex("ffd23f"), true);
            // The arm pivot is exposed as the obstacle's moving part, and t as its root.
            ob.moving = arm; ob.t = t;
        }

        Transform BuildSweeper()
        {
            // The returned pivot sits at sweepA; only its rotation is set here.
            var p = VoxelFactory.Pivot(boardRoot, sweepA, "Varredura");
            // All decoration goes under this child one unit up, so turning it spins the pieces
            // while the parent keeps its heading.
            var rot = VoxelFactory.Pivot(p, Vector3.up * 1f, "Giro");
            // Flattening y keeps the heading horizontal. If the squared length is at or below 0.01
            // (points within 0.1 of each other horizontally), forward is used instead of
            // normalizing a near-zero vector. For example, sweepB directly above sweepA gives d =
            // 0 and therefore forward.
            Vector3 d = sweepB - sweepA; d.y = 0;
            p.rotation = Quaternion.LookRotation(d.sqrMagnitude > 0.01f ? d.normalized : Vector3.forward);
            switch (boardTheme)
            {
                // Nine blocks at 40 degree steps close a full circle. The radius 0.9 is scaled by
                // 1, 1.2 or 1.4 in turn; for i = 4 the angle is 160 degrees and the radius is
                // 0.9*1.2 = 1.08.
                case 1:
                    for (int i = 0; i < 9; i++)
                    {
                        float a = i * 40f * Mathf.Deg2Rad;
                        Cb(rot, new Vector3(Mathf.Cos(a) * 0.9f, Mathf.Sin(a) * 0.9f, 0) * (1f + (i % 3) * 0.2f),
                           new Vector3(0.8f, 0.5f, 0.5f), i % 2 == 0 ? Hex("ffffff") : Hex("dff2ff"), true);
                    }
                    break;
                // Four boxes all centered on the pivot, each stretched along a different axis,
                // overlap into one rounded lump.
                case 2:
                    Cb(rot, Vector3.zero, new Vector3(1.8f, 1.8f, 1.8f), Hex("ffffff"));
                    Cb(rot, Vector3.zero, new Vector3(2.1f, 1.3f, 1.3f), Hex("f4faff"));
                    Cb(rot, Vector3.zero, new Vector3(1.3f, 2.1f, 1.3f), Hex("eef6ff"));
                    Cb(rot, Vector3.zero, new Vector3(1.3f, 1.3f, 2.1f), Hex("e8f4ff"));
                    break;
                // Five blocks span x from -2 to 2. Odd entries are one unit taller and raised 0.5,
                // which makes an alternating saw profile.
                case 3:
                    for (int i = 0; i < 5; i++)
                        Cb(rot, new Vector3(-2 + i, 0.4f + (i % 2) * 0.5f, 0), new Vector3(0.9f, 2f + (i % 2), 0.4f),
                           i % 2 == 0 ? Hex("8a3ac8") : Hex("c06aff"), true);
                    break;
                // Five columns across x from -2 to 2, each with a cap block near its top.
                case 4:
                    for (int i = 0; i < 5; i++)
                    {
                        Cb(rot, new Vector3(-2 + i, 0.5f, 0), new Vector3(1f, 2.2f, 0.6f), Hex("3aa0d8"));
                        Cb(rot, new Vector3(-2 + i, 1.7f, 0.2f), new Vector3(1f, 0.5f, 0.6f), Hex("f4fbff"));
                    }
                    break;
                // A centered cube with two crossed bars that share its center.
                case 5:
                    Cb(rot, Vector3.zero, new Vector3(1.7f, 1.7f, 1.7f), Hex("2a2224"));
                    Cb(rot, Vector3.zero, new Vector3(1.9f, StepTime, 1.4f), Hex("ff7a1a"), true);
                    Cb(rot, Vector3.zero, new Vector3(StepTime, 1.9f, 1.4f), Hex("ffb030"), true);
                    break;
                // Theme 0 and every unlisted theme land here. Six boxes 3.2 long along x, turned
                // 0, 15, ... 75 degrees about x, form a faceted log. The end caps at x = ±1.62 sit
                // just past its half length of 1.6.
                default:
                    for (int i = 0; i < 6; i++)
                        Cb(rot, Vector3.zero, new Vector3(3.2f, 0.95f, 0.95f), i % 2 == 0 ? Hex("7a5030") : Hex("6a4428")).transform.localRotation = Quaternion.Euler(i * 15f, 0, 0);
                    Cb(rot, new Vector3(1.62f, 0, 0), new Vector3(0.06f, 0.8f, 0.8f), Hex("d8b080"));
                    Cb(rot, new Vector3(-1.62f, 0, 0), new Vector3(0.06f, 0.8f, 0.8f), Hex("d8b080"));
                    Cb(rot, new Vector3(0.4f, 0.5f, 0), new Vector3(1.2f, 0.12f, 0.5f), Hex("5ab83a"));
                    break;
            }
            // The outer heading pivot is returned, not the spinning child.
            return p;
        }

        void BuildMonster(MapMon m)
        {
            // m.kind indexes MonNames, so it must be a valid key there before any building
            // happens.
            var root = VoxelFactory.Pivot(boardRoot, m.home, MonNames[m.kind]);
            m.root = root;
            m.body = VoxelFactory.Pivot(root, Vector3.zero, "Corpo");
            // Kinds 2 and 6 share BuildFlyer, with only 6 built as the dragon variant. Kind 0, 4,
            // 7 and every unlisted kind fall to BuildQuad.
            switch (m.kind)
            {
                case 1: BuildSpider(m); break;
                case 2: BuildFlyer(m, false); break;
                case 6: BuildFlyer(m, true); break;
                case 3: BuildWraith(m); break;
                case 5: BuildSerpent(m); break;
                default: BuildQuad(m); break;
            }
        }

        // criatura de quatro patas
        void BuildQuad(MapMon m)
        {
            // Kind 4 uses scale 1.5 and kind 7 uses 1.25. Every other kind uses 1.3 and the
            // default palette.
            Color dark, mid, eye, hi;
            float scale;
            switch (m.kind)
            {
                case 4: dark = Hex("3a2a4a"); mid = Hex("5a3a6a"); eye = Hex("ff6ad8"); hi = Hex("c06aff"); scale = 1.5f; break;
                case 7: dark = Hex("1e1818"); mid = Hex("3a2a26"); eye = Hex("ffb030"); hi = Hex("ff6a1a"); scale = 1.25f; break;
                default: dark = Hex("4a5266"); mid = Hex("8a92a6"); eye = Hex("8fe0ff"); hi = Hex("2a2e3a"); scale = 1.3f; break;
            }
            Transform body = m.body;
            // The body scale applies to every piece parented under body, including head, legs and
            // tail. It does not reach the den, which hangs from boardRoot.
            body.localScale = Vector3.one * scale;
            Cb(body, new Vector3(0, 0.95f, 0), new Vector3(0.85f, 0.7f, 1.7f), dark);
            Cb(body, new Vector3(0, 0.88f, 0.55f), new Vector3(0.95f, 0.8f, 0.6f), mid);
            // Four spine ridges run front to back with heights 0.22, 0.19, 0.16 and 0.13. Kind 0
            // uses a shade of dark with the flag off, while every other kind uses hi with the flag
            // on.
            for (int i = 0; i < 4; i++) Cb(body, new Vector3(0, 1.36f, 0.5f - i * 0.35f), new Vector3(0.18f, 0.22f - i * 0.03f, 0.22f), m.kind == 0 ? Shade(dark, 0.8f) : hi, m.kind != 0);
            // Only kind 7 gets the three stripes, and they sit on the right flank only, at x 0.44.
            if (m.kind == 7) { for (int i = 0; i < 3; i++) { Cb(body, new Vector3(0.44f, 0.95f, 0.4f - i * 0.45f), new Vector3(0.03f, 0.4f, 0.1f), hi, true); } }
            m.head = VoxelFactory.Pivot(body, new Vector3(0, 1.25f, 1f), "Cabeca");
            Cb(m.head, new Vector3(0, 0.05f, 0.1f), new Vector3(0.62f, 0.55f, 0.6f), dark);
            Cb(m.head, new Vector3(0, -0.05f, 0.55f), new Vector3(0.36f, 0.28f, 0.5f), mid);
            Cb(m.head, new Vector3(0, 0.04f, 0.82f), new Vector3(0.14f, 0.1f, 0.06f), Hex("1a1a1a"));
            Cb(m.head, new Vector3(-0.17f, 0.15f, 0.41f), new Vector3(0.12f, 0.08f, 0.04f), eye, true);
            Cb(m.head, new Vector3(0.17f, 0.15f, 0.41f), new Vector3(0.12f, 0.08f, 0.04f), eye, true);
            // Kind 4 gets long horns splayed outward by ±25 degrees; all other kinds get short
            // upright blocks.
            if (m.kind == 4)
            {
                Cb(m.head, new Vector3(-0.3f, 0.45f, -0.05f), new Vector3(0.12f, 0.5f, 0.12f), Hex("e8dcc4")).transform.localRotation = Quaternion.Euler(-30, 0, 25);
                Cb(m.head, new Vector3(0.3f, 0.45f, -0.05f), new Vector3(0.12f, 0.5f, 0.12f), Hex("e8dcc4")).transform.localRotation = Quaternion.Euler(-30, 0, -25);
            }
            else
            {
                Cb(m.head, new Vector3(-0.2f, 0.4f, -0.05f), new Vector3(0.14f, 0.3f, 0.12f), dark);
                Cb(m.head, new Vector3(0.2f, 0.4f, -0.05f), new Vector3(0.14f, 0.3f, 0.12f), dark);
            }
            // The jaw pieces sit under their own pivot below the front of the head, so they can be
            // turned apart from the head.
            m.jaw = VoxelFactory.Pivot(m.head, new Vector3(0, -0.2f, 0.35f), "Mandibula");
            Cb(m.jaw, new Vector3(0, -0.04f, 0.2f), new Vector3(0.3f, 0.1f, TileTop), Shade(mid, 0.85f));
            Cb(m.jaw, new Vector3(-0.1f, 0.04f, 0.36f), new Vector3(0.04f, 0.08f, 0.04f), Hex("fff6e0"));
            Cb(m.jaw, new Vector3(0.1f, 0.04f, 0.36f), new Vector3(0.04f, 0.08f, 0.04f), Hex("fff6e0"));
            // pernas
            m.legs = new Transform[4];
            for (int i = 0; i < 4; i++)
            {
                // Even i is on the left (-0.3) and odd i on the right; i < 2 is at the front. That
                // orders legs[] as front-left, front-right, back-left, back-right, each hinged at
                // hip height 0.75 with its pieces hanging below.
                var leg = VoxelFactory.Pivot(body, new Vector3(i % 2 == 0 ? -0.3f : 0.3f, 0.75f, i < 2 ? 0.55f : -0.6f), "Perna");
                Cb(leg, new Vector3(0, -0.35f, 0), new Vector3(0.24f, 0.7f, 0.26f), dark);
                Cb(leg, new Vector3(0, -0.7f, 0.05f), new Vector3(0.28f, 0.1f, 0.34f), Shade(dark, 0.8f));
                m.legs[i] = leg;
            }
            m.tail = VoxelFactory.Pivot(body, new Vector3(0, 1.1f, -0.85f), "Cauda");
            // For kind 7 the tail takes the hi color with the flag on; for other kinds it uses mid
            // with the flag off.
            Cb(m.tail, new Vector3(0, 0.1f, -0.45f), new Vector3(0.2f, 0.2f, 0.9f), m.kind == 7 ? hi : mid, m.kind == 7);
            // The den is a sibling of the monster root at the same home point, so it stays put and
            // unscaled whatever happens to root or body.
            var den = VoxelFactory.Pivot(boardRoot, m.home, "Toca");
            for (int i = 0; i < 5; i++)
            {
                // Five rocks at 72 degree steps, offset by 0.4 rad, ring the den at radius 2.2.
                // TRock alternates between two variants.
                float a = i * 72f * Mathf.Deg2Rad + 0.4f;
                Cb(den, new Vector3(Mathf.Cos(a) * 2.2f, StepTime, Mathf.Sin(a) * 2.2f), new Vector3(0.9f, 0.6f, 0.7f), TRock(i % 2));
            }
            Cb(den, new Vector3(1.4f, 0.08f, -1f), new Vector3(0.7f, 0.1f, 0.12f), Hex("e8dcc4"));
        }

        void BuildSpider(MapMon m)
        {
            Transform body = m.body;
            body.localScale = Vector3.one * 1.3f;
            // The abdomen sits behind the center at z -0.6, and the smaller thorax sits in front
            // of it.
            Cb(body, new Vector3(0, 0.9f, -0.6f), new Vector3(1.3f, 1f, 1.4f), Hex("2a2030"));
            Cb(body, new Vector3(0, 1.42f, -0.6f), new Vector3(0.5f, 0.06f, 0.9f), Hex("c06aff"), true);
            Cb(body, new Vector3(0, 0.8f, StepTime), new Vector3(0.8f, 0.6f, 0.7f), Hex("3a2c40"));
            m.head = VoxelFactory.Pivot(body, new Vector3(0, 0.85f, 0.65f), "Cabeca");
            // Four eyes sit at x -0.21, -0.07, 0.07 and 0.21, with every other eye raised by 0.08.
            for (int i = 0; i < 4; i++)
                Cb(m.head, new Vector3(-0.21f + i * 0.14f, 0.12f + (i % 2) * 0.08f, 0.05f), new Vector3(0.08f, 0.08f, 0.04f), Hex("ff3a3a"), true);
            m.jaw = VoxelFactory.Pivot(m.head, new Vector3(0, -0.1f, 0.05f), "Quelicera");
            Cb(m.jaw, new Vector3(-0.12f, -0.12f, 0.08f), new Vector3(0.08f, 0.26f, 0.08f), Hex("e8dcc4"));
            Cb(m.jaw, new Vector3(0.12f, -0.12f, 0.08f), new Vector3(0.08f, 0.26f, 0.08f), Hex("e8dcc4"));
            m.legs = new Transform[8];
            for (int i = 0; i < 8; i++)
            {
                // Legs 0 to 3 go on the left (side -1) and legs 4 to 7 on the right. seg counts
                // front to back along z on each side.
                int side = i < 4 ? -1 : 1;
                int seg = i % 4;
                var leg = VoxelFactory.Pivot(body, new Vector3(0.35f * side, 0.85f, 0.45f - seg * StepTime), "Perna");
                // The yaw mirrors by side. At seg 0 it is -150 degrees on the left and 150 on the
                // right, and it changes by QuickWait per segment.
                leg.localRotation = Quaternion.Euler(0, side * (60f - seg * QuickWait) + 90f * side, 0);
                // Each leg is an upper piece tilted up by -35 degrees plus a lower piece at its
                // far end tilted by 20 degrees.
                Cb(leg, new Vector3(0, 0.25f, 0.45f), new Vector3(0.1f, 0.1f, 0.9f), Hex("2a2030")).transform.localRotation = Quaternion.Euler(-35, 0, 0);
                Cb(leg, new Vector3(0, -0.15f, 1.05f), new Vector3(0.08f, 0.9f, 0.08f), Hex("3a2c40")).transform.localRotation = Quaternion.Euler(20, 0, 0);
                m.legs[i] = leg;
            }
            // teia
            var web = VoxelFactory.Pivot(m.root, new Vector3(0, 0, -1.8f), "Teia");
            // Six full-length spokes 30 degrees apart cover 180 degrees; each bar passes through
            // the center, giving twelve rays.
            for (int i = 0; i < 6; i++)
                Cb(web, new Vector3(0, 1.6f, 0), new Vector3(0.04f, 3.2f, 0.04f), new Color(1, 1, 1), true).transform.localRotation = Quaternion.Euler(0, 0, i * 30f);
            for (int r = 1; r < 4; r++)
                for (int i = 0; i < 6; i++)
                {
                    float a = i * 60f * Mathf.Deg2Rad;
                    // Rings r = 1 to 3 have radius 0.45r. Each bar sits at angle a and is rotated
                    // by a + 90 degrees, which lays it tangent to its ring.
                    Cb(web, new Vector3(Mathf.Cos(a) * r * 0.45f, 1.6f + Mathf.Sin(a) * r * 0.45f, 0), new Vector3(0.36f, 0.03f, 0.03f), new Color(0.92f, 0.92f, 1f), true).transform.localRotation = Quaternion.Euler(0, 0, i * 60 + 90);
                }
        }

        void BuildFlyer(MapMon m, bool dragon)
        {
            Transform body = m.body;
            // The dragon flag chooses the palette and doubles the scale: 2.2 against 1.1.
            var skin = dragon ? Hex("b8282a") : Hex("6a7a9a");
            var bell = dragon ? Hex("e8b060") : Hex("d8dce8");
            var wing = dragon ? Hex("8a1a22") : Hex("8a9ab8");
            var eye = dragon ? Hex("ffe06a") : Hex("8fe0ff");
            float scale = dragon ? 2.2f : 1.1f;
            if (!dragon)
            {
                // The plain flyer perches on four stacked rocks that narrow by 0.25 per level. The
                // top block is centered at 3.9 with height 1.1, so its top is near 4.45, which is
                // why the body is moved up to 4.4.
                for (int i = 0; i < 4; i++) Cb(m.root, new Vector3(0, 0.6f + i * 1.1f, 0), new Vector3(1.6f - i * 0.25f, 1.1f, 1.5f - i * 0.25f), TRock(i % 2));
                body.localPosition = new Vector3(0, 4.4f, 0);
            }
            body.localScale = Vector3.one * scale;
            Cb(body, new Vector3(0, 0.9f, 0), new Vector3(0.8f, 0.8f, 1.4f), skin);
            Cb(body, new Vector3(0, 0.75f, 0.15f), new Vector3(0.6f, 0.5f, 1.1f), bell);
            m.head = VoxelFactory.Pivot(body, new Vector3(0, 1.5f, 0.75f), "Cabeca");
            if (dragon)
            {
                m.segs = new Transform[2];
                Cb(body, new Vector3(0, 1.25f, 0.65f), new Vector3(0.45f, 0.45f, 0.6f), skin);
                Cb(m.head, new Vector3(0, 0.1f, 0.25f), new Vector3(0.6f, 0.45f, 0.8f), skin);
                Cb(m.head, new Vector3(0, -0.02f, 0.7f), new Vector3(TileTop, 0.28f, 0.4f), skin);
                Cb(m.head, new Vector3(-0.2f, 0.42f, -0.05f), new Vector3(0.1f, 0.5f, 0.1f), Hex("e8dcc4")).transform.localRotation = Quaternion.Euler(-50, 0, 10);
                Cb(m.head, new Vector3(0.2f, 0.42f, -0.05f), new Vector3(0.1f, 0.5f, 0.1f), Hex("e8dcc4")).transform.localRotation = Quaternion.Euler(-50, 0, -10);
                Cb(m.head, new Vector3(-0.2f, 0.22f, 0.5f), new Vector3(0.1f, 0.07f, 0.05f), eye, true);
                Cb(m.head, new Vector3(0.2f, 0.22f, 0.5f), new Vector3(0.1f, 0.07f, 0.05f), eye, true);
                m.jaw = VoxelFactory.Pivot(m.head, new Vector3(0, -0.15f, 0.3f), "Mandibula");
                Cb(m.jaw, new Vector3(0, -0.06f, 0.3f), new Vector3(0.36f, 0.12f, 0.6f), bell);
                for (int i = 0; i < 5; i++) Cb(body, new Vector3(0, 1.36f, 0.4f - i * 0.3f), new Vector3(0.08f, 0.2f, 0.16f), Hex("e8b060"));
            }
            else
            {
                // The non-dragon head is a cube plus a cap, a beak and two eyes.
                Cb(m.head, new Vector3(0, 0.05f, 0.1f), new Vector3(TileTop, TileTop, TileTop), bell);
                Cb(m.head, new Vector3(0, 0.25f, -0.02f), new Vector3(0.5f, 0.12f, 0.5f), skin);
                Cb(m.head, new Vector3(0, -0.02f, 0.38f), new Vector3(0.14f, 0.12f, 0.24f), Hex("ffd23f"));
                Cb(m.head, new Vector3(-0.12f, 0.12f, 0.32f), new Vector3(0.08f, 0.06f, 0.04f), eye, true);
                Cb(m.head, new Vector3(0.12f, 0.12f, 0.32f), new Vector3(0.08f, 0.06f, 0.04f), eye, true);
                // This pivot has no pieces, but it ensures m.jaw is set for both variants.
                m.jaw = VoxelFactory.Pivot(m.head, Vector3.zero, "Bico");
            }
            // asas
            m.wingL = VoxelFactory.Pivot(body, new Vector3(-0.38f, 1.2f, 0.1f), "AsaE");
            m.wingR = VoxelFactory.Pivot(body, new Vector3(0.38f, 1.2f, 0.1f), "AsaD");
            // s = 0 builds the left wing with sg -1, which mirrors every x offset. Both wings
            // extend outward from their shoulder pivots, with the tip piece centered at 1.5*sg.
            for (int s = 0; s < 2; s++)
            {
                var w = s == 0 ? m.wingL : m.wingR; float sg = s == 0 ? -1 : 1;
                Cb(w, new Vector3(0.8f * sg, 0.05f, 0), new Vector3(1.6f, 0.1f, 0.25f), skin);
                Cb(w, new Vector3(0.75f * sg, 0f, -0.45f), new Vector3(1.5f, 0.05f, 0.8f), wing);
                Cb(w, new Vector3(1.5f * sg, -0.02f, -0.35f), new Vector3(0.7f, 0.05f, 0.6f), Shade(wing, 0.9f));
            }
            // cauda
            m.tail = VoxelFactory.Pivot(body, new Vector3(0, 0.9f, -0.7f), "Cauda");
            Cb(m.tail, new Vector3(0, 0, -0.5f), new Vector3(0.3f, 0.25f, 1f), skin);
            if (dragon)
            {
                Cb(m.tail, new Vector3(0, 0, -1.2f), new Vector3(0.2f, 0.18f, 0.6f), skin);
                Cb(m.tail, new Vector3(0, 0.08f, -1.55f), new Vector3(0.36f, 0.06f, 0.3f), Hex("e8b060"));
            }
            else
            {
                // Three thin tail feathers sit side by side at x -0.15, 0 and 0.15.
                for (int i = 0; i < 3; i++) Cb(m.tail, new Vector3(-0.15f + i * 0.15f, 0, -1.1f), new Vector3(0.12f, 0.04f, 0.6f), wing);
            }
            m.legs = new Transform[2];
            for (int s = 0; s < 2; s++)
            {
                // legs[0] is the left leg at x -0.22 and legs[1] is the right. Both are hinged at
                // 0.55 with their pieces below.
                var leg = VoxelFactory.Pivot(body, new Vector3(s == 0 ? -0.22f : 0.22f, 0.55f, 0.1f), "Perna");
                Cb(leg, new Vector3(0, -0.22f, 0), new Vector3(0.14f, 0.45f, 0.14f), dragon ? skin : Hex("ffd23f"));
                Cb(leg, new Vector3(0, -0.46f, 0.08f), new Vector3(0.26f, 0.06f, 0.3f), Hex("2a2a2a"));
                m.legs[s] = leg;
            }
        }

        void BuildWraith(MapMon m)
        {
            Transform body = m.body;
            // The body is lifted 0.6 off the home point, so the wraith has no legs or feet
            // touching the ground.
            body.localPosition = Vector3.up * 0.6f;
            Color ghost = Hex("bfe0f4"), mist = Hex("8ab4d8"), core = Hex("8fe0ff");
            // Five stacked layers widen as they rise (width 0.6 to 1.08, depth 0.5 to 0.9) and
            // alternate between the two colors.
            for (int i = 0; i < 5; i++) Cb(body, new Vector3(0, StepTime + i * TileTop, 0), new Vector3(0.6f + i * 0.12f, 0.44f, 0.5f + i * 0.1f), i % 2 == 0 ? ghost : mist);
            m.head = VoxelFactory.Pivot(body, new Vector3(0, 2.5f, 0.05f), "Capuz");
            Cb(m.head, Vector3.zero, new Vector3(0.9f, 0.85f, 0.85f), ghost);
            Cb(m.head, new Vector3(0, -0.05f, 0.38f), new Vector3(0.6f, 0.55f, 0.12f), Hex("101828"));
            Cb(m.head, new Vector3(-0.14f, 0.02f, 0.45f), new Vector3(0.12f, 0.08f, 0.04f), core, true);
            Cb(m.head, new Vector3(0.14f, 0.02f, 0.45f), new Vector3(0.12f, 0.08f, 0.04f), core, true);
            Cb(m.head, new Vector3(0, 0.5f, -0.1f), new Vector3(0.4f, StepTime, 0.4f), mist);
            // braços espectrais
            m.wingL = VoxelFactory.Pivot(body, new Vector3(-0.6f, 2f, 0), "BracoE");
            m.wingR = VoxelFactory.Pivot(body, new Vector3(0.6f, 2f, 0), "BracoD");
            for (int s = 0; s < 2; s++)
            {
                var w = s == 0 ? m.wingL : m.wingR;
                Cb(w, new Vector3(0, -0.4f, 0.2f), new Vector3(StepTime, 0.8f, StepTime), mist);
                for (int i = 0; i < 3; i++) Cb(w, new Vector3(-0.1f + i * 0.1f, -0.9f, 0.35f), new Vector3(0.05f, StepTime, 0.05f), core, true);
            }
            // fragmentos
            m.segs = new Transform[4];
            // All four shards start identical: each pivot is at root height 1.8 with its piece 1.4
            // out on x. Rotating a pivot moves its shard around that center at radius 1.4.
            for (int i = 0; i < 4; i++)
            {
                var f = VoxelFactory.Pivot(m.root, Vector3.up * 1.8f, "Estilhaco");
                Cb(f, new Vector3(1.4f, 0, 0), new Vector3(0.22f, 0.5f, 0.22f), core, true).transform.localRotation = Quaternion.Euler(0, 0, 25);
                m.segs[i] = f;
            }
        }
    }
}
