/*
 * Fills each 256-unit tile with small scenery and giant trees. Decorate walks a world-aligned
 * 3-unit grid and jitters one point per cell. It filters that point through tile flags,
 * settlement, hub, special-site and walkability checks, then lets territory, forgotten, island and
 * beach handlers claim it before a per-zone threshold ladder on one hash value picks a prop.
 * PlaceGiantTrees repeats the pattern on a coarser OpenSpotsEach grid, with a per-zone chance,
 * tree type and scale. Every random choice is keyed by world coordinates, so a cell straddling two
 * tiles jitters to the same point in both, and only the tile that contains that point places
 * anything.
 */
using UnityEngine;
using Unity.Collections;

namespace SelvaNex
{
    public partial class WorldGen
    {
        // ---------- decorations ----------

        private void Decorate(Tile t)
        {
            // The grid is snapped down to a multiple of 3 in world space so neighbouring tiles
            // share the same cells; for t.Z0 = 256, 256 mod 3 is 1 and the walk starts at z = 255,
            // one cell that mostly belongs to the previous tile.
            int z0 = t.Z0 - FloorMod(t.Z0, 3);
            int x0 = t.X0 - FloorMod(t.X0, 3);
            // Territory lookup is done once per tile rather than per cell; -1 means no territory
            // island, which is also forced outside realm 0 and disables both territory hooks
            // below.
            int terrIsle = realm == 0 ? WorldTerritories.IslandNearRect(t.X0, t.Z0, 256f) : -1;
            for (int z = z0; z < t.Z0 + 256; z += 3)
            {
                for (int x = x0; x < t.X0 + 256; x += 3)
                {
                    // Each 3x3 cell yields one candidate point offset by 0..2 on each axis from
                    // its own hash, which keeps props from lining up in rows.
                    int px = x + (int)(Hash(x, z, 1) % 3);
                    int pz = z + (int)(Hash(x, z, 2) % 3);
                    // Jittered points from the snapped start cell can land outside this tile; they
                    // are dropped here and placed by the tile that owns them.
                    if (!t.Contains(px, pz)) continue;
                    int li = t.Local(px, pz);
                    byte fl = t.fl[li];
                    // Bit 32 cells get only territory water decor (and only when a territory
                    // island is near) and are never decorated further.
                    if ((fl & 32) != 0) { if (terrIsle >= 0) TerrWaterDecor(terrIsle, px, pz); continue; }
                    Zone zn = t.zn[li];
                    // Bit 2 cells are handled as water: only swamp and forgotten zones add
                    // anything, with a 15% and a 5% chance respectively, and every other zone
                    // leaves them bare.
                    if ((fl & 2) != 0)
                    {
                        if (zn == Zone.Swamp && H01(px, pz, 3) < 0.15f)
                            Cube(px + 0.5f, 1f, pz + 0.5f, 0.9f, 0.06f, 0.9f, C("#4a6a78"), false, false, false);
                        else if (zn == Zone.Forgotten && H01(px, pz, 3) < 0.05f && !NearSpecial(px, pz))
                            ForgottenWaterDecor(px, pz);
                        continue;
                    }
                    // Cells with any of bits 1, 4 or 8 get nothing.
                    if ((fl & 13) != 0) continue;
                    // A 4-unit margin around settlements keeps props out of their streets; the
                    // count check skips the lookup when there are none.
                    if (realm == 0 && settlements.Count > 0 && InSettlement(px + 0.5f, pz + 0.5f, 4f)) continue;
                    // Outside realm 0 every hub cell is bare; in realm 0 only the hub core within
                    // 172 units of the origin is, e.g. (100.5, 100.5) gives 20200 < 29584 and is
                    // skipped.
                    if (zn == Zone.Hub && (realm != 0 || (px + 0.5f) * (px + 0.5f) + (pz + 0.5f) * (pz + 0.5f) < 172f * 172f)) continue;
                    if (NearSpecial(px, pz)) continue;
                    if (FractureKeep(px, pz)) continue;
                    if (!Walkable(px, pz)) continue;
                    // r is the single draw that every zone ladder below compares against ascending
                    // thresholds, so each band's width sets that prop's share of cells.
                    float r = H01(px, pz, 4);
                    float rh = t.h[li];
                    float fx = px + 0.5f;
                    float fz = pz + 0.5f;
                    // Generic size factor, 0.8 plus up to 0.5 from its own hash, kept separate
                    // from r so size does not correlate with prop choice.
                    float s = 0.8f + H01(px, pz, 5) * 0.5f;
                    float tv = TreeVar(px, pz);
                    // Distance from the world origin; only the non-zero realms use it, for their
                    // coast test.
                    float dc = Mathf.Sqrt(fx * fx + fz * fz);
                    // Sand covers anything near sea level and every shore — even when the noise
                    // climate is volcano or ruins — so beaches are always actually sandy.
                    bool beach = rh <= 1.5f && (realm == 0 ? ContinentL(fx, fz) < 0.05f : dc > coastIn - 12f);

                    // A territory island gets first claim; when TerrDecor returns true the cell is
                    // consumed and the zone rules are skipped.
                    if (terrIsle >= 0 && TerrDecor(terrIsle, px, pz, fx, fz, rh, r, s, tv, beach)) continue;

                    // Forgotten land off the beach has its own decorator and never reaches the
                    // zone switch.
                    if (zn == Zone.Forgotten && !beach) { ForgottenDecor(px, pz, fx, fz, rh, r, s, tv); continue; }
                    // Ocean-zone ground above 2.2 that is not beach is treated as island interior
                    // and gets jungle cover.
                    if (zn == Zone.Ocean && !beach && rh > 2.2f)
                    {
                        IslandJungle(px, pz, fx, fz, rh, r, s);
                        continue;
                    }
                    // beach decor: on the sand, anywhere.
                    if (beach || zn == Zone.Ocean)
                    {
                        BeachDecor(px, pz, fx, fz, rh, r, s);
                        continue;
                    }
                    switch (zn)
                    {
                        case Zone.Hub:
                            // Along both axis strips (within 15 of an axis) and inside radius 256,
                            // the tree bands give way to flowers; e.g. (10.5, 200.5) has min 10.5
                            // < 15 and length about 200.8, so r < 0.035 becomes a flower patch.
                            if (r < 0.035f && Mathf.Min(Mathf.Abs(fx), Mathf.Abs(fz)) < 15f
                                && new Vector2(fx, fz).magnitude < 256f) { FlowerPatch(px, pz, rh, MeadowPetals, 6, 1f); break; }
                            // Outside those strips the 0.035 range splits into oak 0-0.02, cypress
                            // 0.02-0.026 and a second oak colouring 0.026-0.035.
                            if (r < 0.02f) { TallOak(fx, rh, fz, tv * (1.2f + H01(px, pz, 14) * 1.3f), C("#48b060")); break; }
                            if (r < 0.026f) { Cypress(fx, rh, fz, tv * (1.0f + H01(px, pz, 15) * 0.6f), C("#38aa78")); break; }
                            if (r < 0.035f) { TallOak(fx, rh, fz, tv * (1.1f + H01(px, pz, 14) * 1.4f), C("6ab858"), C("5fae52")); break; }
                            if (r < 0.30f)
                            { FlowerPatch(px, pz, rh, MeadowPetals, 6, 1f); break; }
                            if (r < 0.36f) { ShrubVar(fx, rh, fz, s, C("#5fae52"), px, pz, H01(px, pz, 17) < 0.4f ? C("#ef6b6b") : (Color?)null); break; }
                            if (r < 0.38f) { StoneVar(fx, rh, fz, px, pz); break; }
                            if (r < 0.80f)
                            { GrassBlades(px, pz, rh, C("5fae52"), C("8ad26a")); }
                            break;
                        case Zone.Meadow:
                            // Meadow ladder worked through: r = 0.02 fails < 0.016 but passes <
                            // 0.024, so a birch is placed; anything from 0.90 up is left bare.
                            if (r < 0.016f) { TallOak(fx, rh, fz, tv * (1.3f + H01(px, pz, 14) * 1.6f), H01(px, pz, 15) < 0.3f ? C("7cc25a") : C("5fae52")); break; }
                            if (r < 0.024f) { Birch(fx, rh, fz, tv * (0.9f + H01(px, pz, 16) * 0.5f), C("8ac850")); break; }
                            if (r < 0.028f) { Cypress(fx, rh, fz, tv * (0.9f + H01(px, pz, 16) * 0.5f), C("#2f9a6e")); break; }
                            if (r < 0.055f) { ShrubVar(fx, rh, fz, s, H01(px, pz, 18) < 0.5f ? C("#6ab858") : C("#7cc25a"), px, pz, null); break; }
                            if (r < 0.070f) { Bush(fx, rh, fz, s, C("#5fae52"), px, pz); break; }
                            if (r < 0.30f) { FlowerPatch(px, pz, rh, MeadowPetals, 6, 1f); break; }
                            if (r < 0.345f) { StoneVar(fx, rh, fz, px, pz); break; }
                            if (r < 0.50f) { TallGrass(px, pz, rh, C("5fae52"), C("a8d070"), 0.85f); break; }
                            if (r < 0.90f) { GrassBlades(px, pz, rh, C("5fae52"), C("96d66a")); }
                            break;
                        case Zone.Forest:
                            if (r < 0.030f) { GlowShrooms(px, pz, rh); break; }
                            if (r < 0.040f)
                            {
                                // Inside an elf city the giant-mushroom band is left empty instead
                                // of falling through to the next prop.
                                if (realm == 0 && InElfCity(fx, fz)) break;
                                GiantMushroom(fx, rh, fz, 1.5f + H01(px, pz, 15) * 1.8f, ForestCap(H01(px, pz, 16)));
                                break;
                            }
                            if (r < 0.048f) { FallenLog(fx, rh, fz, px, pz); break; }
                            if (r < 0.056f) { MossRock(fx, rh, fz, s, px, pz); break; }
                            if (r < 0.075f) { StoneVar(fx, rh, fz, px, pz, 1, 1.1f); break; }
                            if (r < 0.130f) { Fern(fx, rh, fz, s * 1.1f); break; }
                            if (r < 0.215f) { ShrubVar(fx, rh, fz, s * 1.15f, C("#3f9560"), px, pz, null); break; }
                            if (r < 0.235f) { MagicFlower(px, pz, rh); break; }
                            if (r < 0.270f)
                            { FlowerPatch(px, pz, rh, ForestPetals, 4, 0.9f); break; }
                            if (r < 0.42f) { TallGrass(px, pz, rh, C("#3FA84A"), C("#a5dc72"), 1.1f); break; }
                            if (r < 0.68f)
                            { GrassBlades(px, pz, rh, C("#5fae52"), C("4a9050"), 1.1f); }
                            break;
                        case Zone.Desert:
                            // sandstone decor only where the desert has reached the water's edge
                            bool desertWater = NearWater(px, pz, 4);
                            // Desert cells within 4 of water use a separate, smaller list; r at or
                            // above 0.45 stays bare there.
                            if (desertWater)
                            {
                                if (r < 0.14f) { Palm(fx, rh, fz, tv * (s * 1.1f)); break; }
                                if (r < 0.22f) { Acacia(fx, rh, fz, tv * s); break; }
                                if (r < 0.45f) { Cube(fx, rh, fz, 1.2f, 0.7f, 1.2f, C("#a89668"), false, false, false); break; }
                                break; // sandstone wasteland: no surface cacti/mesas this close to water
                            }
                            if (r < 0.004f) { SandArch(fx, rh, fz, s); break; }
                            if (r < 0.06f) { Cactus(fx, rh, fz, 0.8f + H01(px, pz, 16) * 1.1f); break; }
                            if (r < 0.085f) { Saguaro(fx, rh, fz, 1.0f + H01(px, pz, 16) * 1.2f); break; }
                            // A two-block column: a base of height 3 + 2s and a narrower cap
                            // placed at the base's top height.
                            if (r < 0.10f) { float hh = 3f + s * 2f; Cube(fx, rh, fz, 1.4f, hh, 1.4f, C("b5523b")); Cube(fx, rh + hh, fz, 0.9f, 0.8f, 0.9f, C("c9693f")); break; }
                            if (r < 0.115f) { Cube(fx, rh, fz, 0.9f, 0.2f, 0.25f, C("f0ead8"), false, false, false); Cube(fx + 0.3f, rh, fz + 0.4f, 0.2f, 0.4f, 0.2f, C("f0ead8"), false, false, false); break; }
                            if (r < 0.150f) { StoneVar(fx, rh, fz, px, pz, 2); break; }
                            if (r < 0.165f) { ShrubVar(fx, rh, fz, s * 0.85f, C("#a89660"), px, pz, H01(px, pz, 19) < 0.3f ? C("#5fae52") : (Color?)null); break; }
                            if (r < 0.175f) { FlowerPatch(px, pz, rh, DesertPetals, 2, 0.8f); break; }
                            if (r < 0.260f) { DryGrass(px, pz, rh); }
                            break;
                        case Zone.Swamp:
                            if (r < 0.011f) { GiantTree(fx, rh, fz, 0.75f + H01(px, pz, 14) * 0.6f, 7); break; }
                            if (r < 0.020f) { Willow(fx, rh, fz, tv * (0.9f + H01(px, pz, 16) * 0.5f), C("#3e9a6a"), C("5ab89a")); break; }
                            if (r < 0.030f) { GiantMushroom(fx, rh, fz, 2.2f + H01(px, pz, 15) * 2.6f, ForestCap(H01(px, pz, 6))); break; }
                            if (r < 0.050f) { MagicPlant(px, pz, rh); break; }
                            if (r < 0.070f) { GroundCrystals(px, pz, rh); break; }
                            if (r < 0.085f) { CorruptTrace(px, pz, rh); break; }
                            if (r < 0.100f) { GlowShrooms(px, pz, rh); break; }
                            if (r < 0.115f) { StoneVar(fx, rh, fz, px, pz, 7); break; }
                            if (r < 0.130f) { ShrubVar(fx, rh, fz, s, C("#4E922E"), px, pz, H01(px, pz, 21) < 0.4f ? C("#9a82cf") : (Color?)null); break; }
                            if (r < 0.150f)
                            { FlowerPatch(px, pz, rh, SwampPetals, 4, 1f); break; }
                            if (r < 0.28f) { Reeds(px, pz, rh); break; }
                            if (r < 0.44f) { TallGrass(px, pz, rh, C("#4f9a58"), C("5ab89a"), 1.25f); break; }
                            if (r < 0.60f)
                            { GrassBlades(px, pz, rh, C("#4a9050"), C("4fae8a"), 1.1f); }
                            break;
                        case Zone.Ice:
                            // AlpK scales the alpine height bands; with AlpK = 8 the meadow belt
                            // ends at 48 and the rock belt at ElfFloor * 8, and cells above that
                            // use the ordinary ice list.
                            float ak = AlpK(fx, fz);
                            if (IsAlpine(fx, fz) && rh < ElfFloor * ak)
                            {
                                if (rh < 6f * ak)
                                {
                                    // alpine meadow at the mountain foot: flowers, tufts, stone
                                    if (r < 0.26f) { FlowerPatch(px, pz, rh, AlpinePetals, 4, 0.85f); break; }
                                    if (r < 0.30f) { StoneVar(fx, rh, fz, px, pz); break; }
                                    if (r < 0.32f) { ShrubVar(fx, rh, fz, s * 0.9f, C("#6a9466"), px, pz, null); break; }
                                    if (r < 0.48f) { TallGrass(px, pz, rh, C("#7cb05a"), C("9ad070"), 0.8f); break; }
                                    if (r < 0.72f)
                                    { GrassBlades(px, pz, rh, C("#6ab858"), C("7ac45a")); }
                                    break;
                                }
                                // genuine high alpine: rock and stunted snow pines only
                                if (r < 0.05f) { StoneVar(fx, rh, fz, px, pz, 3, 1.2f); break; }
                                // Any r from 0.065 up in the high belt places nothing.
                                if (r < 0.065f) { ShrubVar(fx, rh, fz, s * 0.9f, C("#3e6249"), px, pz, null, snow: true); break; }
                                break; // bare alpine rock
                            }
                            if (r < 0.04f) { Crystals(fx, rh, fz, s, C("9fe8ff")); break; }
                            if (r < 0.10f) { StoneVar(fx, rh, fz, px, pz, 3, 1.1f); break; }
                            if (r < 0.105f) { IceSpike(fx, rh, fz, s); break; }
                            if (r < 0.115f) { ShrubVar(fx, rh, fz, s * 0.85f, C("#3e6249"), px, pz, null, snow: true); break; }
                            // The 0.115-0.33 band is deliberately empty ground between the sparse
                            // props and the frost grass.
                            if (r < 0.33f) { break; }
                            if (r < 0.50f) { FrostGrass(px, pz, rh); }
                            break;
                        case Zone.Ruins:
                            if (r < 0.08f) { Cube(fx, rh, fz, 1.0f, 1.5f + s * 2.5f, 1.0f, C("6a6680")); Cube(fx + 1.2f, rh, fz, 1.0f, 0.8f, 2.0f, C("5a5670")); break; }
                            if (r < 0.16f) { StoneVar(fx, rh, fz, px, pz, 4); break; }
                            if (r < 0.21f) { Crystals(fx, rh, fz, s, C("63e6ff")); break; }
                            if (r < 0.25f) { DeadTree(fx, rh, fz, tv * s); break; }
                            if (r < 0.27f) { ShrubVar(fx, rh, fz, s * 0.9f, C("#3a6148"), px, pz, null); break; }
                            if (r < 0.29f)
                            { FlowerPatch(px, pz, rh, RuinPetals, 4, 0.85f); break; }
                            if (r < 0.45f) { TallGrass(px, pz, rh, C("#9a8c70"), C("a8987a"), 0.8f); break; }
                            if (r < 0.55f)
                            { GrassBlades(px, pz, rh, C("#6ab07a"), C("#96b08a")); }
                            break;
                        case Zone.Jungle:
                            if (r < 0.10f) { Palm(fx, rh, fz, tv * (s * 1.9f)); break; }
                            if (r < 0.19f) { JungleTree(fx, rh, fz, tv * (s * 1.6f)); break; }
                            if (r < 0.23f) { Oak(fx, rh, fz, tv * (s * 1.7f), C("#2e9a48"), C("3fa84a")); break; }
                            if (r < 0.28f) { Banana(fx, rh, fz, tv * s); break; }
                            if (r < 0.400f) { Fern(fx, rh, fz, s * 1.6f); break; }
                            if (r < 0.44f) { TallGrass(px, pz, rh, C("#4caf50"), C("6ac25a"), 1.2f); break; }
                            if (r < 0.50f) { TropicalFlower(fx, rh, fz, H01(px, pz, 12)); break; }
                            if (r < 0.54f) { ShrubVar(fx, rh, fz, s * 1.3f, C("#4caf50"), px, pz, H01(px, pz, 22) < 0.35f ? C("#e8579a") : (Color?)null); break; }
                            if (r < 0.57f) { StoneVar(fx, rh, fz, px, pz, 1); break; }
                            if (r < 0.6f)
                            { FlowerPatch(px, pz, rh, JunglePetals, 6, 1.1f); break; }
                            if (r < 0.72f)
                            { GrassBlades(px, pz, rh, C("#4caf50"), C("6ac25a"), 1.2f); }
                            break;
                        case Zone.Volcano:
                            // A dark column of height 1.5 + 3s topped by a small red block sitting
                            // exactly at the column's top.
                            if (r < 0.08f) { Cube(fx, rh, fz, 1.2f, 1.5f + s * 3f, 1.2f, C("2a2228")); Cube(fx, rh + 1.5f + s * 3f, fz, 0.6f, 0.4f, 0.6f, C("#ff4a50"), false, true); break; }
                            if (r < 0.14f) { DeadTree(fx, rh, fz, tv * s); break; }
                            if (r < 0.18f) { StoneVar(fx, rh, fz, px, pz, 5, 1.1f); break; }
                            if (r < 0.28f) { AshGrass(px, pz, rh); break; }
                            break;
                        case Zone.Crystal:
                            if (r < 0.20f) { Crystals(fx, rh, fz, s * 1.3f, H01(px, pz, 8) < 0.5f ? C("#b48cff") : C("#ff8ad8")); break; }
                            if (r < 0.28f) { Pine(fx, rh, fz, tv * s, C("#9a7ae0"), C("#7048c8")); break; }
                            if (r < 0.32f) { StoneVar(fx, rh, fz, px, pz, 6); break; }
                            if (r < 0.34f) { FlowerPatch(px, pz, rh, new string[] { "ffb8e8", "b8e8ff", "e8c8f0" }, 4, 0.9f); break; }
                            if (r < 0.48f) { CrystalGrass(px, pz, rh); }
                            break;
                        case Zone.Pirate:
                            if (r < 0.12f) { Palm(fx, rh, fz, tv * s); break; }
                            if (r < 0.16f) { Cube(fx, rh, fz, 1.0f, 1.0f, 1.0f, C("#6b5540")); Cube(fx, rh + 1f, fz, 1.1f, 0.12f, 1.1f, C("3a3440")); break; }
                            if (r < 0.19f) { Cube(fx, rh, fz, 0.9f, 0.2f, 0.25f, C("f0ead8"), false, false, false); break; }
                            if (r < 0.22f) { StoneVar(fx, rh, fz, px, pz, 2); break; }
                            if (r < 0.25f) { ShrubVar(fx, rh, fz, s, C("#3f9a5a"), px, pz, null); break; }
                            if (r < 0.40f) { TallGrass(px, pz, rh, C("8aa858"), C("d8c880"), 0.9f); }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Samples the square of radius rad in steps of 2, so rad 4 checks the 25 points at offsets
        /// -4, -2, 0, 2, 4 and misses odd offsets; points outside the world are skipped, and the
        /// first bit-2 flag found returns true.
        /// </summary>
        private bool NearWater(int x, int z, int rad)
        {
            for (int dz = -rad; dz <= rad; dz += 2) for (int dx = -rad; dx <= rad; dx += 2)
            {
                if (InWorld(x + dx, z + dz) && ((FlagsAt(x + dx, z + dz) & 2) != 0)) return true;
            }
            return false;
        }

        /// <summary>
        /// Outside realm 0 the territory scale always applies; in realm 0, cells where AlpsW
        /// exceeds 0.3 get a fixed scale of 8 and the rest fall back to the territory scale.
        /// </summary>
        private float AlpK(float wx, float wz) => realm != 0 ? TerrAlpK(wx, wz) : AlpsW(wx, wz) > 0.3f ? 8f : TerrAlpK(wx, wz);

        public bool IsAlpineAt(float wx, float wz) => IsAlpine(wx, wz);
        /// <summary>
        /// Only realm 0 has alpine ground here: either the AlpsW field exceeds 0.3 or the point,
        /// mapped into layout space, lies within 1.2 radii of an island flagged alpine.
        /// </summary>
        private bool IsAlpine(float wx, float wz)
        {
            if (realm != 0) return false; // Lucid keeps its own
            if (AlpsW(wx, wz) > 0.3f) return true;
            Vector2 p = ToLayout(wx, wz);
            foreach (var c in isles)
                if (c.alpine && Vector2.Distance(p, c.c) < c.r * 1.2f) return true;
            return false;
        }
        /// <summary>
        /// One small flower whose colour comes from a hash over the five petal colours, plus a
        /// second at offset (0.4, -0.3) on half the cells, each coloured by its own hash.
        /// </summary>
        private void AlpineFlowers(int x, int z, float g)
        {
            string[] pet = { "ffffff", "ffd84a", "c8a0ff", "ff9ab8", "8ac8ff" };
            float fx = x + 0.5f, fz = z + 0.5f;
            Cube(fx, g, fz, 0.22f, 0.32f, 0.22f, C(pet[(int)(Hash(x, z, 61) % pet.Length)]), false, false, false);
            if (H01(x, z, 62) < 0.5f) Cube(fx + 0.4f, g, fz - 0.3f, 0.2f, 0.26f, 0.2f, C(pet[(int)(Hash(x, z, 63) % pet.Length)]), false, false, false);
        }
        /// <summary>
        /// Three stacked, narrowing blocks with total height h = 3 + 4s, reading the second Cube
        /// argument as the base height as the stacking implies; for s = 1, h = 7 and the blocks
        /// span 0-3.5, 3.5-5.95 and 5.95-8.05, so the tip slightly overlaps the middle.
        /// </summary>
        private void IceSpike(float x, float g, float z, float s)
        {
            float h = 3f + s * 4f;
            Cube(x, g, z, 1.3f * s, h * 0.5f, 1.3f * s, C("bfe6ff"));
            Cube(x, g + h * 0.5f, z, 0.9f * s, h * 0.35f, 0.9f * s, C("#d8f4ff"));
            Cube(x, g + h * 0.85f, z, 0.45f * s, h * 0.3f, 0.45f * s, C("eefaff"));
        }

        private void PlaceGiantTrees(Tile t)
        {
            int terrIsle = realm == 0 ? WorldTerritories.IslandNearRect(t.X0, t.Z0, 256f) : -1;
            // Same world-aligned snapping as Decorate, but with OpenSpotsEach-sized cells and one
            // candidate per cell.
            for (int z = t.Z0 - FloorMod(t.Z0, OpenSpotsEach); z < t.Z0 + 256; z += OpenSpotsEach)
                for (int x = t.X0 - FloorMod(t.X0, OpenSpotsEach); x < t.X0 + 256; x += OpenSpotsEach)
                {
                    // The candidate sits 6 to 33 units into its cell, keeping a margin from the
                    // cell's low edges.
                    int px = x + 6 + (int)(Hash(x, z, 31) % 28);
                    int pz = z + 6 + (int)(Hash(x, z, 32) % 28);
                    if (!t.Contains(px, pz)) continue;
                    int li = t.Local(px, pz);
                    // Mask 47 covers bits 1, 2, 4, 8 and 32, so giant trees avoid every flagged
                    // cell that Decorate either skips or treats as water.
                    if ((t.fl[li] & 47) != 0) continue;
                    // Settlements keep a wider buffer here (ElfFloor) than the 4 used for small
                    // props.
                    if (realm == 0 && settlements.Count > 0 && InSettlement(px + 0.5f, pz + 0.5f, ElfFloor)) continue;
                    Zone zn = t.zn[li];
                    float[] h = t.h;
                    float chance;
                    float fx = px + 0.5f, fz = pz + 0.5f;
                    int type;
                    switch (zn)
                    {
                        case Zone.Forest: chance = 0.70f; type = 1; break;
                        case Zone.Jungle: chance = 0.80f; type = 2; break;
                        case Zone.Ocean: chance = 0.45f; type = 2; break;
                        case Zone.Meadow: chance = 0.28f; type = 0; break;   // fewer, smaller — keep it a field
                        // Ice cells inside alpine areas have a lower spawn chance than open ice
                        // cells.
                        case Zone.Ice: chance = IsAlpine(fx, fz) ? 0.40f : 0.6f; type = 5; break; // genuine alpine stands snow-pines among the rock
                        case Zone.Swamp: chance = 0.75f; type = 7; break;
                        case Zone.Ruins: chance = 0.10f; type = 6; break;    // few and dead — not every tile amid the ruins
                        case Zone.Crystal: chance = 0.30f; type = 4; break;
                        case Zone.Forgotten:
                        {
                            // In Forgotten land the region index picks both chance and tree type;
                            // e.g. region 1 gives chance 0.45 and type 2, and regions 0 and 2 pick
                            // type 3 or 0 from a 55% hash split.
                            int fr = FKRegion(fx, fz);
                            chance = fr == 4 ? 0.18f : fr == 3 ? 0.30f : fr == 1 ? 0.45f : fr == 0 ? 0.55f : fr == 2 ? 0.10f : 0.06f;
                            type = (fr == 4 || fr == 5) ? 6 : fr == 3 ? 5 : fr == 1 ? 2 : H01(x, z, 40) < 0.55f ? 3 : 0;
                            break;
                        }
                        // Realm 0 hub ground beyond radius 175 gets giant trees at 18%; inside it,
                        // and in every other realm, the chance is 0.
                        case Zone.Hub: chance = realm == 0 && fx * fx + fz * fz > 175f * 175f ? 0.18f : 0f; type = 3; break; // the hub meadow's own forest
                        default: chance = 0f; type = 0; break;
                    }
                    // The cheap chance roll comes first so the flatness, special-site and fracture
                    // scans run only for cells that would plant something; hashes here use the
                    // cell corner (x, z), not the jittered point.
                    if (H01(x, z, 33) >= chance) continue;
                    if (!FlatAround(px, pz, 2)) continue;
                    if (NearSpecial(px, pz)) continue;
                    if (FractureKeep(px, pz)) continue;
                    // A territory island can claim the spot; a true result means it placed its own
                    // tree or vetoed one.
                    if (terrIsle >= 0 && TerrGiantTree(terrIsle, x, z, fx, h[li], fz, zn)) continue;
                    // Non-alpine ice where IceOpen holds stays treeless even after winning the
                    // chance roll.
                    if (zn == Zone.Ice && !IsAlpine(fx, fz) && IceOpen(fx, fz)) continue;   // polar plains stay open
                    // In swamps 45% of the winning spots become a giant mushroom of size 6 to 11
                    // instead of a tree.
                    if (zn == Zone.Swamp && H01(x, z, 34) < 0.45f)
                    {
                        GiantMushroom(fx, h[li], fz, 6f + H01(x, z, 35) * 5f, ForestCap(H01(x, z, 36)));
                        continue;
                    }
                    // 70% of ice spots become giant pines; the last argument is true off the
                    // alpine areas, or above the alpine meadow belt (6 * AlpK).
                    if (zn == Zone.Ice && H01(x, z, 38) < 0.7f)
                    { GiantPine(fx, h[li], fz, 3f + H01(x, z, 39) * 1.8f, C("#2e574a"), C("38665a"), !IsAlpine(fx, fz) || h[li] > 6f * AlpK(fx, fz)); continue; }
                    if (zn == Zone.Forest && H01(x, z, 38) < 0.4f)
                    {
                        float fh = 3f + H01(x, z, 39) * 1.6f;
                        // The forest pine is placed only if ElfTileTreeOk accepts its clearance,
                        // 0.7 * (5.5 * fh + 2); fh = 3 gives 12.95. The spot is consumed either
                        // way, so a rejected pine is not replaced by a tree.
                        if (ElfTileTreeOk(fx, fz, h[li], 0.7f * (5.5f * fh + 2f)))
                            GiantPine(fx, h[li], fz, fh, C("#2f9a6e"), C("#38aa78"), false); // conifers besides the oaks
                        continue;
                    }
                    float r2 = H01(x, z, 37);
                    // Ten percent of draws become colossi at 2.2-2.8; the rest scale from 0.75 to
                    // 1.8. E.g. r2 = 0.05 gives 2.5 and r2 = 0.5 gives 1.275.
                    float scale = r2 < 0.10f ? 2.2f + r2 * 6f : 0.75f + r2 * 1.05f; // some colossi, biome sized
                    // Zone overrides replace or adjust that base; swamp and jungle lift it to at
                    // least 1 and multiply by 1.4, so r2 = 0.5 gives 1.785.
                    if (zn == Zone.Forest) scale = 2.6f + r2 * 1.8f;  // cosy vertical groves
                    else if (zn == Zone.Ice) scale = 2.4f + r2 * 1.6f; // boreal stands
                    else if (zn == Zone.Swamp || zn == Zone.Jungle) scale = Mathf.Max(scale, 1f) * 1.4f;
                    else if (zn == Zone.Ocean) scale = Mathf.Max(scale, 0.9f) * 1.2f;
                    else if (zn == Zone.Forgotten) scale = 3.4f + r2 * 2.8f; // ancient, but fewer and a touch smaller
                    // Clearance passed to ElfTileTreeOk grows with scale at 12 units per unit, so
                    // larger trees are rejected more often near whatever that check guards.
                    if (ElfTileTreeOk(fx, fz, h[li], 12f * scale))
                        GiantTree(fx, h[li], fz, scale, type);
                }
        }

        // Open stretches of the tundra, where no giant trees grow.
        public bool IceOpen(float wx, float wz) => Perlin(wx * 0.005f + 11f, wz * 0.005f + 77f) < (realm == 0 && WorldTerritories.ThemeAt(wx, wz) == 8 ? 0.36f : 0.56f);
    }
}
