/*
 * Places the home-island portals in the main realm and draws the icon textures for pantry items,
 * dishes and potions, island themes and the island hero image. BuildHomePortals reads the first
 * sky lot and the first ground lot, builds a portal model at each and registers an Interactable
 * that opens the home menu. The inSky and inDungeon flags decide which of the two portals can be
 * used. Each icon method passes a drawing callback to BagIcons.Get under a string key built from
 * its prefix and index. HomeOriginOf, HomeLocal and HomeWorld turn a key or home-local coordinates
 * into positions.
 */
using System;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex {
    public partial class WorldMode : MonoBehaviour {
        /// <summary>
        /// Hashes the key with 32-bit FNV-1a and uses the hash to pick a cell on a 41 by 41 grid
        /// centred on zero, scaled by CpFieldR, at height HomeY. A null key hashes the same as an
        /// empty one. Both grid coordinates fall in -20..20, so there are only 1681 possible
        /// origins. For example, if h were 100, x = 100 % 41 - 20 = -2 and z = (100 / 41) % 41 - 20
        /// = -18.
        /// </summary>
        static Vector3 HomeOriginOf(string key) {
            uint h = 2166136261u;
            string t = key ?? "";
            // Each UTF-16 char is XORed in, then multiplied by the FNV prime. The uint product
            // wraps silently in the default unchecked context.
            for (int i = 0; i < t.Length; i++) { h = (h ^ t[i]) * 16777619u; }
            // z uses h / 41 so that it draws on different digits of the hash than x, rather than
            // repeating x.
            int x = (int)(h % 41) - 20;
            int z = (int)((h / 41) % 41) - 20;
            return new Vector3(x * CpFieldR, HomeY, z * CpFieldR);
        }

        /// <summary>
        /// Builds a home-local point whose height is the terrain top at the floored cell, for
        /// example (2.7, -0.3) reads cell (2, -1). Height 3 is used when there is no homeView or it
        /// has no nat. Negative tops are raised to 0.
        /// </summary>
        Vector3 HomeLocal(float x, float z) {
            HomeNature nat = homeView != null ? homeView.nat : null;
            int top = nat != null ? nat.Top(Mathf.FloorToInt(x), Mathf.FloorToInt(z)) : 3;
            return new Vector3(x, Mathf.Max(0, top), z);
        }

        /// <summary>
        /// Home-local to world: adds the current home view's origin. Without a view the local point
        /// is returned unchanged.
        /// </summary>
        Vector3 HomeWorld(Vector3 local) { return (homeView != null ? homeView.origin : Vector3.zero) + local; }

        void BuildHomePortals() {
            // Both flags are cleared before the early return, so a missing gen or a realm other
            // than 0 leaves both portals marked absent.
            hasSkyHomePortal = hasGroundHomePortal = false;
            if (gen == null || gen.realm != 0) { return; }
            if (skyLots.Count > 0) {
                // Only the first sky lot becomes the portal; any later lots are ignored here.
                skyHomePortal = skyLots[0];
                hasSkyHomePortal = true;
                // The model goes under skyRoot, or under root if skyRoot is null. The angle is the
                // heading, in degrees, of the vector from the lot back to the world origin on the
                // XZ plane. A lot at (10, 0, 0) gives Atan2(-10, -0) = -90.
                HomePortalModel(skyRoot != null ? skyRoot : root, skyHomePortal,
                    Mathf.Atan2(-skyHomePortal.x, -skyHomePortal.z) * Mathf.Rad2Deg, true);
                // The sky portal can be used only while in the sky and outside a dungeon. The
                // ground portal below requires not being in the sky, so the two never both apply
                // at once.
                interactables.Add(new Interactable { pos = skyHomePortal, radius = 4f, prompt = "Portal da Ilha do Lar",
                    available = () => inSky && !inDungeon, use = () => OpenHomeMenu() });
                // Crossing up with the flattened direction toward the origin gives a horizontal
                // sideways vector. For a lot at (10, 0, 0) the direction is (-1, 0, 0) and
                // toCenter is (0, 0, 1), so the vendor lands at (8, 0, 5): 5 units sideways and 2
                // units inward.
                Vector3 toCenter = Vector3.Cross(Vector3.up, Combat.Flat(-skyHomePortal).normalized);
                MakeBuildVendor(skyHomePortal + toCenter * 5f + Combat.Flat(-skyHomePortal).normalized * 2f, skyRoot);
            }
            // The ground portal mirrors the sky one, from gen.lots[0] under root, but gets no
            // build vendor.
            if (gen.lots.Count > 0) {
                groundHomePortal = gen.lots[0];
                hasGroundHomePortal = true;
                HomePortalModel(root, groundHomePortal,
                    Mathf.Atan2(-groundHomePortal.x, -groundHomePortal.z) * Mathf.Rad2Deg, true);
                interactables.Add(new Interactable { pos = groundHomePortal, radius = 4f, prompt = "Portal da Ilha do Lar",
                    available = () => !inSky && !inDungeon, use = () => OpenHomeMenu() });
            }
        }

        /// <summary>
        /// Draws one pantry item icon as stacked coloured boxes through Cell (centre, size, hex
        /// colour, emissive flag), viewed at IconAngle, under the key "hpan" plus the index. There
        /// is no case 12, so 12, negatives and anything above 15 draw the default glowing item.
        /// </summary>
        Texture2D PantryIcon(int i) {
            return BagIcons.Get("hpan" + i, t => {
                switch (i) {
                    case 0:
                        // Five stalks step 0.1 in x from -0.2 to 0.2. k % 2 alternates their depth
                        // between 0 and 0.08, and each stalk gets a head 0.48 above its base
                        // centre.
                        for (int k = 0; k < 5; k++) { Cell(t, new Vector3(-0.2f + k * 0.1f, 0.4f, (k % 2) * 0.08f), new Vector3(0.05f, 0.8f, 0.05f), "d8b840", false); Cell(t, new Vector3(-0.2f + k * 0.1f, 0.88f, (k % 2) * 0.08f), new Vector3(0.1f, 0.2f, 0.1f), "f0d878", false); }
                        Cell(t, new Vector3(0, 0.3f, 0.04f), new Vector3(0.5f, 0.06f, 0.2f), "c8403a", false);
                        break;
                    case 1:
                        Cell(t, new Vector3(0, 0.3f, 0), new Vector3(0.24f, 0.3f, 0.24f), "ff8a2a", false);
                        Cell(t, new Vector3(0, 0.08f, 0), new Vector3(0.14f, 0.2f, 0.14f), "f07a20", false);
                        Cell(t, new Vector3(0, 0.55f, 0), new Vector3(0.1f, 0.25f, 0.3f), "4f9a45", false);
                        break;
                    case 2:
                        Cell(t, new Vector3(0, 0.25f, 0), new Vector3(0.5f, 0.42f, 0.5f), "e8402a", false);
                        Cell(t, new Vector3(0.08f, 0.33f, -0.2f), new Vector3(0.12f, 0.1f, 0.12f), "ff8a7a", false);
                        Cell(t, new Vector3(0, 0.5f, 0), new Vector3(0.24f, 0.08f, 0.24f), "4f9a45", false);
                        break;
                    case 3:
                        Cell(t, new Vector3(0, 0.22f, 0), new Vector3(0.36f, 0.34f, 0.36f), "ff4a6a", false);
                        Cell(t, new Vector3(0, 0.05f, 0), new Vector3(0.2f, 0.12f, 0.2f), "e83a5a", false);
                        // Four dots form a 2 by 2 grid. k % 2 picks x -0.1 or 0.1 and k / 2 picks
                        // y 0.18 or 0.30. At z -0.185 they sit just in front of the 0.36-deep
                        // body, whose front face is at -0.18.
                        for (int k = 0; k < 4; k++) { Cell(t, new Vector3(-0.1f + (k % 2) * 0.2f, 0.18f + (k / 2) * 0.12f, -0.185f), new Vector3(0.04f, 0.04f, 0.02f), "ffe080", false); }
                        Cell(t, new Vector3(0, 0.42f, 0), new Vector3(0.3f, 0.06f, 0.3f), "4f9a45", false);
                        break;
                    case 4:
                        Cell(t, new Vector3(0, 0.3f, 0), new Vector3(0.8f, 0.55f, 0.8f), "ff8a2a", false);
                        Cell(t, new Vector3(0, 0.3f, 0), new Vector3(0.6f, 0.58f, 0.86f), "ff9a3a", false);
                        Cell(t, new Vector3(0, 0.66f, 0), new Vector3(0.1f, 0.2f, 0.1f), "5a7a30", false);
                        break;
                    case 5:
                        // Six leaves sit on a ring of radius 0.15. The 1.05 rad step covers about
                        // one full turn over six leaves, and the height and shade alternate on k %
                        // 2.
                        for (int k = 0; k < 6; k++) { float a = k * 1.05f; Cell(t, new Vector3(Mathf.Cos(a) * 0.15f, 0.25f + (k % 2) * 0.12f, Mathf.Sin(a) * 0.15f), new Vector3(0.2f, 0.12f, 0.26f), k % 2 == 0 ? "6fd65a" : "4fae52", false); }
                        break;
                    case 6:
                        Cell(t, new Vector3(0, 0.3f, 0), new Vector3(0.05f, 0.6f, 0.05f), "4f9a45", false);
                        Cell(t, new Vector3(0, 0.66f, 0), new Vector3(0.32f, 0.16f, 0.32f), "8a7aff", emissive: true);
                        Cell(t, new Vector3(0, 0.74f, 0), new Vector3(0.12f, 0.1f, 0.12f), "ffffff", emissive: true);
                        break;
                    case 7:
                        Cell(t, new Vector3(0, 0.3f, 0), new Vector3(0.05f, 0.6f, 0.05f), "4f9a45", false);
                        // Five petals step 1.256 rad, about a fifth of a turn each, on a ring of
                        // radius 0.14 around the stem top.
                        for (int k = 0; k < 5; k++) { float a = k * 1.256f; Cell(t, new Vector3(Mathf.Cos(a) * 0.14f, 0.7f, Mathf.Sin(a) * 0.14f), new Vector3(0.14f, 0.08f, 0.14f), "9ff0ff", emissive: true); }
                        Cell(t, new Vector3(0, 0.74f, 0), new Vector3(0.08f, 0.12f, 0.08f), "fff1a0", emissive: true);
                        break;
                    case 8:
                        Cell(t, new Vector3(0, 0.22f, 0), new Vector3(0.34f, 0.3f, 0.3f), "fff4dc", false);
                        Cell(t, new Vector3(0, 0.42f, 0), new Vector3(0.26f, 0.14f, 0.24f), "fff4dc", false);
                        Cell(t, new Vector3(0, 0.08f, 0), new Vector3(0.26f, 0.08f, 0.24f), "f0e4c4", false);
                        break;
                    case 9:
                        Cell(t, new Vector3(0, 0.3f, 0), new Vector3(0.34f, 0.6f, 0.34f), "f4f8ff", false);
                        Cell(t, new Vector3(0, 0.66f, 0), new Vector3(0.18f, 0.16f, 0.18f), "f4f8ff", false);
                        Cell(t, new Vector3(0, 0.78f, 0), new Vector3(0.2f, 0.08f, 0.2f), "3d8ad8", false);
                        Cell(t, new Vector3(0, 0.3f, -0.175f), new Vector3(0.24f, 0.18f, 0.02f), "8ad0ff", false);
                        break;
                    case 10:
                        Cell(t, new Vector3(0, 0.28f, 0), new Vector3(0.5f, 0.48f, 0.5f), "f0ece0", false);
                        Cell(t, new Vector3(0.05f, 0.3f, -0.26f), new Vector3(0.3f, 0.04f, 0.02f), "d8d0c0", false);
                        Cell(t, new Vector3(-0.1f, 0.4f, -0.26f), new Vector3(0.2f, 0.04f, 0.02f), "d8d0c0", false);
                        break;
                    case 11:
                        Cell(t, new Vector3(0, 0.2f, 0), new Vector3(0.4f, 0.3f, 0.36f), "6a4a3a", false);
                        Cell(t, new Vector3(0.1f, 0.36f, 0.05f), new Vector3(0.22f, 0.12f, 0.2f), "5a3d2e", false);
                        Cell(t, new Vector3(-0.12f, 0.12f, -0.15f), new Vector3(0.12f, 0.1f, 0.1f), "7a5a48", false);
                        break;
                    case 13:
                        Cell(t, new Vector3(0, 0.26f, 0), new Vector3(0.3f, 0.5f, 0.3f), "fffaf0", false);
                        Cell(t, new Vector3(0, 0.56f, 0), new Vector3(0.16f, 0.12f, 0.16f), "fffaf0", false);
                        Cell(t, new Vector3(0, 0.66f, 0), new Vector3(0.18f, 0.07f, 0.18f), "8a6a4a", false);
                        Cell(t, new Vector3(0, 0.26f, -0.155f), new Vector3(0.2f, 0.16f, 0.02f), "c8a070", false);
                        break;
                    case 14:
                        for (int k = 0; k < 3; k++) { Cell(t, new Vector3(-0.12f + k * 0.12f, 0.3f + k * 0.04f, 0), new Vector3(0.03f, 0.56f, 0.03f), "c8c0b0", false); Cell(t, new Vector3(-0.12f + k * 0.12f, 0.36f + k * 0.04f, 0), new Vector3(0.12f, 0.42f, 0.02f), k == 1 ? "ffffff" : "e8f0ff", false); }
                        break;
                    case 15:
                        Cell(t, new Vector3(0, 0.2f, 0), new Vector3(0.5f, 0.3f, 0.4f), "e8dcd0", false);
                        Cell(t, new Vector3(0.08f, 0.36f, 0.02f), new Vector3(0.3f, 0.14f, 0.26f), "f4ece4", false);
                        Cell(t, new Vector3(-0.15f, 0.3f, -0.1f), new Vector3(0.14f, 0.12f, 0.14f), "d8c8b8", false);
                        break;
                    default:
                        Cell(t, new Vector3(0, 0.26f, 0), new Vector3(0.42f, 0.5f, 0.42f), "ffb020", emissive: true);
                        Cell(t, new Vector3(0, 0.56f, 0), new Vector3(0.46f, 0.1f, 0.46f), "c08a52", false);
                        Cell(t, new Vector3(0, 0.62f, 0), new Vector3(0.2f, 0.06f, 0.2f), "8a6040", false);
                        Cell(t, new Vector3(0.12f, 0.3f, -0.215f), new Vector3(0.14f, 0.14f, 0.02f), "fff1c0", false);
                        break;
                }
            }, IconAngle);
        }

        /// <summary>
        /// Draws a potion icon when alchemy is true and a dish icon otherwise. The keys "hpot" and
        /// "hdish" keep a potion and a dish with the same index apart. Both kinds use the same
        /// fixed view angle rather than IconAngle.
        /// </summary>
        Texture2D DishIcon(bool alchemy, int i) {
            return BagIcons.Get((alchemy ? "hpot" : "hdish") + i, t => {
                if (alchemy) {
                    string[] cols = { "6fd65a", "8a7aff", "9ff0ff", "ffb020" };
                    // The potion index only chooses the liquid colour and is clamped, so negatives
                    // use the first colour and anything above 3 uses the last.
                    string lq = cols[Mathf.Clamp(i, 0, cols.Length - 1)];
                    Cell(t, new Vector3(0, 0.22f, 0), new Vector3(0.44f, 0.4f, 0.44f), "e8f4ff", false);
                    // The liquid box is slightly smaller than the 0.44 glass around it, so the
                    // glass reads as a shell, and it is drawn emissive.
                    Cell(t, new Vector3(0, 0.2f, 0), new Vector3(0.4f, 0.32f, 0.4f), lq, true);
                    Cell(t, new Vector3(0, 0.5f, 0), new Vector3(0.16f, 0.22f, 0.16f), "e8f4ff", false);
                    Cell(t, new Vector3(0, 0.65f, 0), new Vector3(0.18f, 0.08f, 0.18f), "8a6040", false);
                    Cell(t, new Vector3(0.1f, 0.3f, -0.225f), new Vector3(0.08f, 0.14f, 0.01f), "ffffff", emissive: true);
                } else {
                    // Every dish starts with the same two-layer plate; the switch then adds the
                    // food. Indexes above 9 or below 0 get the default food.
                    Cell(t, new Vector3(0, 0.03f, 0), new Vector3(0.9f, 0.06f, 0.9f), "f4f8ff", false);
                    Cell(t, new Vector3(0, 0.07f, 0), new Vector3(0.7f, 0.03f, 0.7f), "dce6f0", false);
                    switch (i) {
                        case 0:
                            Cell(t, new Vector3(0, 0.22f, 0), new Vector3(0.6f, 0.28f, 0.36f), "d89040", false);
                            Cell(t, new Vector3(0, 0.38f, 0), new Vector3(0.5f, 0.08f, 0.3f), "c07a30", false);
                            for (int k = 0; k < 3; k++) { Cell(t, new Vector3(-0.15f + k * 0.15f, 0.42f, 0), new Vector3(0.04f, 0.02f, 0.26f), "f0d8a0", false); }
                            break;
                        case 1:
                            Cell(t, new Vector3(0, 0.2f, 0), new Vector3(0.6f, 0.26f, 0.6f), "f4efe4", false);
                            Cell(t, new Vector3(0, 0.3f, 0), new Vector3(0.5f, 0.06f, 0.5f), "e8902a", false);
                            Cell(t, new Vector3(0.1f, 0.34f, 0.08f), new Vector3(0.1f, 0.06f, 0.1f), "ff8a2a", false);
                            Cell(t, new Vector3(-0.12f, 0.34f, -0.05f), new Vector3(0.1f, 0.06f, 0.1f), "e8402a", false);
                            break;
                        case 2:
                            Cell(t, new Vector3(0, 0.18f, 0), new Vector3(0.7f, 0.2f, 0.7f), "d8a060", false);
                            Cell(t, new Vector3(0, 0.29f, 0), new Vector3(0.6f, 0.04f, 0.6f), "ff9a2a", false);
                            Cell(t, new Vector3(0.2f, 0.18f, -0.2f), new Vector3(0.24f, 0.2f, 0.24f), "f0c080", false);
                            break;
                        case 3:
                            Cell(t, new Vector3(0, 0.26f, 0), new Vector3(0.36f, 0.4f, 0.36f), "ff4a6a", false);
                            Cell(t, new Vector3(0, 0.5f, 0), new Vector3(0.4f, 0.08f, 0.4f), "f4efe4", false);
                            Cell(t, new Vector3(0, 0.26f, -0.185f), new Vector3(0.24f, 0.14f, 0.01f), "fff4dc", false);
                            break;
                        case 4:
                            Cell(t, new Vector3(0, 0.18f, 0), new Vector3(0.6f, 0.2f, 0.6f), "f4efe4", false);
                            // Six toppings ring the bowl. k % 3 cycles three colours, so k 0 and
                            // 3, 1 and 4, and 2 and 5 match.
                            for (int k = 0; k < 6; k++) { float a = k * 1.05f; Cell(t, new Vector3(Mathf.Cos(a) * 0.16f, 0.3f, Mathf.Sin(a) * 0.16f), new Vector3(0.14f, 0.08f, 0.14f), k % 3 == 0 ? "e8402a" : k % 3 == 1 ? "6fd65a" : "ff8a2a", false); }
                            break;
                        case 5:
                            Cell(t, new Vector3(0, 0.12f, 0), new Vector3(0.6f, 0.08f, 0.44f), "f8d048", false);
                            Cell(t, new Vector3(0.1f, 0.18f, 0), new Vector3(0.14f, 0.05f, 0.14f), "e8402a", false);
                            Cell(t, new Vector3(-0.12f, 0.18f, 0.08f), new Vector3(0.1f, 0.05f, 0.1f), "6fd65a", false);
                            break;
                        case 6:
                            // Three layers stack 0.08 apart starting at 0.12; the topping at 0.36
                            // sits on the top layer.
                            for (int k = 0; k < 3; k++) { Cell(t, new Vector3(0, 0.12f + k * 0.08f, 0), new Vector3(0.5f, 0.07f, 0.5f), "e8b060", false); }
                            Cell(t, new Vector3(0, 0.36f, 0), new Vector3(0.16f, 0.1f, 0.16f), "ff4a6a", false);
                            Cell(t, new Vector3(0.1f, 0.33f, 0.1f), new Vector3(0.12f, 0.06f, 0.12f), "ff4a6a", false);
                            break;
                        case 7:
                            Cell(t, new Vector3(0, 0.2f, 0), new Vector3(0.56f, 0.26f, 0.4f), "f8d878", false);
                            Cell(t, new Vector3(0.1f, 0.25f, -0.205f), new Vector3(0.08f, 0.08f, 0.01f), "e0b040", false);
                            Cell(t, new Vector3(-0.15f, 0.2f, -0.205f), new Vector3(0.06f, 0.06f, 0.01f), "e0b040", false);
                            break;
                        case 8:
                            Cell(t, new Vector3(0, 0.2f, 0), new Vector3(0.5f, 0.26f, 0.5f), "fff4dc", false);
                            Cell(t, new Vector3(0, 0.36f, 0), new Vector3(0.5f, 0.06f, 0.5f), "ffb020", emissive: true);
                            Cell(t, new Vector3(0, 0.44f, 0), new Vector3(0.12f, 0.1f, 0.12f), "ff4a6a", false);
                            break;
                        case 9:
                            Cell(t, new Vector3(0, 0.2f, 0), new Vector3(0.44f, 0.26f, 0.44f), "f0a040", false);
                            Cell(t, new Vector3(0, 0.35f, 0), new Vector3(0.36f, 0.06f, 0.36f), "8a5020", false);
                            break;
                        default:
                            Cell(t, new Vector3(0, 0.2f, 0), new Vector3(0.62f, 0.24f, 0.62f), "f4efe4", false);
                            Cell(t, new Vector3(0, 0.3f, 0), new Vector3(0.5f, 0.06f, 0.5f), "f0e0b0", false);
                            Cell(t, new Vector3(0.08f, 0.35f, 0.05f), new Vector3(0.14f, 0.08f, 0.12f), "5a3d2e", false);
                            break;
                    }
                }
            }, new Vector3(-38f, 140f, -10f));
        }

        /// <summary>
        /// Draws a theme preview tile at size 256: water at HomeSeaLevel tinted by HomeWaterCol, a
        /// grass block, and a sand cap whose colour depends on the theme. Themes 1, 2 and 3 have
        /// their own sand and any other value uses the fourth. Only theme 1 gets the darker grass.
        /// </summary>
        Texture2D ThemeIcon(int th) {
            return BagIcons.Get("hthm" + th, t => {
                Color sand = th == 2 ? C("e4cf8a") : th == 3 ? C("f6eccb") : th == 1 ? C("c4ad82") : C("d9c07a");
                VoxelFactory.Cube(t, new Vector3(0, HomeSeaLevel, 0), new Vector3(4.6f, 0.3f, 4.6f), HomeWaterCol(th), false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0, 0.1f, 0), new Vector3(3.2f, 0.6f, 3.2f), th == 1 ? C("3f8a44") : C("8ed06a"), false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0.2f, 0.45f, 0.2f), new Vector3(2.6f, 0.12f, 2.6f), sand, false, false, true, "v");
                // A fixed seed per theme (theme 2 gives 69) makes the tree and decor come out the
                // same each time that theme is drawn. The tree and the two decor calls share this
                // generator, so reordering them changes what each one draws.
                var rnd = new System.Random(th * 31 + 7);
                SceneTree(t, new Vector3(-0.4f, 0.5f, 0.3f), th, rnd, false);
                SceneDeco(t, new Vector3(0.9f, 0.5f, -0.7f), th, rnd, false);
                SceneDeco(t, new Vector3(-0.8f, 0.5f, -0.9f), th, rnd, false);
            }, new Vector3(-28f, 135f, -12f), 256);
        }

        /// <summary>
        /// Draws the island hero image at size 256 under the key "hhero2": layered sea, land, sand
        /// and water slabs, a house scaled to 0.32, three trees and a row of flowers.
        /// </summary>
        Texture2D IslandHeroIcon() {
            return BagIcons.Get("hhero2", t => {
                VoxelFactory.Cube(t, new Vector3(0, -0.4f, 0), new Vector3(9f, 0.3f, 9f), C("11446a"), false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0, 0f, 0), new Vector3(6.4f, 0.8f, 6.4f), C("59c46d"), false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0, 0.45f, 0), new Vector3(6.6f, 0.14f, 6.6f), C("e8d38a"), false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0, 0.1f, 0), new Vector3(7.2f, 0.3f, 7.2f), C("3aa6d6"), false, false, true, "v");
                // The house is built under its own pivot so its scale and position apply to the
                // whole house at once.
                Transform g = VoxelFactory.Pivot(t, new Vector3(-0.8f, 0.52f, 0.8f), "Casa");
                g.localScale = Vector3.one * 0.32f;
                // buildGhost points at the icon pivot only while BuildHouse runs and is cleared
                // right after, so it is not left pointing at the icon's transform.
                buildGhost = g;
                BuildHouse(g, 0);
                buildGhost = null;
                // Seed 5 fixes the tree variations for this image. The second tree uses theme 4
                // while the other two use theme 0.
                var rnd = new System.Random(5);
                SceneTree(t, new Vector3(2f, 0.52f, 1.6f), 0, rnd, false);
                SceneTree(t, new Vector3(1.6f, 0.52f, -2f), 4, rnd, false);
                SceneTree(t, new Vector3(-2.3f, 0.52f, -1.9f), 0, rnd, false);
                // Five flowers step 0.5 in x from -2.2 to -0.2, each taking its colour from the
                // array by k.
                for (int k = 0; k < 5; k++) { VoxelFactory.Cube(t, new Vector3(-2.2f + k * 0.5f, 0.62f, -1.4f), new Vector3(0.12f, 0.2f, 0.12f), C(new[] { "ff5a6a", "ffd23f", "ffffff", "ff8fc0", "8a6bff" }[k]), false, false, true, "v"); }
            }, new Vector3(-30f, 145f, -10f), 256);
        }
    }
}
