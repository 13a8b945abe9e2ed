/*
 * Builds sky-level world content: a tavern shaped by its parameters, market stalls and related
 * props, a walkable node graph, and randomly dressed citizens. BuildTavern passes every piece
 * through TB with the same origin o and side, then records seats, a notice-board interactable, a
 * point light and a roof mesh built from the boxes it collected. It appends the result to taverns,
 * tavernSpots and tavernYaw. BuildMarket places stalls and karaoke interactables and calls
 * BuildSmithy, BuildRuneTable and BuildHatStand. BuildSkyNav rebuilds navNodes and navEdges from
 * scratch. SpawnCitizen draws its name, look and speed from the shared srng, so the order of calls
 * changes the results.
 */
using System;
using System.Collections.Generic;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Multiplayer;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Offsets into w run from -w/2 to w/2 in the first coordinate and offsets into d from -d/2
        /// to d/2 in the third, with d/2 as the door wall. door is the width of the gap left in
        /// that wall. The default is 3.8, so doorTop is GalHoldY unless door is above 4.
        /// </summary>
        TavernInfo BuildTavern(string name, Vector2 o, float w, float d, int side, Color roofCol, float door = 3.8f)
        {
            var tv = new TavernInfo { name = name };
            Color wood = C("8a6040"), stone = C(""), shelf = C("f2ece0");
            float h = SvReach;
            // The strips start at -d/2 + 1 and step by 2 while below d/2. With d = 10 they sit at
            // -4, -2, 0, 2 and 4, and the bit test gives the first colour to -4, 0 and 4.
            for (float x = -d / 2 + 1; x < d / 2; x += 2f) TB(o, side, 0, 0.005f, x, w - 0.8f, 0.04f, 1.95f, ((int)x & 2) == 0 ? C("a87a50") : C(""), false);
            TB(o, side, 0, 0, -d / 2, w, h, 0.8f, shelf, true);
            TB(o, side, -w / 2, 0, 0, 0.8f, h, d, shelf, true);
            TB(o, side, w / 2, 0, 0, 0.8f, h, d, shelf, true);
            float doorTop = door > 4f ? 4.3f : GalHoldY;
            // The door wall is split into two side pieces that meet the gap. With w = 12 and door
            // = 3.8, sideW is 4.1 and each piece is centred at ±3.95, so it spans from 1.9 out to
            // 6, which is w/2.
            float sideW = (w - door) / 2f;
            TB(o, side, -(door / 2 + sideW / 2), 0, d / 2, sideW, h, 0.8f, shelf, true);
            TB(o, side, door / 2 + sideW / 2, 0, d / 2, sideW, h, 0.8f, shelf, true);
            // The piece over the door fills from doorTop up to h and is 0.2 wider than the gap.
            TB(o, side, 0, doorTop, d / 2, door + 0.2f, h - doorTop, 0.8f, shelf, true);
            foreach (float dFr in new[] { -1f, 1f }) TB(o, side, dFr * (door / 2 + 0.2f), 0, d / 2 + 0.1f, 0.4f, doorTop + 0.3f, 1.0f, stone);
            TB(o, side, 0, doorTop, d / 2 + 0.1f, door + 0.8f, 0.35f, 1.0f, stone);
            foreach (float cx in new[] { -w / 2, w / 2 })
                foreach (float cz in new[] { -d / 2, d / 2 }) TB(o, side, cx, 0, cz, 1, h + 0.2f, 1, stone, true);
            TB(o, side, 0, h - 0.4f, -d / 2, w + 0.2f, 0.35f, 1f, C("d9b75a"));
            TB(o, side, 0, h - 0.4f, d / 2, w + 0.2f, 0.35f, 1f, C("d9b75a"));
            TB(o, side, -w / 2, h - 0.4f, 0, 1f, 0.35f, d + 0.2f, C("d9b75a"));
            TB(o, side, w / 2, h - 0.4f, 0, 1f, 0.35f, d + 0.2f, C("d9b75a"));
            TB(o, side, -(door / 2 + sideW / 2), 1f, d / 2 + 0.02f, sideW, AltarStepRise, 0.9f, wood);
            TB(o, side, door / 2 + sideW / 2, 1f, d / 2 + 0.02f, sideW, AltarStepRise, 0.9f, wood);
            for (int sg = -1; sg <= 1; sg += 2)
            {
                TB(o, side, -w / 2, StageH, sg * d / 4, 1f, 1.3f, 1.6f, C(""), false, true);
                TB(o, side, w / 2, StageH, sg * d / 4, 1f, 1.3f, 1.6f, C(""), false, true);
                TB(o, side, sg * w / 4 + sg * 1.2f, StageH, d / 2, 1.6f, 1.3f, 1f, C(""), false, true);
            }
            // fy is clamped so this piece stays at least 1.05 below h, even for tall doors.
            float fy = Mathf.Min(doorTop + 0.35f, h - 0.75f - 0.3f);
            TB(o, side, 0, fy, d / 2 + 0.55f, 4.4f, 1f, 0.2f, C(""));
            TB(o, side, 0, fy + 0.2f, d / 2 + 0.68f, RippleSpeed, 0.55f, 0.08f, C(""), false, true);
            TB(o, side, -(door / 2 + RollTime), GainLife, d / 2 + 0.6f, 0.4f, 0.6f, 0.4f, C(""), false, true);
            TB(o, side, door / 2 + RollTime, GainLife, d / 2 + 0.6f, 0.4f, 0.6f, 0.4f, C(""), false, true);
            // barZ is measured in from the back wall at -d/2. The bar, the stool row and the table
            // rows are all placed relative to it.
            float barZ = -d / 2 + GalHoldY;
            TB(o, side, 0, 0, barZ, w * 0.55f, NormDmg, 1.0f, C("7a5236"), true);
            TB(o, side, 0, NormDmg, barZ, w * 0.55f + 0.2f, 0.12f, 1.2f, C(""));
            TB(o, side, 0, 0, -d / 2 + 0.9f, w * 0.6f, 3f, 0.8f, stone, true);
            string[] corBot = { "5cff9a", "ff5a6a", "8a6bff", "ffd23f", "63e6ff" };
            for (int k = 0; k < 12; k++)
            {
                // Twelve items are spread evenly across 0.54w. With w = 12 the step is about
                // 0.589, from -3.24 to 3.24. Even k sits at height 1.4 and odd k at 2.3, and the
                // colours cycle through the five corBot entries.
                float kx = -w * 0.27f + k * (w * 0.54f / 11);
                TB(o, side, kx, 1.4f + (k % 2) * 0.9f, -d / 2 + 1.35f, AltarStepRise, 0.5f, AltarStepRise, C(corBot[k % corBot.Length]), false, true);
            }
            foreach (float tx in new[] { -w / 2 + 1.6f, w / 2 - 1.6f })
            {
                TB(o, side, tx, 0, -d / 2 + 1.6f, 1.3f, 1.4f, 1.3f, C(""), true);
                TB(o, side, tx, 0.35f, -d / 2 + 1.6f, 1.4f, 0.12f, 1.4f, C("3a3440"));
                TB(o, side, tx, 0.95f, -d / 2 + 1.6f, 1.4f, 0.12f, 1.4f, C("3a3440"));
                TB(o, side, tx, 1.4f, -d / 2 + 1.6f, 1.2f, 1.2f, 1.2f, C(""));
            }
            {
                // At least three stools are placed. bx starts at -w*AltarStepRise and adds nb - 1
                // equal gaps across 0.5w. Each stool also adds a Seat at the same point.
                int nb = Mathf.Max(3, Mathf.RoundToInt(w * 0.55f / RuneTrigger));
                for (int k = 0; k < nb; k++)
                {
                    float bx = -w * AltarStepRise + k * (w * 0.5f / Mathf.Max(1, nb - 1));
                    float bz = barZ + 1.5f;
                    TB(o, side, bx, 0, bz, AltarStepRise, 0.5f, AltarStepRise, stone);
                    TB(o, side, bx, NarrIn, bz, 0.7f, 0.12f, 0.7f, C("c0453c"));
                    seats.Add(new Seat { pos = TP(o, side, bx, bz), yaw = TYaw(side, 180f), height = 0.5f, label = "Sentar no balcão" });
                }
            }
            float tBase = barZ + GalHAx1;
            // Deeper taverns (d > 15) get a second table row 4.8 further in. Wider ones (w > 20)
            // push the two table columns 1 further out, so the layout gives two or four tables.
            int rows = d > 15f ? 2 : 1;
            float[] bandX = w > 20f ? new[] { -w / 4 - 1f, w / 4 + 1f } : new[] { -w / 4, w / 4 };
            for (int r2 = 0; r2 < rows; r2++)
                foreach (float bx in bandX)
                {
                    float tz = tBase + r2 * 4.8f;
                    TB(o, side, bx, 0, tz, 0.5f, RiftClose, 0.5f, stone, true);
                    TB(o, side, bx, RiftClose, tz, 2f, 0.15f, 2f, wood, true);
                    TB(o, side, bx + NarrOut, 1f, tz - 0.2f, 0.22f, NarrOut, 0.22f, C(""));
                    TB(o, side, bx - 0.4f, 1f, tz + NarrOut, NarrOut, 0.12f, NarrOut, C("f0d090"));
                    TB(o, side, bx, 1f, tz, 0.15f, 0.35f, 0.15f, C(""), false, true);
                    // Each triple is {first offset, third offset, yaw} for one of four seats
                    // around the table. One offset is always zero, so each seat sits on one axis.
                    foreach (var off in new[] { new[] { KPersp, 0f, 270f }, new[] { -1.7f, 0f, 90f }, new[] { 0f, KPersp, 180f }, new[] { 0f, -1.7f, 0f } })
                    {
                        float sx = bx + off[0], sz = tz + off[1];
                        TB(o, side, sx, 0, sz, 0.75f, 0.5f, 0.75f, wood);
                        // The back piece is pushed 0.32 further out along whichever offset is
                        // non-zero. It is thinned to 0.12 along that axis and kept at 0.75 along
                        // the other.
                        TB(o, side, sx + (off[0] != 0 ? Mathf.Sign(off[0]) * 0.32f : 0), 0.5f, sz + (off[1] != 0 ? Mathf.Sign(off[1]) * 0.32f : 0), off[0] != 0 ? 0.12f : 0.75f, 0.8f, off[1] != 0 ? 0.12f : 0.75f, stone);
                        seats.Add(new Seat { pos = TP(o, side, sx, sz), yaw = TYaw(side, off[2]), height = 0.5f, label = "Sentar à mesa" });
                    }
                }
            // g2x sits 1 inside the wall at -w/2, and g2z moves to 3.5 in deep taverns. The fire,
            // its light and the column above the roof all reuse this point.
            float g2x = -w / 2 + 1f, g2z = d > 15f ? 3.5f : 1.5f;
            TB(o, side, g2x, 0, g2z, 1.4f, GalHoldY, 3.2f, C("8a8478"), true);
            TB(o, side, g2x + NarrIn, NarrOut, g2z, 0.6f, 1f, StageH, C(""), false, true);
            TB(o, side, g2x + 0.5f, NarrOut, g2z, 0.5f, 0.5f, 1.2f, C(""), false, true);
            tv.firePos = TP(o, side, g2x + 0.8f, g2z) + Vector3.up * 0.8f;
            var fl = new GameObject("FireLight");
            // SetParent with false does not keep the world position, so the position is set
            // afterwards in world space. It is 0.6 above firePos, which is itself 0.8 above the TP
            // point.
            fl.transform.SetParent(skyRoot, false);
            fl.transform.position = tv.firePos + Vector3.up * 0.6f;
            var fli = fl.AddComponent<Light>();
            fli.type = LightType.Point;
            fli.color = C("ffb060");
            fli.range = TunnelCeil;
            fli.intensity = 1.5f;
            TB(o, side, -door / 2 - RuneTrigger, 1.2f, d / 2 - 0.5f, 2f, 1.4f, 0.15f, C("a87a50"));
            TB(o, side, -door / 2 - GainLife, 1.5f, d / 2 - 0.58f, 0.6f, RollTime, 0.05f, C("f8f4ec"));
            TB(o, side, -door / 2 - StageH, 1.4f, d / 2 - 0.58f, 0.5f, 0.6f, 0.05f, C("ffe8a0"));
            Vector3 bp = TP(o, side, -door / 2 - RuneTrigger, d / 2 - 1.4f);
            interactables.Add(new Interactable { pos = bp, radius = StageH, prompt = "Ler o quadro de avisos", use = OpenNoticeBoard });
            // Boxes passed with ceiling as the last argument are gathered here instead of standing
            // alone. BuildBoxMesh then merges them into the single object stored in tv.roof.
            var ceiling = new List<WorldGen.Box>();
            // Layer f is d + lifts[f] long and raised by f*RollTime. The loop stops at the first
            // length under 1.2. With d = 10 the lengths are 11.6, 10, 7.4, 4.8 and 2.2, then -0.4
            // breaks, giving five layers. The colour alternates between roofCol and roofCol
            // lightened 12% towards white.
            float[] lifts = { 1.6f, 0f, -2.6f, -5.2f, -7.8f, -10.4f, -13f };
            for (int f = 0; f < lifts.Length; f++)
            {
                float len = d + lifts[f];
                if (len < 1.2f) break;
                TB(o, side, 0, h + f * RollTime, 0, w + 1.6f - (f == 0 ? 0f : 0.6f), RollTime, len, f % 2 == 0 ? roofCol : Color.Lerp(roofCol, Color.white, 0.12f), false, false, ceiling);
            }
            TB(o, side, g2x, h, g2z, 1.2f, 6f, 1.2f, C("8a8478"), false, false, ceiling);
            TB(o, side, g2x, h + 6f, g2z, 1.5f, NarrOut, 1.5f, C("5a5450"), false, false, ceiling);
            tv.roof = WorldGen.BuildBoxMesh(skyRoot, "Roof_" + name, ceiling, gen.LitMat, gen.GlowMat);
            // The area is inset 0.4 from the inner wall corners. Min and Max order the corners
            // whichever way TP maps them for this side.
            Vector3 qA = TP(o, side, -w / 2 + 0.4f, -d / 2 + 0.4f), qB = TP(o, side, w / 2 - 0.4f, d / 2 - 0.4f);
            tv.area = Rect.MinMaxRect(Mathf.Min(qA.x, qB.x), Mathf.Min(qA.z, qB.z), Mathf.Max(qA.x, qB.x), Mathf.Max(qA.z, qB.z));
            tv.name = name;
            taverns.Add(tv);
            // Each call appends once to taverns, tavernSpots and tavernYaw, so within this method
            // the three lists grow in step.
            Vector3 table = TP(o, side, 0, -d / 2 + 2.15f);
            Vector3 stool = TP(o, side, w / 2 - RuneTrigger, d / 2 - GainLife);
            tavernSpots.Add(new KeyValuePair<Vector3, Vector3>(table, stool));
            tavernYaw.Add(TYaw(side, 0f));
            return tv;
        }

        void BuildMarket()
        {
            // The first SB argument receives the z value and the third the x value throughout this
            // method.
            string[] cols = { "c0453c", "2f8a7a", "d9b75a", "3d6fb5", "8a4fb0", "e07a3a" };
            int k = 0;
            // Rows run at z = 46, 55, 64, 73, 82, 91 and 100, with a stall at x = -9.5 and 9.5 on
            // each row, giving 14 slots.
            for (float z = 46f; z <= 100f; z += 9f)
                for (int side = -1; side <= 1; side += 2)
                {
                    float x = side * 9.5f;
                    // Left-side slots between CathGarden and EgAnimR are left empty. k still
                    // advances, so the colours of the remaining stalls stay tied to their slot.
                    if (side < 0 && z > CathGarden && z < EgAnimR) { k++; continue; }
                    var col = C(cols[k % cols.Length]);
                    foreach (var p in new[] { new Vector2(-1.8f, -1.4f), new Vector2(1.8f, -1.4f), new Vector2(-1.8f, 1.4f), new Vector2(1.8f, 1.4f) })
                        SB(z + p.x, 0, x + p.y, AltarStepRise, 3f, AltarStepRise, C("8a6040"), true);
                    SB(z, 0, x - side * 0.6f, 3.8f, 1f, 1.2f, C("a87a50"), true);
                    // Five canopy layers rise by 0.18 each and shrink by 0.5 and by NarrOut per
                    // layer. They alternate between the stall colour and white.
                    for (int t = 0; t < 5; t++)
                        SB(z, 3f + t * 0.18f, x, GalHAx1 - t * 0.5f, 0.18f, GalHoldY - t * NarrOut, t % 2 == 0 ? col : Color.white);
                    // The four items are spaced by RiftClose along z and take colours offset by k
                    // + ch + 2 from the stall's own. Only even ch passes true as the last
                    // argument.
                    for (int ch = 0; ch < 4; ch++)
                        SB(z - 1.3f + ch * RiftClose, 1f, x - side * 0.6f, NarrIn, 0.4f, NarrIn, C(cols[(k + ch + 2) % cols.Length]), false, ch % 2 == 0);
                    k++;
                }
            BuildSmithy();
            {
                float cz = 42f, cx = -24f;
                SB(cz, 0, cx, 9f, NarrOut, 7f, C("f8f4ec"), true);
                foreach (var p in new[] { new Vector2(-4, -3), new Vector2(4, -3), new Vector2(-4, 3), new Vector2(4, 3) })
                    SB(cz + p.x, NarrOut, cx + p.y, 0.4f, RippleSpeed, 0.4f, C("d9b75a"), true);
                // The four stacked layers shrink by 1.2 and 1 per step and alternate colour with
                // white.
                for (int s = 0; s < 4; s++)
                    SB(cz, 3.9f + s * 0.2f, cx, 9.6f - s * 1.2f, 0.2f, 7.6f - s * 1f, s % 2 == 0 ? C("") : Color.white);
                SB(cz - 3, NarrOut, cx - GainLife, 1.6f, GainLife, AltarStepRise, C("d9b75a"), true);
                SB(cz - 3, 0.5f, cx - 2.45f, 1.2f, RuneTrigger, 0.06f, C("bfe8ff"), false, true);
                {
                    string[] mC = { "b46bff", "3a7bd5", "ff8cc6" };
                    for (int m = 0; m < 3; m++)
                    {
                        float mx = cz - 0.5f + m * 1.6f, mz = cx - 2.4f;
                        SB(mx, NarrOut, mz, 0.5f, 0.15f, 0.5f, C("8a6040"), false);
                        SB(mx, NarrIn, mz, 0.12f, 0.9f, 0.12f, C("8a6040"), false);
                        SB(mx, 1.3f, mz, 0.55f, 0.6f, 0.32f, C(mC[m]), false);
                        SB(mx, 1.95f, mz, NarrOut, NarrOut, NarrOut, C(""), false);
                    }
                    SB(cz + 3.2f, NarrOut, cx + 1.5f, 1.4f, 1f, 1f, C(""), true);
                    float kx = 84f, kz = FarCell;
                    SB(kx, 0, kz, 4f, 1f, 1.4f, C(""), true);
                    SB(kx - 1, 1f, kz, 0.5f, RollTime, 0.5f, C(""), false, true);
                    SB(kx, 1f, kz, 0.4f, 0.9f, 0.4f, C(""), false, true);
                    SB(kx + NormDmg, 1f, kz, 0.6f, 0.5f, 0.6f, C(""), false, true);
                    for (int i = 0; i < 4; i++)
                    {
                        // The loop variable is copied so each lambda captures its own slot. A
                        // lambda capturing i would see the value left after the loop. Slot 2 is
                        // the microphone, slot 3 the drums and is raised an extra 0.35, and slots
                        // 0 and 1 are guitars 1 and 2.
                        int slot = i;
                        var kspot = KSpot(slot) + Vector3.up * (0.6f + (slot == 3 ? 0.35f : 0f));
                        interactables.Add(new Interactable { pos = kspot, radius = StageH, prompt = slot == 2 ? "Microfone: cantar (karaokê)" : (slot == 3 ? "Bateria: tocar (karaokê)" : "Guitarra " + (slot + 1) + ": tocar (karaokê)"), use = () => { EnterKaraoke(slot); } });
                    }
                    foreach (var pos in RuneTablePositions)
                        BuildRuneTable(pos);
                    BuildHatStand();
                }
            }
        }

        void BuildSkyNav()
        {
            navNodes.Clear();
            var edges = new List<List<int>>();
            // Add reuses any existing node closer than 1 unit (squared distance under 1), so
            // points that coincide merge into one node. It keeps edges indexed in step with
            // navNodes.
            int Add(Vector3 v)
            {
                for (int i = 0; i < navNodes.Count; i++) if ((navNodes[i] - v).sqrMagnitude < 1f) return i;
                navNodes.Add(v);
                edges.Add(new List<int>());
                return navNodes.Count - 1;
            }
            // Link makes edges undirected, ignores self-links and skips duplicates.
            void Link(int a, int b)
            {
                if (a == b) return;
                if (!edges[a].Contains(b)) edges[a].Add(b);
                if (!edges[b].Contains(a)) edges[b].Add(a);
            }
            // sixteen inner nodes at radius 17.5 and height 170 are joined into a closed loop.
            int R = 16;
            int[] ring = new int[R];
            for (int i = 0; i < R; i++)
            {
                float ang = i / (float)R * Mathf.PI * 2;
                ring[i] = Add(new Vector3(Mathf.Cos(ang) * 17.5f, 170f, Mathf.Sin(ang) * 17.5f));
            }
            for (int i = 0; i < R; i++) Link(ring[i], ring[(i + 1) % R]);
            int G = ExploreCell;
            int[] garden = new int[G];
            for (int i = 0; i < G; i++)
            {
                float deg = i * 360f / G;
                // Garden angles strictly between 55 and 125 degrees get no node and are marked -1.
                // The loop below skips any pair touching such an entry, so the outer ring has a
                // gap there.
                if (deg > 55f && deg < 125f) { garden[i] = -1; continue; }
                float ang = deg * Mathf.Deg2Rad;
                garden[i] = Add(new Vector3(Mathf.Cos(ang) * 60f, 170f, Mathf.Sin(ang) * 60f));
            }
            for (int i = 0; i < G; i++)
            {
                int a = garden[i], b = garden[(i + 1) % G];
                if (a >= 0 && b >= 0) Link(a, b);
            }
            float[] axLen = { 108f, CorruptCrossL, 64f, 108f };
            var axDir = new[] { new Vector2(1, 0), new Vector2(0, 1), new Vector2(-1, 0), new Vector2(0, -1) };
            for (int a = 0; a < 4; a++)
            {
                // Spoke a starts at ring node a*4, at 0, 90, 180 and 270 degrees. It adds a node
                // every 10 units from 30 up to axLen[a], shifted 1.5 in both coordinates. For
                // axLen 108 the last node is at 100, because 110 exceeds the limit.
                int prev = ring[a * (R / 4)];
                for (float s = 30f; s <= axLen[a]; s += 10f)
                {
                    Vector2 q = axDir[a] * s;
                    int n = Add(new Vector3(q.x + 1.5f, 170f, q.y + 1.5f));
                    Link(prev, n);
                    // At distance 60 the spoke also joins garden node a*8, unless that entry is a
                    // gap.
                    if (Mathf.Abs(s - 60f) < 0.1f && garden[a * 8] >= 0) Link(n, garden[a * 8]);
                    prev = n;
                }
            }
            // navEdges[i] lists the neighbours of navNodes[i].
            navEdges = edges.ToArray();
        }

        CharacterLook RandomElfLook(System.Random r)
        {
            string[] hair = { "f2ecdc", "e8edf5", "f2d16b", "d9b75a", "c8d8f0", "8b5a35", "2b2233", "ff8cc6", "3fd6a4" };
            string[] skin = { "ffe0c7", "f5c9a3", "dca27a", "a86f4c", "f8e0d0" };
            string[] cloth = { "f8f4ec", "2f8a7a", "3d6fb5", "d9b75a", "7a6ab8", "c0453c", "4aa88a", "e6dfcf" };
            string[] eyes = { "3fb6ff", "5cff9a", "ffd23f", "b46bff", "63e6ff", "8b5a35" };
            var l = new CharacterLook();
            l.gender = r.Next(2);
            l.hairStyle = r.Next(59);
            l.eyeStyle = r.Next(CharacterLook.EyeStyleNames.Length);
            // Zero appears twice among the eight entries, so it is chosen with probability 2/8.
            l.outfitStyle = new[] { 0, 2, 3, 5, 8, 4, 0, 6 }[r.Next(8)];
            l.hairO = C(hair[r.Next(hair.Length)]);
            l.skinO = C(skin[r.Next(skin.Length)]);
            l.eyeO = C(eyes[r.Next(eyes.Length)]);
            l.outfitO = C(cloth[r.Next(cloth.Length)]);
            l.accentO = C(r.NextDouble() < 0.5 ? "d9b75a" : "f8f4ec");
            // Two separate draws are used. 40% give accessory 4, then 30% of the remaining 60%
            // (18%) pick one of four listed values, and the other 42% get 0, 1 or 2.
            l.accessory = r.NextDouble() < 0.4 ? 4 : (r.NextDouble() < 0.3 ? new[] { 6, 8, 9, PTile }[r.Next(4)] : r.Next(3));
            return l;
        }

        Citizen SpawnCitizen(Vector3 pos, float yaw, bool seated, bool drinker, string[] lines)
        {
            // The name is drawn with replacement, so several citizens can share one.
            string name = CitizenNames[srng.Next(CitizenNames.Length)];
            var cgo = new GameObject("Citizen_" + name);
            cgo.transform.SetParent(skyRoot, false);
            cgo.transform.position = pos;
            var citz = cgo.AddComponent<Citizen>();
            citz.citizenName = name;
            int r100 = srng.Next(100);
            // r100 below 22 gives ElfNpcLook (22%), 22 to 41 gives PrimNpcLook (20%), and the
            // remaining 58% use RandomElfLook.
            CharacterLook look = r100 < 22 ? ElfNpcLook(srng, -1) : (r100 < 42 ? PrimNpcLook(srng, -1) : RandomElfLook(srng));
            citz.model = VoxelFactory.BuildCharacter(cgo.transform, look, Gui.Accent);
            // Only the model root is turned by yaw; the GameObject itself keeps its default
            // rotation at pos.
            citz.model.root.rotation = Quaternion.Euler(0, yaw, 0);
            citz.seated = seated;
            citz.drinker = drinker;
            citz.lines = lines;
            // speed falls between 1.8 and 2.6.
            citz.speed = 1.8f + (float)srng.NextDouble() * 0.8f;
            citizens.Add(citz);
            return citz;
        }

    }
}
