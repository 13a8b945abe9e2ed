/*
 * Decorates the seabed of one 48-unit chunk and animates light on the sand. DecorateSeabed walks a
 * 16 by 16 grid of cells and takes every choice from BedHash of the cell or chunk plus a small
 * salt number. Reef props are appended as boxes to one shared mesh builder, which becomes a single
 * shadowless object. Vents and chests become separate GameObjects under diveRoot, kept in the
 * chunk's extras list. Chests also register an Interactable whose use callback records the chunk
 * key in lootedBed and pays out through OpenSeaChest. UpdateCaustics runs on its own, recoloring
 * the floor vertices of the beds around the player from their stored base colors.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    /// <summary>
    /// Fundo do mar: kelp, corais com bioluminescência, rochas, conchas, naufrágios, ruínas,
    /// chaminés de bolhas, baús submersos e texturas de luz (caustics) na areia.
    /// Tudo gerado a partir do hash de cada chunk.
    /// </summary>
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Fills one chunk whose corner is at (x0, z0). Prop boxes go into the mesh builder m,
        /// while vents and chests attach their own objects to c.extras, so they survive even when
        /// the mesh stays empty.
        /// </summary>
        void DecorateSeabed(BedChunk c, float x0, float z0)
        {
            // Collects the vertices of every small prop in the chunk, so the whole reef ends up as
            // one mesh object.
            var m = new WorldGen.MB();
            string[] coralCols = { "ff6a8a", "ff9a3c", "ffd34d", "b46bff", "5ad0ff", "ff5ad0", "6aff9a" };
            // The altar flag is decided once per chunk, from one zone sample offset from the
            // corner, and it changes both the prop mix and the rare structure roll below.
            bool onAltar = gen.realm == 0 && gen.ZoneAt(x0 + SvmFogCell, z0 + SvmFogCell) != Zone.Ocean;

            // Cells are 3 units wide with centres at 1.5, 4.5 … 46.5, giving 256 candidate spots
            // per chunk.
            for (float lz = 1.5f; lz < 48f; lz += 3f)
                for (float lx = 1.5f; lx < 48f; lx += 3f)
                {
                    // The floored world coordinates are the hash key for the cell, so salts 1–4
                    // give independent values for the pick, the two offsets and the prop's own
                    // variation.
                    int flx = Mathf.FloorToInt(x0 + lx), flz = Mathf.FloorToInt(z0 + lz);
                    float pick = Rand01(BedHash(flx, flz, 1));
                    // Each offset lies in ±1.2, which keeps a prop inside its 3-unit cell while
                    // breaking up the grid.
                    float ox = (Rand01(BedHash(flx, flz, 2)) - 0.5f) * 2.4f, oz = (Rand01(BedHash(flx, flz, 3)) - 0.5f) * 2.4f;
                    float dwx = x0 + lx + ox, dwz = z0 + lz + oz;
                    float dwy = SeabedY(dwx, dwz);
                    // Depth below the 0.35 level, measured at the jittered spot. Spots shallower
                    // than 2.5 get nothing, so the shore stays bare.
                    float sshore = 0.35f - dwy;
                    if (sshore < 2.5f) continue;
                    var d = new Vector3(dwx, dwy, dwz);
                    uint hh = BedHash(flx, flz, 4);
                    if (onAltar) // FENDAS: só kelp, capim, rocha, coral verde e conchas
                    {
                        // A low pick that lands where the water is too shallow for kelp does not
                        // vanish: it falls through to seagrass, because 0.24 is also below 0.46.
                        // Overall this mix is 24% kelp, 22% seagrass, 10% rock, 4% coral, 4%
                        // shells and 36% empty.
                        if (pick < 0.24f && sshore > 4f) Kelp(m, d, hh, sshore);
                        else if (pick < 0.46f) Seagrass(m, d, hh);
                        else if (pick < 0.56f) SeaRock(m, d, hh);
                        else if (pick < 0.6f) Coral(m, d, hh, VoxelFactory.Hex(hh % 2 == 0 ? "6aff9a" : "c8ff6a"), sshore > 14f);
                        else if (pick < 0.64f) Shells(m, d, hh);
                        // Skips the open-ocean mix below.
                        continue;
                    }
                    // Bands of the pick: kelp <0.16 (depth >5, otherwise coral), coral <0.27, rock
                    // <0.34, seagrass <0.46, anemone <0.5, shells <0.55, urchin <0.57, and nothing
                    // for the other 43%. Coral colour is hh mod 7 into coralCols, and coral glows
                    // only deeper than 14.
                    if (pick < 0.16f && sshore > 5f) Kelp(m, d, hh, sshore);
                    else if (pick < 0.27f) Coral(m, d, hh, VoxelFactory.Hex(coralCols[(int)(hh % (uint)coralCols.Length)]), sshore > 14f);
                    else if (pick < 0.34f) SeaRock(m, d, hh);
                    else if (pick < 0.46f) Seagrass(m, d, hh);
                    else if (pick < 0.5f) Anemone(m, d, hh);
                    else if (pick < 0.55f) Shells(m, d, hh);
                    else if (pick < 0.57f) Urchin(m, d, hh);
                }
            // cofres afundados / ruínas raras (descer no escuro acha tesouro)
            uint hSec = BedHash(c.cx, c.cz, 9);
            // The rare spot lies in the middle 40% of the chunk on each axis, from 14.4 to 33.6
            // units past the corner.
            var sp2 = new Vector3(x0 + 48f * (0.3f + Rand01(BedHash(c.cx, c.cz, 10)) * 0.4f), 0f, z0 + 48f * (0.3f + Rand01(BedHash(c.cx, c.cz, 11)) * 0.4f));
            sp2.y = SeabedY(sp2.x, sp2.z);
            float shallow = 0.35f - sp2.y;
            // Structures and chests only appear where this spot is more than 10 deep.
            if (shallow > 10f)
            {
                float sp = Rand01(hSec);
                // Forcing 0.25 turns a would-be wreck into ruins. It also makes the chest below an
                // oyster-or-chest coin flip instead of a guaranteed chest.
                if (onAltar && sp < 0.18f) sp = 0.25f; // fenda: sem naufrágio, vira ruína
                // With sp uniform: wreck 18%, ruins 14%, vent 10%, and no structure 58%.
                if (sp < 0.18f) Shipwreck(m, sp2, hSec);
                else if (sp < 0.32f) SunkenRuins(m, sp2, hSec);
                else if (sp < 0.42f) Vent(m, c, sp2, hSec);
                // 45% of qualifying chunks get a treasure, whether or not a structure was placed.
                if (Rand01(BedHash(c.cx, c.cz, 12)) < 0.45f)
                {
                    // The chest sits 7 units from the spot. The raw hash, cast to float, serves as
                    // the angle in radians.
                    var chab = new Vector3(sp2.x + Mathf.Cos((float)hSec) * 7f, 0f,
                                               sp2.z + Mathf.Sin((float)hSec) * 7f);
                    chab.y = SeabedY(chab.x, chab.z);
                    // A wreck always brings the big chest (kind 0). Otherwise kind 0 and the
                    // oyster (kind 1) are 50/50.
                    if (sp < 0.18f || Rand01(BedHash(c.cx, c.cz, 13)) < 0.5f) SeaChest(c, chab, 0);
                    else SeaChest(c, chab, 1);
                }
            }
            // With no vertices the chunk keeps no deco object. Extras and interactables already
            // added stay in place.
            if (m.v.Count == 0) return;
            c.deco = WorldGen.MakeObject(diveRoot, "Recife", m, new WorldGen.MB(), gen.LitMat, gen.GlowMat, false);
            var mr = c.deco.GetComponent<MeshRenderer>();
            if (mr != null) mr.shadowCastingMode = ShadowCastingMode.Off;
        }

        /// <summary>
        /// Builds 1 to 3 stalks spaced 0.6 apart along x. Each stalk has 0.9-unit segments,
        /// alternating leaves and a yellow float on top.
        /// </summary>
        void Kelp(WorldGen.MB m, Vector3 p, uint h, float depth)
        {
            int stalks = 1 + (int)(h % 3u);
            Color dark = VoxelFactory.Hex("3f8a3a");
            Color light = VoxelFactory.Hex("6ab84a");
            for (int s = 0; s < stalks; s++)
            {
                // Hash bit s+3 pushes the stalk ±0.3 along z, so stalks in one clump don't line
                // up.
                Vector3 root = p + new Vector3((s - 1) * 0.6f, 0f, ((h >> (s + 3)) & 1u) == 0u ? 0.3f : -0.3f);
                // The hash asks for 4–10 segments, but the cap of depth×0.55 keeps kelp at roughly
                // half the water depth, never fewer than 4. At depth 12 the cap is 6, so a request
                // of 9 gives 6 segments, 5.4 units tall.
                int segs = Mathf.Clamp(4 + (int)((h >> (s * 3)) % 7u), 4, Mathf.Max(4, (int)(depth * 0.55f)));
                for (int g = 0; g < segs; g++)
                {
                    float t = (float)g / segs;
                    // The colour runs from dark at the root to light at the tip, and the value
                    // passed to Sway rises from 0.15 at the base toward 1 at the top.
                    Color col = Sway(Color.Lerp(dark, light, t), 0.15f + t * 0.85f);
                    Box(m, root + Vector3.up * (g * 0.9f + 0.45f), new Vector3(0.22f, 0.92f, 0.22f), col, false);
                    // Odd segments carry a leaf: g mod 4 equal to 1 puts it on +x, and 3 puts it
                    // on −x.
                    if (g % 2 == 1) // folha alternando de lado
                        Box(m, root + Vector3.up * (g * 0.9f + 0.4f) + new Vector3(0.28f * (g % 4 == 1 ? 1 : -1), 0f, 0f), new Vector3(0.45f, 0.18f, 0.14f), Sway(light, 0.2f + t * 0.8f), false);
                }
                Box(m, root + Vector3.up * (segs * 0.9f + 0.1f), new Vector3(0.24f, 0.24f, 0.24f), Sway(VoxelFactory.Hex("c8c040"), 1f), false); // boia no topo
            }
        }

        /// <summary>
        /// Picks one of three shapes from h mod 3. When glow is set, only the branch tips and the
        /// fan's top bead use the glowing material.
        /// </summary>
        void Coral(WorldGen.MB m, Vector3 p, uint h, Color col, bool glow)
        {
            int kind = (int)(h % 3u);
            Color dark = Color.Lerp(col, Color.black, 0.3f);
            if (kind == 0) // galhos
            {
                Box(m, p + Vector3.up * 0.4f, new Vector3(0.3f, 0.8f, 0.3f), dark, false);
                for (int i = 0; i < 4; i++)
                {
                    // 1.57 is roughly a quarter turn, so the four arms spread around the trunk.
                    // The extra h mod 7 radians turns the whole crown per coral.
                    float ang = i * 1.57f + (float)(h % 7u);
                    var dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                    // Each arm is tilted 30° around the horizontal axis perpendicular to its
                    // direction, so it leans away from the trunk.
                    RBox(m, p + Vector3.up * (0.8f + i * 0.12f) + dir * 0.3f, new Vector3(0.18f, 0.9f, 0.18f), Quaternion.AngleAxis(30f, Vector3.Cross(Vector3.up, dir)), col, false);
                    Box(m, p + Vector3.up * (1.25f + i * 0.12f) + dir * 0.55f, new Vector3(0.24f, 0.24f, 0.24f), Color.Lerp(col, Color.white, 0.35f), glow);
                }
                return;
            }
            if (kind == 1) // cérebro
            {
                // A brain coral is a wide base, a lighter cap and three dark grooves on its +z
                // face.
                Box(m, p + Vector3.up * 0.35f, new Vector3(1.2f, 0.7f, 1f), col, false);
                Box(m, p + Vector3.up * 0.75f, new Vector3(0.8f, 0.2f, 0.7f), Color.Lerp(col, Color.white, 0.2f), false);
                for (int i = 0; i < 3; i++)
                    Box(m, p + new Vector3(-0.35f + i * 0.35f, 0.72f, 0.51f), new Vector3(0.08f, 0.5f, 0.02f), dark, false);
                return;
            }
            // leque
            for (int row = 0; row < 5; row++)
                for (int i = 0; i <= row % 3 + 1; i++)
                    Box(m, p + new Vector3((i - 1) * 0.28f + row % 2 * 0.14f, 0.3f + row * 0.28f, 0f), new Vector3(0.26f, 0.26f, 0.06f), Sway(row > 2 ? Color.Lerp(col, Color.white, 0.2f) : col, row * 0.12f), false);
            // Fan rows hold 2, 3, 4, 2 and 3 tiles (row mod 3 plus 2). Odd rows shift half a tile
            // for a staggered edge, and this thin stalk sits underneath.
            Box(m, p + Vector3.up * 0.15f, new Vector3(0.12f, 0.3f, 0.12f), dark, false);
            // The bead sits above the top row, which is centred at 1.42.
            if (glow) Box(m, p + new Vector3(0f, 1.75f, 0f), new Vector3(0.16f, 0.16f, 0.16f), Color.Lerp(col, Color.white, 0.5f), true);
        }

        void SeaRock(WorldGen.MB m, Vector3 p, uint h)
        {
            // The scale s runs from 0.9 to 2.3 in steps of 0.35, and every part of the rock
            // follows it.
            float s = 0.9f + (float)(h % 5u) * 0.35f;
            Color rock = VoxelFactory.Hex("5a6874");
            Color rockLight = VoxelFactory.Hex("707e8a");
            // The two blocks get separate yaws below 90° from different hash bits, so the upper
            // block sits crooked on the lower one.
            RBox(m, p + Vector3.up * s * 0.35f, new Vector3(s * 1.3f, s * 0.8f, s), Quaternion.Euler(0f, (float)(h % 90u), 0f), rock, false);
            RBox(m, p + Vector3.up * s * 0.75f + new Vector3(0.2f, 0f, 0.1f), new Vector3(s * 0.8f, s * 0.45f, s * 0.7f), Quaternion.Euler(0f, (float)((h >> 4) % 90u), 0f), rockLight, false);
            Box(m, p + Vector3.up * (s * 1f), new Vector3(s * 0.6f, 0.08f, s * 0.5f), VoxelFactory.Hex("4f8a5a"), false); // musgo
            // Hash bit 3 adds a starfish to about half of the rocks.
            if ((h & 8u) != 0u)
                Box(m, p + new Vector3(s * 0.45f, s * 0.2f, s * 0.4f), new Vector3(0.2f, 0.2f, 0.2f), VoxelFactory.Hex("ff7a5a"), false); // estrela-do-mar
        }

        void Seagrass(WorldGen.MB m, Vector3 p, uint h)
        {
            Color dark = VoxelFactory.Hex("5aa850");
            Color light = VoxelFactory.Hex("8ad070");
            // 3 to 6 blades. The 2.4-radian step and the radii of 0.2, 0.4 and 0.6 scatter them
            // around the spot.
            int blades = 3 + (int)(h % 4u);
            for (int i = 0; i < blades; i++)
            {
                float ang = i * 2.4f + (float)(h % 11u);
                float r = 0.2f + i % 3 * 0.2f;
                float tall = 0.5f + (float)((h >> i) % 5u) * 0.18f;
                // The box is centred at half its height, so each blade, 0.5 to 1.22 tall, stands
                // on the sand.
                Box(m, p + new Vector3(Mathf.Cos(ang) * r, tall * 0.5f, Mathf.Sin(ang) * r), new Vector3(0.08f, tall, 0.08f), Sway(i % 2 == 0 ? dark : light, 0.6f), false);
            }
        }

        void Anemone(WorldGen.MB m, Vector3 p, uint h)
        {
            // The body is a darkened copy of one of four colours, and its eight tentacles end in
            // glowing beads.
            Color col = VoxelFactory.Hex(new[] { "ff5a8a", "b46bff", "63e6ff", "ffd34d" }[(int)(h % 4u)]);
            Box(m, p + Vector3.up * 0.2f, new Vector3(0.5f, 0.4f, 0.5f), Color.Lerp(col, Color.black, 0.35f), false);
            for (int i = 0; i < 8; i++)
            {
                float ang = i / 8f * Mathf.PI * 2f;
                Box(m, p + new Vector3(Mathf.Cos(ang) * 0.2f, 0.62f, Mathf.Sin(ang) * 0.2f), new Vector3(0.07f, 0.45f, 0.07f), Sway(col, 0.7f), false);
                Box(m, p + new Vector3(Mathf.Cos(ang) * 0.22f, 0.88f, Mathf.Sin(ang) * 0.22f), new Vector3(0.1f, 0.1f, 0.1f), Color.Lerp(col, Color.white, 0.5f), true);
            }
        }

        void Shells(WorldGen.MB m, Vector3 p, uint h)
        {
            Color col = VoxelFactory.Hex((h & 1u) == 0u ? "ff7a3a" : "ff5a8a");
            Box(m, p + Vector3.up * 0.04f, new Vector3(0.22f, 0.08f, 0.22f), col, false);
            for (int i = 0; i < 5; i++) // braços da estrela
            {
                float ang = i / 5f * Mathf.PI * 2f + (float)(h % 5u);
                // A yaw of 90° minus the arm angle turns the arm's long z side outward. For an arm
                // at 0 rad the yaw is 90°, so its length lies along +x.
                RBox(m, p + new Vector3(Mathf.Cos(ang) * 0.2f, 0.04f, Mathf.Sin(ang) * 0.2f), new Vector3(0.1f, 0.06f, 0.26f), Quaternion.Euler(0f, -ang * Mathf.Rad2Deg + 90f, 0f), col, false);
            }
            // A pale shell lies beside the starfish, 0.7 units away on x.
            Box(m, p + new Vector3(0.7f, 0.08f, 0.3f), new Vector3(0.3f, 0.16f, 0.24f), VoxelFactory.Hex("f4e8d8"), false);
            Box(m, p + new Vector3(0.7f, 0.17f, 0.3f), new Vector3(0.2f, 0.04f, 0.16f), VoxelFactory.Hex("e8b8a8"), false);
        }

        void Urchin(WorldGen.MB m, Vector3 p, uint h)
        {
            Color body = VoxelFactory.Hex("3a2a5a");
            Box(m, p + Vector3.up * 0.2f, new Vector3(0.4f, 0.4f, 0.4f), body, false);
            for (int i = 0; i < 6; i++)
            {
                // Six spine directions come from fixed Euler angles rather than the hash, so every
                // urchin has the same spines.
                Vector3 dir = Quaternion.Euler(i * 60f, i * 37f, 0f) * Vector3.up;
                // Spines that point clearly downward are mirrored upward, keeping them out of the
                // sand.
                if (dir.y < -0.2f) dir = -dir;
                RBox(m, p + Vector3.up * 0.2f + dir * 0.3f, new Vector3(0.04f, 0.4f, 0.04f), Quaternion.FromToRotation(Vector3.up, dir), VoxelFactory.Hex("6a4a8a"), false);
            }
        }

        void Shipwreck(WorldGen.MB m, Vector3 p, uint h)
        {
            Color hull = VoxelFactory.Hex("4a3a2e");
            Color plank = VoxelFactory.Hex("5f4a38");
            Color moss = VoxelFactory.Hex("4f7a4a");
            // Random yaw plus an 18° roll makes the hull lie on its side. L maps hull-local points
            // through the same rotation, so the boxes stay attached to one another.
            Quaternion rot = Quaternion.Euler(0f, (float)(h % 360u), 18f); // casco tombado
            Vector3 L(float x, float y, float z) => p + rot * new Vector3(x, y, z);

            RBox(m, L(0f, 0.8f, 0f), new Vector3(3.6f, 1.6f, 11f), rot, hull, false);
            RBox(m, L(0f, 2f, -1f), new Vector3(4.6f, 1.2f, 8f), rot, plank, false);
            RBox(m, L(0f, 2.65f, -1f), new Vector3(4.4f, 0.1f, 7.6f), rot, VoxelFactory.Hex("6a5440"), false);
            for (int i = 0; i < 4; i++) // costelas expostas
                RBox(m, L(2.35f, 1.6f, 1.5f + i * 0.8f), new Vector3(0.15f, 1.6f, 0.2f), rot, hull, false);
            RBox(m, L(0f, 3.2f, -4.2f), new Vector3(4.2f, 2f, 2.4f), rot, plank, false);
            Quaternion mastRot = rot * Quaternion.Euler(80f, 25f, 0f); // mastro caído
            // The mast gets an extra 80° pitch on top of the hull rotation, so it lies nearly flat
            // across the deck.
            RBox(m, L(1.5f, 3f, 4.5f), new Vector3(0.35f, 0.35f, 9f), mastRot, hull, false);
            RBox(m, L(-1.2f, 2.9f, 1.5f), new Vector3(2.2f, 0.06f, 1.6f), rot * Quaternion.Euler(0f, 20f, 10f), VoxelFactory.Hex("b8b0a0"), false); // vela rasgada
            for (int i = 0; i < 6; i++)
                Box(m, L(-1.8f + i * 0.7f, 2.8f, -3f + i % 3), new Vector3(0.12f, 0.6f + i % 3 * 0.3f, 0.12f), Sway(moss, 0.8f), false);
            // The glowing lantern sits on top of the stern cabin box.
            Box(m, L(0f, 4.4f, -4.2f), new Vector3(0.3f, 0.36f, 0.3f), VoxelFactory.Hex("8af0d0"), true); // lanterna
        }

        void SunkenRuins(WorldGen.MB m, Vector3 p, uint h)
        {
            Color stone = VoxelFactory.Hex("b8c8c8");
            Color stoneDark = VoxelFactory.Hex("9aaab0");
            Color moss = VoxelFactory.Hex("4f8a5a");
            // Only the yaw varies. The ruin stays level, unlike the wreck.
            Quaternion rot = Quaternion.Euler(0f, (float)(h % 90u), 0f);
            Vector3 L(float x, float y, float z) => p + rot * new Vector3(x, y, z);

            RBox(m, L(0f, 0.2f, 0f), new Vector3(9f, 0.4f, 7f), rot, stoneDark, false);
            for (int i = 0; i < 4; i++) // colunas, algumas quebradas
            {
                float x = -3f + i * 2f;
                // Each of the four columns, at x = −3, −1, 1 and 3, is separately hashed. About
                // one in three is a 1.2-tall stump, and the rest are 4.2 tall.
                float tall = BedHash((int)h, i, 5) % 3u == 0u ? 1.2f : 4.2f;
                RBox(m, L(x, 0.4f + tall / 2f, -2.6f), new Vector3(0.8f, tall, 0.8f), rot, stone, false);
                RBox(m, L(x, 0.5f + tall, -2.6f), new Vector3(1f, 0.2f, 1f), rot, stoneDark, false);
                Box(m, L(x + 0.42f, 0.4f + tall * 0.5f, -2.2f), new Vector3(0.1f, tall * 0.7f, 0.1f), Sway(moss, 0.5f), false);
            }
            // A fixed-height lintel spans x −3.3 to 1.3, above the first three columns.
            RBox(m, L(-1f, 4.9f, -2.6f), new Vector3(4.6f, 0.6f, 1f), rot, stone, false);
            RBox(m, L(2.5f, 0.9f, 2f), new Vector3(1f, 1f, 2.8f), rot * Quaternion.Euler(0f, 0f, 80f), stone, false);
            RBox(m, L(2.5f, 1.2f, 3.6f), new Vector3(0.8f, 0.8f, 0.8f), rot, stoneDark, false);
            // The slab just above is smaller (0.9 against 1.4), so only a glowing border of the
            // rune shows.
            Box(m, L(0f, 0.44f, 0.5f), new Vector3(1.4f, 0.04f, 1.4f), VoxelFactory.Hex("63e6ff"), true); // runa brilhante no piso
            Box(m, L(0f, 0.45f, 0.5f), new Vector3(0.9f, 0.05f, 0.9f), stoneDark, false);
        }

        void Vent(WorldGen.MB m, BedChunk c, Vector3 p, uint h)
        {
            Color rock = VoxelFactory.Hex("2a2a34");
            for (int i = 0; i < 3; i++)
                RBox(m, p + new Vector3((i - 1) * 0.9f, 0.6f + i * 0.2f, i % 2 * 0.6f), new Vector3(0.9f, 1.4f + i * 0.5f, 0.9f), Quaternion.Euler(0f, i * 23f, 0f), rock, false);
            Box(m, p + new Vector3(0f, 1.8f, 0.3f), new Vector3(0.4f, 0.08f, 0.4f), VoxelFactory.Hex("ff9a3c"), true);
            // The bubble emitter is its own object under diveRoot, not part of the reef mesh.
            // Adding it to c.extras ties it to this chunk.
            var bubbles = new GameObject("Bolhas");
            bubbles.transform.SetParent(diveRoot, false);
            bubbles.transform.position = p + new Vector3(0f, 1.9f, 0.3f);
            bubbles.AddComponent<BubbleVent>();
            c.extras.Add(bubbles);
        }

        void SeaChest(BedChunk c, Vector3 p, int kind)
        {
            Transform lid;
            // Each chunk has at most one treasure, and kind is 0 or 1. key×7+kind therefore gives
            // one persistent id per chunk and kind, which is checked against lootedBed.
            long id = c.key * 7L + kind;
            bool looted = lootedBed.Contains(id);
            Transform bt = VoxelFactory.Pivot(diveRoot, p, kind == 0 ? "BauSubmerso" : "Ostra");
            // The yaw comes from chunk coordinates, not the hash, so a chest faces the same way
            // every time its chunk is rebuilt.
            bt.rotation = Quaternion.Euler(0f, (float)((c.cx * 31 + c.cz * 17) % 360), 0f);
            if (kind == 0)
            {
                // BuildFancyChest supplies the lid pivot through out lid. Later code needs lid in
                // both branches.
                BuildFancyChest(bt, Vector3.zero, 1.25f, 1, looted, out lid);
                VoxelFactory.Cube(bt, new Vector3(1.03f, 0.55f, 0.2f), new Vector3(0.06f, 0.36f, 0.4f), VoxelFactory.Hex("4f7a4a"), false, false, true, "v"); // musgo na lateral
            }
            else
            {
                VoxelFactory.Cube(bt, new Vector3(0f, 0.25f, 0f), new Vector3(1.6f, 0.5f, 1.3f), VoxelFactory.Hex("8a8aa0"), false, false, true, "v");
                VoxelFactory.Cube(bt, new Vector3(0f, 0.52f, 0f), new Vector3(1.3f, 0.06f, 1f), VoxelFactory.Hex("f0d8e8"), false, false, true, "v");
                // The lid pivot sits on the back edge, and the shell is offset +0.6 inside it.
                // Rotating the pivot by −70° on x therefore opens it like a hinge.
                lid = VoxelFactory.Pivot(bt, new Vector3(0f, 0.5f, -0.6f), "Tampa");
                VoxelFactory.Cube(lid, new Vector3(0f, 0.2f, 0.6f), new Vector3(1.6f, 0.4f, 1.3f), VoxelFactory.Hex("9a9ab0"), false, false, true, "v");
                for (int i = 0; i < 4; i++) // sulcos da concha
                    VoxelFactory.Cube(lid, new Vector3(-0.6f + i * 0.4f, 0.41f, 0.6f), new Vector3(0.1f, 0.04f, 1.2f), VoxelFactory.Hex("7a7a90"), false, false, true, "v");
                VoxelFactory.Cube(bt, new Vector3(0f, 0.65f, 0.05f), new Vector3(0.3f, 0.3f, 0.3f), VoxelFactory.Hex("fff8f0"), true, false, true, "Perola");
            }
            // An opened treasure is rebuilt already open and gets no interactable or glow.
            if (looted) lid.localRotation = Quaternion.Euler(-70f, 0f, 0f);
            c.extras.Add(((Component)bt).gameObject);
            if (looted) return;
            // The chest reuses its own effect child if the path exists. The oyster instead gets a
            // tall light beam, made only while it is unopened.
            GameObject glow = kind == 0 ? bt.Find("FancyChest/ChestFx")?.gameObject : null;
            if (kind != 0) glow = VoxelFactory.Cube(bt, new Vector3(0f, 1.2f, 0f), new Vector3(0.12f, 1.6f, 0.12f), VoxelFactory.Hex("ffe8f8"), true, false, false, "v");
            var it = new Interactable
            {
                pos = p, radius = 2.6f,
                prompt = kind == 0 ? "Abrir o baú submerso" : "Abrir a ostra gigante"
            };
            it.use = () =>
            {
                // Re-checking lootedBed stops a second use from paying twice.
                if (lootedBed.Contains(id)) return;
                lootedBed.Add(id);
                lid.localRotation = Quaternion.Euler(-70f, 0f, 0f);
                if (glow != null)
                {
                    // The chest effect belongs to the chest's hierarchy, so it is hidden. The
                    // oyster beam was made just for the prompt, so it is destroyed.
                    if (kind == 0) glow.SetActive(false); else Object.Destroy(glow);
                }
                // The interactable is taken out of both the global list and the chunk's list,
                // matching how it was added.
                interactables.Remove(it); c.its.Remove(it);
                OpenSeaChest(p, kind);
            };
            interactables.Add(it); c.its.Add(it);
        }

        void OpenSeaChest(Vector3 p, int kind)
        {
            // Reward level is at least 5. Gold is 90+10×lvl for a chest and 60+6×lvl for an
            // oyster: at level 5 that is 140 and 90, and at level 12 it is 210 and 132.
            int lvl = Mathf.Max(Save.level, 5);
            int gold = (kind == 0 ? 90 : 60) + lvl * (kind == 0 ? 10 : 6);
            Save.gold += gold;
            Fx.Text("+" + gold + " Ygras", p + Vector3.up * 2.2f, Gui.Accent, 1f, 1.8f);
            if (kind == 1)
            {
                // Oysters add 1 or 2 of material 15, since rng.Next(2) is 0 or 1.
                Save.mats[15] += 1 + rng.Next(2);
                Fx.Text("Pérola do Abismo!", p + Vector3.up * 2.9f, VoxelFactory.Hex("ffe8f8"), 1f, 2f);
            }
            int[] matPool = { 11, 9, 10, 14, 15, 5, 6 };
            int mat = matPool[rng.Next(matPool.Length)];
            // 2 to 5 units of one material drawn from the pool.
            int count = 2 + rng.Next(4);
            Save.mats[mat] += count;
            GainPop(mat, count);
            // Chests always give an item, and oysters do 40% of the time. The rarity roll uses
            // lvl+2, and a chest upgrades Common to Rare.
            if (kind == 0 || rng.NextDouble() < 0.4)
            {
                Rarity rar = ItemGen.RollRarity(rng, lvl + 2, kind == 0, true, false);
                if (kind == 0 && rar == Rarity.Common) rar = Rarity.Rare; // baú garante ao menos raro
                // 70% equipment, otherwise a rune with no element.
                GiveItem(rng.NextDouble() < 0.7 ? ItemGen.Equipment(rng, lvl, rar, null, false, false) : ItemGen.Rune(rng, lvl, rar, Element.None), p, false);
            }
            // The celebration sparks are emitted inside the NetSync.Local scope.
            using (NetSync.Scope net = NetSync.Local())
            {
                for (int i = 0; i < 30; i++)
                    Fx.Mote(p + Vector3.up * 0.6f + Random.insideUnitSphere * 0.4f, Vector3.up * Random.Range(1.5f, 3.5f) + Random.insideUnitSphere,
                        new Color(1f, 0.95f, 0.7f), new Color(0.8f, 1f, 1f, 0f), Random.Range(0.06f, 0.14f), Random.Range(1.2f, 2f), -1f);
            }
            Sfx.Play(Snd.Coin, 0.8f, 1f, 0f);
            Sfx.Play(Snd.Loot, 0.6f, 1.1f, 0f);
            // Saving right away persists the new lootedBed entry together with the gold and items.
            WorldSave.Save();
        }

        /// <summary>
        /// Recomputes the floor colours of the beds in the 3×3 chunk block around the player,
        /// always starting from baseCol, so brightening never builds up between frames.
        /// </summary>
        void UpdateCaustics(Vector3 pp, float t)
        {
            float night = Background.I != null ? Background.I.Night : 0f;
            // Full night cuts the highlight strength to 15%. The 0.82 base factor below is
            // unaffected.
            float dayK = 1f - night * 0.85f;
            int pcx = Mathf.FloorToInt(pp.x / 48f), pcz = Mathf.FloorToInt(pp.z / 48f);
            foreach (var b in beds.Values)
            {
                // só os chunks vizinhos ao jogador
                if (Mathf.Abs(b.cx - pcx) > 1 || Mathf.Abs(b.cz - pcz) > 1 || b.mesh == null) continue;
                for (int i = 0; i < b.v.Length; i++)
                {
                    Vector3 v = b.v[i];
                    // Three travelling sines sum to a value in [−3, 3]. The bright lines form
                    // where the sum crosses zero.
                    float wave = Mathf.Sin(v.x * 0.55f + t * 1.25f) + Mathf.Sin(v.z * 0.5f - t * 1.05f) + Mathf.Sin((v.x - v.z) * 0.35f + t * 0.8f);
                    float ring = 1f - Mathf.Abs(wave) / 3f;
                    // Raising to the fourth power turns the broad band into thin lines: ring 0.9
                    // becomes 0.66, and 0.5 becomes 0.06.
                    ring = ring * ring * ring * ring;
                    // The effect fades with depth: full at y 0, half at −13, none at −26 and
                    // below.
                    float depthK = Mathf.Clamp01((v.y + 26f) / 26f) * dayK;
                    // k runs from 0.82, which darkens the base by 18%, up to 1.37. A base red of
                    // 200 under a full highlight gives 274, capped at 255.
                    float k = 0.82f + ring * 0.55f * depthK;
                    Color32 bc = b.baseCol[i];
                    // Blue gets an extra boost of up to 8% on the lines, tinting them toward cyan.
                    // Alpha is always set to 255.
                    b.col[i] = new Color32((byte)Mathf.Min(255f, bc.r * k), (byte)Mathf.Min(255f, bc.g * k), (byte)Mathf.Min(255f, bc.b * (k + ring * 0.08f)), 255);
                }
                // The full colour array is sent to the mesh once per bed on every call.
                b.mesh.colors32 = b.col;
            }
        }
    }
}
