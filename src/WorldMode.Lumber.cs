/*
 * Streams choppable trees around a position, building a box-mesh tree plus a separate stump for
 * each nearby entry of gen.lumberTrees and destroying them again once they are far away. Per-tree
 * state lives in parallel arrays indexed by tree index (lumberObjs, lumberStumps, lumberInter),
 * with builtLumber recording which indices are built and lumberFalling which ones are
 * mid-animation. Chop state is persisted in Save.choppedTrees and Save.choppedAt, two lists kept
 * aligned by index. TreeReady reads that state and regrows a tree once enough play time has
 * passed. TreeFall animates a felled tree and then leaves either the stump or the regrown tree
 * visible. HoldAxe swaps the player's held weapons for a cube-built axe and back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode
    {
        /// <summary>
        /// Uses two radii: trees are built within 170 units but only torn down beyond 230, so a
        /// tree between the two stays as it is and the player moving back and forth near one edge
        /// does not rebuild it every call.
        /// </summary>
        void StreamLumber(Vector3 pp)
        {
            if (gen == null) return;
            // A length mismatch means the per-tree arrays no longer fit the tree list, so they are
            // rebuilt before any index is used.
            if (lumberObjs.Length != gen.lumberTrees.Count) BuildLumber();
            // LumberNear fills lumberNear with candidate indices; each one is then bounds-checked
            // and its flattened distance rechecked against the same 170 radius before building.
            gen.LumberNear(pp, 170f, lumberNear);
            foreach (int i in lumberNear)
            {
                if (i < 0 || i >= gen.lumberTrees.Count) continue;
                if (builtLumber.Contains(i)) continue;
                if ((Combat.Flat(gen.lumberTrees[i].pos - pp)).magnitude > 170f) continue;
                BuildLumberTree(i);
            }
            // Indices to drop are gathered first, so builtLumber is not changed while it is being
            // enumerated.
            lumberDrop.Clear();
            foreach (int i in builtLumber)
            {
                // A falling tree is never dropped here, so the TreeFall coroutine keeps a live
                // object for its whole animation.
                if (lumberFalling.Contains(i)) continue;
                if (Combat.Flat(gen.lumberTrees[i].pos - pp).magnitude > 230f) lumberDrop.Add(i);
            }
            foreach (int i in lumberDrop)
            {
                if (lumberObjs[i] != null) Destroy(lumberObjs[i]);
                if (lumberStumps[i] != null) Destroy(lumberStumps[i]);
                lumberObjs[i] = null;
                lumberStumps[i] = null;
                // The interactable is unregistered along with the meshes, so nothing can trigger a
                // chop on a tree that no longer exists.
                if (lumberInter[i] != null) interactables.Remove(lumberInter[i]);
                lumberInter[i] = null;
                builtLumber.Remove(i);
            }
        }

        /// <summary>
        /// Stores a sway amount in the colour's alpha in inverse form: sway 0 gives alpha 0.5, sway
        /// 0.3 gives 0.35, and any sway of 1 or more gives 0. Trunks are passed without it and keep
        /// their own alpha.
        /// </summary>
        static Color Lv(Color c, float sway)
        {
            c.a = 0.5f - Mathf.Clamp01(sway) * 0.5f;
            return c;
        }

        // ---------- lumber: per-tree box meshes ----------
        void BuildLumberTree(int i)
        {
            LumberTree lt = gen.lumberTrees[i];
            Vector3 pos = lt.pos;
            pos.y = gen.Ground(pos.x, pos.z);
            // Seeding from the tree's seed and index means a tree rebuilt after streaming out gets
            // the same random sizes and heights again.
            var rng = new System.Random(lt.seed ^ (i * 7919));
            float sc = lt.scale;
            var boxes = new List<WorldGen.Box>();

            WoodLook(lt.mat, out Color bark, out Color barkD, out Color core);
            // Bx adds a box centred on ox and oz whose base sits at oy and which rises by sh. For
            // example, width 0.62 at the origin gives min x of -0.31 and max x of 0.31. The two
            // flags mark the box as colliding or glowing.
            void Bx(float ox, float oy, float oz, float sw, float sh, float sd, Color col, bool col2 = false, bool gl = false)
                => boxes.Add(new WorldGen.Box
                {
                    min = new Vector3(ox - sw / 2f, oy, oz - sd / 2f),
                    max = new Vector3(ox + sw / 2f, oy + sh, oz + sd / 2f),
                    col = col, collide = col2, glow = gl
                });

            // Each material number picks its own shape; any material not listed uses the default
            // tree.
            switch (lt.mat)
            {
                case 23:
                    Bx(0, 0, 0, 0.62f, KDrumZ, 0.62f, bark, true);
                    Bx(0, 0, 0, 0.9f, 0.35f, 0.9f, barkD, true);
                    Color stA = VoxelFactory.Hex("2a5a34"), stB = VoxelFactory.Hex("38704a"), wv = VoxelFactory.Hex("eef6ff");
                    // Five crown tiers, each 0.62 narrower than the one below and 0.95 higher,
                    // starting at heights 1.5, 2.45, 3.4, 4.35 and 5.3, with sway rising by 0.05
                    // per tier.
                    for (int ri = 0; ri < 5; ri++)
                    {
                        float sw = RippleSpeed - ri * 0.62f;
                        float ty = 1.5f + ri * 0.95f;
                        Bx(0, ty, 0, sw, RiftClose, sw, Lv(ri % 2 == 0 ? stA : stB, 0.15f + ri * 0.05f));
                        Bx(0, ty + RiftClose, 0, sw * RollTime, 0.18f, sw * RollTime, Lv(wv, 0.15f + ri * 0.05f));
                        Bx(sw * 0.38f, ty + 0.1f, 0, sw * 0.22f, 0.5f, sw * 0.5f, Lv(stA, 0.2f + ri * 0.05f));
                        Bx(-sw * 0.38f, ty + 0.1f, 0, sw * 0.22f, 0.5f, sw * 0.5f, Lv(stB, 0.2f + ri * 0.05f));
                    }
                    Bx(0, 6.25f, 0, 0.5f, 0.6f, 0.5f, Lv(stB, 0.4f));
                    Bx(0, 6.85f, 0, 0.26f, 0.30f, 0.26f, Lv(wv, 0.45f));
                    break;
                case 26:
                {
                    float bu = 0;
                    // Eight stacked trunk segments drift sideways by z squared times 0.022,
                    // reaching about 1.08 at z of 7. Only the lowest three collide. bu keeps the
                    // last offset so that the crown sits on top of the leaning trunk.
                    for (int z = 0; z < 8; z++)
                    {
                        bu = z * z * 0.022f;
                        Bx(bu, z * 0.62f, 0, 0.52f - z * 0.015f, RollTime, 0.52f - z * 0.015f, z % 2 == 0 ? bark : barkD, z < 3);
                    }
                    // 4.96 is 8 times 0.62, the height where a ninth segment would start, just
                    // above the last segment's base.
                    float topY = 4.96f;
                    Bx(bu, topY - 0.1f, 0, 0.8f, 0.45f, 0.8f, Lv(VoxelFactory.Hex("3f8a3a"), 0.3f));
                    Color lbA = VoxelFactory.Hex("4fa84a"), lbB = VoxelFactory.Hex("3f8a3a");
                    for (int li = 0; li < 7; li++)
                    {
                        float ang = li / 7f * Mathf.PI * 2f + 0.3f;
                        float cx = Mathf.Cos(ang), cz = Mathf.Sin(ang);
                        // Each of the seven fronds steps outward in three boxes and droops by r
                        // squared times 0.12 (0.12, 0.48, then 1.08). Each box is stretched along
                        // whichever horizontal axis dominates its direction.
                        for (int r = 1; r <= 3; r++)
                        {
                            float rr = r * RiftClose;
                            bool alongX = Mathf.Abs(cx) > Mathf.Abs(cz);
                            Bx(bu + cx * rr, topY + 0.25f - r * r * 0.12f, cz * rr,
                                alongX ? 0.95f : 0.42f, 0.14f, alongX ? 0.42f : 0.95f, Lv(r % 2 == 0 ? lbB : lbA, 0.35f + r * 0.05f));
                        }
                    }
                    Color brC = VoxelFactory.Hex("6a4a2a");
                    Bx(bu + 0.25f, topY - 0.45f, 0.15f, 0.26f, 0.26f, 0.26f, brC);
                    Bx(bu - 0.2f, topY - 0.5f, -0.2f, 0.26f, 0.26f, 0.26f, brC);
                    break;
                }
                case 25:
                    Bx(0, 0, 0, 0.62f, 5.2f, 0.62f, bark, true);
                    Bx(0, 0, 0, 0.95f, 0.4f, 0.95f, barkD, true);
                    Color glo = VoxelFactory.Hex("5ad0ff");
                    // Four thin glowing strips alternate between the +x and -x sides, climbing 1.1
                    // per strip.
                    for (int i2 = 0; i2 < 4; i2++)
                        Bx(i2 % 2 == 0 ? 0.32f : -0.32f, 0.6f + i2 * 1.1f, i2 < 2 ? 0.1f : -0.1f, 0.04f, 0.8f, 0.14f, glo, false, true);
                    Bx(0.6f, 3.4f, 0, 1.1f, 0.22f, 0.22f, bark);
                    Bx(-0.55f, 3.9f, 0.1f, 1f, 0.22f, 0.22f, bark);
                    Color crBlue = VoxelFactory.Hex("7ae8d0"), tg = VoxelFactory.Hex("5ac8c0"), cleaf = VoxelFactory.Hex("a8f4e8");
                    Bx(0, 3.6f, 0, 3.2f, 1.3f, 3.2f, Lv(tg, 0.2f));
                    Bx(0, 4.7f, 0, 2.6f, 1.1f, 2.6f, Lv(crBlue, 0.3f));
                    Bx(0, 5.6f, 0, 1.6f, 0.8f, 1.6f, Lv(cleaf, 0.4f));
                    for (int li = 0; li < 6; li++)
                    {
                        float ang = li / 6f * Mathf.PI * 2f;
                        Bx(Mathf.Cos(ang) * 1.5f, rng.Range(3.8f, 4.9f), Mathf.Sin(ang) * 1.5f, 1f, 0.8f, 1f, Lv(li % 2 == 0 ? crBlue : cleaf, 0.35f));
                        Bx(Mathf.Cos(ang + 0.4f) * 1.4f, 3.25f, Mathf.Sin(ang + 0.4f) * 1.4f, 0.16f, 0.16f, 0.16f, VoxelFactory.Hex("bff4ff"), false, true);
                    }
                    break;
                case 27: // glowing strips in the bark
                    Bx(0, 0, 0, 0.95f, 3.8f, 0.95f, bark, true);
                    Bx(0, 0, 0, 1.3f, 0.45f, 1.3f, barkD, true);
                    Color gl2 = VoxelFactory.Hex("ff6a2a");
                    var gl3 = VoxelFactory.Hex("ffd060");
                    for (int i3 = 0; i3 < 5; i3++)
                        Bx(i3 % 2 == 0 ? 0.48f : -0.48f, 0.4f + i3 * 0.65f, rng.Range(-0.2f, 0.2f), 0.04f, rng.Range(0.4f, 0.8f), 0.16f, i3 == 2 ? gl3 : gl2, false, true);
                    for (int i3 = 0; i3 < 4; i3++)
                        Bx(rng.Range(-0.2f, 0.2f), 0.4f + i3 * 0.8f, i3 % 2 == 0 ? 0.48f : -0.48f, 0.16f, rng.Range(0.4f, 0.7f), 0.04f, gl2, false, true);
                    Bx(0.7f, 3, 0, 1.4f, 0.26f, 0.26f, barkD);
                    Bx(-0.65f, 3.4f, 0.2f, 1.3f, 0.26f, 0.26f, barkD);
                    Bx(0.1f, 3.6f, -0.65f, 0.26f, 0.26f, 1.3f, barkD);
                    Color hw = VoxelFactory.Hex("8a2a1a"), he = VoxelFactory.Hex("b8401e");
                    Bx(0, 3.8f, 0, 2.6f, 1.1f, 2.6f, Lv(hw, 0.2f));
                    Bx(0.2f, QdHold, 0.1f, StageH, 0.8f, StageH, Lv(he, 0.3f));
                    for (int li = 0; li < 6; li++)
                    {
                        float ang = li / 6f * Mathf.PI * 2f + 0.5f;
                        Bx(Mathf.Cos(ang) * 1.3f, rng.Range(3.9f, 4.7f), Mathf.Sin(ang) * 1.3f, 0.6f, 0.5f, 0.6f, li % 2 == 0 ? gl2 : gl3, false, true);
                    }
                    break;
                case 24: // rune-marked bark
                    Bx(0, 0, 0, 0.9f, 4.4f, 0.9f, bark, true);
                    Bx(0, 0, 0, 1.3f, 0.45f, 1.3f, barkD, true);
                    // Two colliding root buttresses, one on each side of the trunk along x.
                    foreach (float s in new float[] { -1f, 1f })
                        Bx(s * 0.55f, 0, 0, 0.4f, 0.6f, 0.5f, barkD, true);
                    Color rune = VoxelFactory.Hex("6a8a4a");
                    Bx(0.46f, 1.2f, 0, 0.06f, 1.2f, 0.5f, rune);
                    Color esG = VoxelFactory.Hex("2e3a4a"), cG = VoxelFactory.Hex("3a2a5a"), tG = VoxelFactory.Hex("4a3a6a");
                    Bx(0, 3.6f, 0, 3.8f, 1.5f, 3.8f, Lv(esG, 0.15f));
                    Bx(0, 5f, 0, 3.0f, 1.2f, 3.0f, Lv(cG, 0.25f));
                    Bx(0, 6.1f, 0, 1.8f, 0.9f, 1.8f, Lv(tG, 0.35f));
                    for (int li = 0; li < 5; li++)
                    {
                        float ang = li / 5f * Mathf.PI * 2f;
                        Bx(Mathf.Cos(ang) * 1.8f, rng.Range(3.8f, 5f), Mathf.Sin(ang) * 1.8f, 1.2f, 0.9f, 1.2f, Lv(li % 2 == 0 ? cG : tG, 0.3f));
                    }
                    Color vthorn = VoxelFactory.Hex("b46bff");
                    Bx(0.75f, 0, 0.45f, 0.08f, 0.25f, 0.08f, VoxelFactory.Hex("e0d8c8"));
                    Bx(0.75f, 0.25f, 0.45f, 0.28f, 0.1f, 0.28f, vthorn, false, true);
                    Bx(-0.6f, 0, -0.55f, 0.07f, 0.18f, 0.07f, VoxelFactory.Hex("e0d8c8"));
                    Bx(-0.6f, 0.18f, -0.55f, 0.22f, 0.08f, 0.22f, vthorn, false, true);
                    break;
                default:
                {
                    Bx(0, 0, 0, 0.82f, 3.6f, 0.82f, bark, true);
                    Bx(0, 0, 0, 1.2f, 0.4f, 1.2f, barkD, true);
                    Bx(0.6f, 2.6f, 0, 1.2f, 0.26f, 0.26f, bark);
                    Bx(-0.55f, 2.9f, 0.1f, 1.1f, 0.26f, 0.26f, bark);
                    Color lf = VoxelFactory.Hex("3f8a3a"), lf2 = VoxelFactory.Hex("4f9a44"), lf3 = VoxelFactory.Hex("5fae52");
                    Bx(0, 3, 0, 3.8f, 1.5f, 3.8f, Lv(lf, 0.15f));
                    Bx(0, 4.4f, 0, 3f, 1.2f, 3, Lv(lf2, 0.25f));
                    Bx(0, 5.5f, 0, 1.9f, 0.9f, 1.9f, Lv(lf3, 0.35f));
                    // Six outer leaf clumps on a 1.9 ring, with random heights and sizes taken
                    // from the seeded generator.
                    for (int li = 0; li < 6; li++)
                    {
                        float ang = li / 6f * Mathf.PI * 2f + 0.2f;
                        Bx(Mathf.Cos(ang) * 1.9f, rng.Range(3.2f, 4.6f), Mathf.Sin(ang) * 1.9f,
                            rng.Range(0.9f, 1.3f), rng.Range(0.7f, 1.0f), rng.Range(0.9f, 1.3f), Lv(li % 2 == 0 ? lf2 : lf3, 0.3f));
                    }
                    Bx(1.2f, 2.8f, 0.9f, 0.14f, 0.18f, 0.14f, VoxelFactory.Hex("8a5a2a"));
                    Bx(-1f, 2.85f, -1.1f, 0.14f, 0.18f, 0.14f, VoxelFactory.Hex("8a5a2a"));
                    break;
                }
            }

            var go = new GameObject("Lumber_" + i);
            go.transform.SetParent(root, false);
            go.transform.position = pos;
            // Yaw comes from the low eight bits of the seed. For example, 128 gives 128/255 × 360
            // ≈ 180.7 degrees. The stump below is placed without this rotation.
            go.transform.rotation = Quaternion.Euler(0, (lt.seed & 255) / 255f * 360f, 0);
            WorldGen.BuildBoxMesh(go.transform, "Tree", boxes, gen.LitMat, gen.GlowMat, true, true);
            lumberObjs[i] = go;

            var stumpBoxes = new List<WorldGen.Box>();
            // Stump width follows the trunk width of each material shape, scaled by the tree's
            // scale. Materials not named here fall back to 0.62.
            float hx = (lt.mat == 27 || lt.mat == 24 ? 0.95f : lt.mat == FounderTitle ? 0.52f : lt.mat == PObsidian ? 0.82f : 0.62f) * sc;
            stumpBoxes.Add(new WorldGen.Box { min = new Vector3(-hx / 2f, 0, -hx / 2f), max = new Vector3(hx / 2f, 0.5f * sc, hx / 2f), col = bark, collide = true });
            stumpBoxes.Add(new WorldGen.Box { min = new Vector3(-hx * 0.68f, 0, -hx * 0.68f), max = new Vector3(hx * 0.68f, 0.28f * sc, hx * 0.68f), col = barkD, collide = true });
            // The thin cut-face slab on top of the stump uses the core colour and glows only for
            // materials 27 and 25.
            stumpBoxes.Add(new WorldGen.Box { min = new Vector3(-hx * 0.4f, 0.5f * sc, -hx * 0.4f), max = new Vector3(hx * 0.4f, 0.52f * sc, hx * 0.4f), col = core, glow = lt.mat == 27 || lt.mat == 25 });
            stumpBoxes.Add(new WorldGen.Box { min = new Vector3(hx * NarrOut, 0, hx * 0.55f), max = new Vector3(hx * 0.55f, 0.08f, hx * 0.8f), col = core });
            stumpBoxes.Add(new WorldGen.Box { min = new Vector3(-hx * 0.7f, 0, -hx * 0.2f), max = new Vector3(-hx * 0.5f, 0.06f, hx * 0.05f), col = core });
            // The stump is its own object under root rather than a child of the tree, so it can be
            // shown while the tree is hidden or falling.
            var st = WorldGen.BuildBoxMesh(root, "Stump_" + i, stumpBoxes, gen.LitMat, gen.GlowMat, true, false);
            st.transform.position = pos;
            lumberStumps[i] = st;
            builtLumber.Add(i);

            int idx = i;
            var inter = new Interactable
            {
                pos = pos + Vector3.up * 0.5f,
                radius = 2.8f,
                prompt = "Cortar árvore  •  " + Materials.Names[lt.mat],
                available = () =>
                {
                    // Besides the bounds and falling checks, availability calls TreeReady, which
                    // can remove the save entry and regrow the tree as a side effect of being
                    // polled.
                    return idx >= 0 && idx < gen.lumberTrees.Count && !lumberFalling.Contains(idx)
                        && TreeReady(idx);
                },
                use = () => StartCoroutine(Chop(idx)),
            };
            // The same Interactable is stored in lumberInter so that StreamLumber can remove it
            // when the tree is dropped.
            interactables.Add(inter);
            lumberInter[i] = inter;
            // Exactly one of tree or stump is made visible, depending on whether the chop has
            // regrown yet.
            bool standing = TreeReady(idx);
            go.SetActive(standing);
            st.SetActive(!standing);
        }

        /// <summary>
        /// Gives bark, darker bark and cut-core colours for each material. Building and the fall
        /// particles both use it, so stump, trunk and debris colours agree.
        /// </summary>
        static void WoodLook(int mat, out Color bark, out Color barkD, out Color core)
        {
            switch (mat)
            {
                case 23: bark = VoxelFactory.Hex("7a4a2e"); barkD = VoxelFactory.Hex("5a2e1a"); core = VoxelFactory.Hex("f0cc90"); return;
                case 24: bark = VoxelFactory.Hex("3e2c48"); barkD = VoxelFactory.Hex("24182e"); core = VoxelFactory.Hex("a888b8"); return;
                case 25: bark = VoxelFactory.Hex("e8f0f4"); barkD = VoxelFactory.Hex("9ab8c8"); core = VoxelFactory.Hex("d8f8ff"); return;
                case 26: bark = VoxelFactory.Hex("c8a46a"); barkD = VoxelFactory.Hex("9a7a4a"); core = VoxelFactory.Hex("f4e2b0"); return;
                case 27: bark = VoxelFactory.Hex("2e1c18"); barkD = VoxelFactory.Hex("140a08"); core = VoxelFactory.Hex("ffb04a"); return;
                default: bark = VoxelFactory.Hex("6b4a2f"); barkD = VoxelFactory.Hex("4e321e"); core = VoxelFactory.Hex("e0b070"); return;
            }
        }

        /// <summary>
        /// Each case returns one of the crown colours that BuildLumberTree uses for the same
        /// material, so fallen-leaf bursts match the tree.
        /// </summary>
        static Color LeafColor(int mat)
        {
            switch (mat)
            {
                case 23: return VoxelFactory.Hex("2a5a34");
                case 24: return VoxelFactory.Hex("3a2a5a");
                case 25: return VoxelFactory.Hex("7ae8d0");
                case 26: return VoxelFactory.Hex("4fa84a");
                case 27: return VoxelFactory.Hex("ff6a2a");
                default: return VoxelFactory.Hex("4f9a44");
            }
        }

        /// <summary>
        /// Save keys are gen.LumberBase plus the local index. A tree is ready if it has no chop
        /// entry, or if its entry has outlived LumberRegrow seconds of play time. A ready entry is
        /// erased and the tree is regrown.
        /// </summary>
        bool TreeReady(int i)
        {
            if (gen == null) return false;
            // IndexOf finds only the first matching entry, so one call clears at most one entry
            // for this tree.
            int prev = Save.choppedTrees.IndexOf(gen.LumberBase + i);
            if (prev < 0) return true;
            float grow = LumberRegrow;
            // A missing timestamp counts as regrown. Otherwise, with a chop at playTime 100 and a
            // LumberRegrow of 300, the tree is ready from playTime 400.
            if (prev >= Save.choppedAt.Count || (Save.playTime - Save.choppedAt[prev]) >= grow)
            {
                // Removing by the same index in both lists keeps choppedTrees and choppedAt
                // aligned.
                Save.choppedTrees.RemoveAt(prev);
                if (prev < Save.choppedAt.Count) Save.choppedAt.RemoveAt(prev);
                RegrowTree(i);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Undoes what TreeFall leaves behind: it resets scale and tilt while keeping the original
        /// yaw, re-enables the colliders TreeFall disabled, shows the tree and hides the stump.
        /// </summary>
        void RegrowTree(int i)
        {
            // While a fall animation owns the transform, regrowing is skipped; TreeFall calls this
            // itself once it finishes.
            if (lumberFalling.Contains(i)) return;
            if (i < lumberObjs.Length && lumberObjs[i] != null)
            {
                var t = lumberObjs[i].transform;
                t.localScale = Vector3.one;
                t.rotation = Quaternion.Euler(0, t.eulerAngles.y, 0);
                foreach (var c in lumberObjs[i].GetComponentsInChildren<Collider>(true)) c.enabled = true;
                lumberObjs[i].SetActive(true);
            }
            if (i < lumberStumps.Length && lumberStumps[i] != null) lumberStumps[i].SetActive(false);
        }

        /// <summary>
        /// With on true, hides every other item in both weapon sockets and returns the axe,
        /// building it once under the right socket. With on false, destroys the axe, shows the
        /// other items again and returns null.
        /// </summary>
        GameObject HoldAxe(bool on)
        {
            if (player == null || player.model == null || player.model.weaponSocket == null) return null;
            var socket = player.model.weaponSocket;
            // Iterates backwards because reparenting a child during the loop shifts the indices of
            // the children after it.
            for (int i = socket.childCount - 1; i >= 0; i--)
            {
                var ch = socket.GetChild(i);
                // Destroy only takes effect at the end of the frame, so the axe is detached first
                // to take it out of the socket's children at once.
                if (ch.name == "LumberAxe") { if (!on) { ch.SetParent(null, false); Destroy(ch.gameObject); } }
                else ch.gameObject.SetActive(!on);
            }
            if (player.model.weaponSocketL != null)
                for (int i = 0; i < player.model.weaponSocketL.childCount; i++)
                    player.model.weaponSocketL.GetChild(i).gameObject.SetActive(!on);
            player.holdingTool = on;
            // The renderer list is recollected after the axe is removed, and again after one is
            // built, so it matches the socket's current children.
            if (!on)
            {
                var stow = socket.GetComponent<WeaponStow>();
                if (stow != null) stow.toolGrip = Quaternion.identity;
                player.model.CollectRenderers();
                return null;
            }
            // An axe already in the socket is reused, so repeated calls with on true do not stack
            // copies.
            if (socket.Find("LumberAxe") != null) return socket.Find("LumberAxe").gameObject;
            // The axe is made of five cubes: handle, grip cap, a head tinted by the equipped axe
            // tier, a lighter edge and a darker back.
            var p = VoxelFactory.Pivot(socket, Vector3.zero, "LumberAxe");
            Color handle = VoxelFactory.Hex("8a6040");
            Color headCol = ToolColor(Save.axe);
            VoxelFactory.Cube(p, new Vector3(0f, 0f, 0.32f), new Vector3(0.07f, 0.07f, 0.74f), handle, false, false, true, "v");
            VoxelFactory.Cube(p, new Vector3(0f, 0f, 0.02f), new Vector3(0.09f, 0.09f, 0.08f), VoxelFactory.Hex("5a3d2e"), false, false, true, "v");
            VoxelFactory.Cube(p, new Vector3(0f, 0.12f, 0.66f), new Vector3(0.05f, 0.2f, 0.2f), headCol, false, false, true, "v");
            VoxelFactory.Cube(p, new Vector3(0f, AltarStepRise, 0.66f), new Vector3(0.045f, 0.08f, NarrOut), Color.Lerp(headCol, Color.white, 0.35f), false, false, true, "v");
            VoxelFactory.Cube(p, new Vector3(0f, -0.06f, 0.66f), new Vector3(0.08f, 0.1f, 0.12f), Color.Lerp(headCol, Color.black, NarrOut), false, false, true, "v");
            player.model.CollectRenderers();
            return p.gameObject;
        }

        /// <summary>
        /// Tips a standing tree over 1.15 seconds, bursts debris along the fallen trunk, shrinks it
        /// away, then restores its transform and leaves either the stump or the regrown tree. mine
        /// marks the player's own chop, giving stronger shake and wood motes that fly to the
        /// player.
        /// </summary>
        IEnumerator TreeFall(int i, Vector3 dir, bool mine)
        {
            // A tree that is out of range, unbuilt, already hidden or already falling gets no
            // animation and just shows its stump.
            if (i < 0 || i >= lumberObjs.Length || lumberObjs[i] == null || !lumberObjs[i].activeSelf || lumberFalling.Contains(i))
            { ShowStump(i); yield break; }
            // The falling flag keeps StreamLumber from destroying the tree, makes its interactable
            // unavailable and blocks RegrowTree until the animation ends.
            lumberFalling.Add(i);
            var go = lumberObjs[i];
            var tr = go.transform;
            var lt = gen.lumberTrees[i];
            WoodLook(lt.mat, out Color bark, out Color barkD, out Color core);
            Color leaf = LeafColor(lt.mat);
            // Colliders are switched off so the tipping trunk does not block anything; RegrowTree
            // turns them back on.
            foreach (var c in go.GetComponentsInChildren<Collider>(true)) c.enabled = false;
            if (i < lumberStumps.Length && lumberStumps[i] != null) lumberStumps[i].SetActive(true);
            Vector3 basePos = tr.position;
            // The rotation axis is horizontal and perpendicular to dir. If dir is vertical or zero
            // the cross product vanishes, so the x axis is used instead.
            Vector3 axis = Vector3.Cross(Vector3.up, dir);
            if (axis.sqrMagnitude < 0.001f) axis = Vector3.right;
            Quaternion rot0 = tr.rotation;
            Sfx.Play(Snd.Creak, 0.8f, 0.75f, 0.06f);
            float t = 0f, dur = 1.15f;
            while (t < dur)
            {
                if (go == null) { lumberFalling.Remove(i); yield break; }
                float k = t / dur;
                // Cubic easing makes the fall slow at first and fast at the end: halfway through,
                // e is 0.125, about 11 of the 88 degrees.
                float e = k * k * k;
                tr.rotation = Quaternion.AngleAxis(88f * e, axis) * rot0;
                // The trunk lifts by up to 0.55 times the tree's scale during the fall and stays
                // lifted until its transform is restored after the shrink.
                tr.position = basePos + Vector3.up * (0.55f * lt.scale) * Mathf.Sin(k * Mathf.PI * 0.5f);
                yield return null;
                t += Time.deltaTime;
            }
            if (go == null) { lumberFalling.Remove(i); yield break; }
            // The angle is set to exactly 88 degrees, because the loop can end on a frame short of
            // full tilt.
            tr.rotation = Quaternion.AngleAxis(88f, axis) * rot0;
            float len = 5.2f * lt.scale;
            Vector3 tip = basePos + dir * len;
            // Camera shake and louder sounds apply only when the player is within 40 units of the
            // base.
            bool near = player != null && Combat.Flat(player.transform.position - basePos).magnitude < 40f;
            if (near) Fx.Shake(mine ? 0.14f : 0.08f, 0.22f);
            Sfx.Play(Snd.WallSlam, near ? 0.7f : 0.35f, 0.7f, 0.06f);
            Sfx.Play(Snd.Shatter, near ? 0.45f : 0.2f, 0.75f, 0.06f);
            // Debris bursts go at six points spaced a fifth of the trunk length apart from base to
            // tip. The first three use bark colour and the rest use the core colour.
            for (int p = 0; p <= 5; p++)
            {
                Vector3 q = Vector3.Lerp(basePos, tip, p / 5f) + Vector3.up * 0.4f;
                Fx.Burst(q, p < 3 ? bark : core, 7, 5f, 0.2f, 0.75f, 13f, 0.6f);
                Fx.Burst(q, barkD, 3, 3.5f, 0.28f, 0.8f, 14f, 0.6f);
            }
            Fx.Burst(tip + Vector3.up * 0.8f, leaf, 22, 6f, 0.16f, 0.9f, 6f, 0.6f);
            Fx.Burst(tip + Vector3.up * 0.5f, Color.Lerp(leaf, Color.white, 0.25f), 12, 4f, 0.12f, 1.1f, 3f, 0.6f);
            Fx.Burst(basePos + dir * len * 0.5f, new Color(0.62f, 0.56f, 0.46f), 14, 4f, 0.2f, 0.7f, -0.5f, 0.6f);
            if (lt.mat == 27) Fx.Sparks(tip, Vector3.up, VoxelFactory.Hex("ffb04a"), 24, 9f, 1f, 0.5f);
            if (lt.mat == 25) Fx.GlowAt(tip, VoxelFactory.Hex("7ad8ff"), 6f, 1.6f, 0.5f);
            // After impact the tree shrinks from full size to 5 percent over 0.18 seconds instead
            // of staying on the ground.
            t = 0f;
            while (t < 0.18f)
            {
                if (go == null) break;
                tr.localScale = Vector3.one * Mathf.Lerp(1f, 0.05f, t / 0.18f);
                yield return null;
                t += Time.deltaTime;
            }
            // The flag is cleared before the final stump or regrow step, so RegrowTree is not
            // blocked by this tree's own fall.
            lumberFalling.Remove(i);
            if (go != null)
            {
                // The transform is restored while the tree is hidden, so a later RegrowTree shows
                // it upright in its original spot.
                go.SetActive(false);
                tr.localScale = Vector3.one;
                tr.position = basePos;
                tr.rotation = rot0;
            }
            // Eight motes start at random points along the fallen trunk. Their velocity is 1.6 to
            // 2.2 times the offset to the player's chest, plus 2 upward.
            if (mine && player != null)
            {
                for (int p = 0; p < 8; p++)
                {
                    Vector3 from = basePos + dir * UnityEngine.Random.Range(0.5f, len) + Vector3.up * 0.6f;
                    Vector3 to = player.transform.position + Vector3.up * 1.2f - from;
                    Fx.Mote(from, to * UnityEngine.Random.Range(1.6f, 2.2f) + Vector3.up * 2f,
                        Color.white, core, UnityEngine.Random.Range(0.08f, 0.14f), 0.5f, 4f);
                }
            }
            // Only membership in the chop list is checked here, without the regrow timer or any
            // change to save data.
            if (!TreeReadyNoRegrow(i)) ShowStump(i);
            else RegrowTree(i);
        }

        /// <summary>
        /// Unlike TreeReady, this ignores elapsed time, changes nothing and treats a missing
        /// generator as ready.
        /// </summary>
        bool TreeReadyNoRegrow(int i)
        {
            return gen == null || !Save.choppedTrees.Contains(gen.LumberBase + i);
        }

        /// <summary>
        /// Hides the tree and shows its stump. A negative index is ignored, and an index past
        /// either array's end or a null entry skips just that object.
        /// </summary>
        void ShowStump(int i)
        {
            if (i < 0) return;
            if (i < lumberObjs.Length && lumberObjs[i] != null) lumberObjs[i].SetActive(false);
            if (i < lumberStumps.Length && lumberStumps[i] != null) lumberStumps[i].SetActive(true);
        }
    }
}
