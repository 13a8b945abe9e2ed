/*
 * Builds small decorative props (flowers, grasses, mushrooms, rocks, logs, crystals and corrupted
 * ground) entirely from Cube calls, each passing a position, three sizes, a colour and optional
 * castShadow and collide flags. Tile helpers take integer tile coordinates x and z plus a ground
 * height g, and derive every count, offset, height and colour pick from Hash and H01 calls on
 * those coordinates, each roll with its own third argument. Point helpers take a float centre and
 * a scale s, some also taking x and z only for their rolls. These methods keep no state between
 * calls. IslandJungle maps one roll onto several of these builders, and FlowerPatch hands each
 * bloom to FlowerOne.
 */
namespace SelvaNex
{
    using Unity.Collections;
    using Unity.Netcode;
    using Unity.Services.Authentication;
    using Unity.Services.Core;
    using Unity.Services.Leaderboards;
    using Unity.Services.Leaderboards.Models;
    using Unity.Services.Multiplayer;
    using UnityEngine;
    using UnityEngine.InputSystem;

    public partial class WorldGen
    {
        /// <summary>
        /// Draws one bloom of the given kind at (fx, fz) on ground g; x, z and k serve only as the
        /// roll key for the stem height, so each bloom in a patch gets its own height. Stem widths
        /// stay fixed while most bloom sizes multiply by sc.
        /// </summary>
        void FlowerOne(float fx, float g, float fz, int kind, Color petal, Color center, float sc, int x, int z, int k)
        {
            // Height example: with sc = 1 and an H01 value of 0.5, h = (0.32 + 0.11) * 1 = 0.43;
            // the sunflower case later raises that to about 0.82.
            var stem = C("3e6a40"); float h = (0.32f + H01(x, z, 500 + k) * 0.22f) * sc;
            // Kinds 0 to 4 have their own shapes; 5 and any other value fall to the default poppy.
            switch (kind)
            {
                case 0: // Tulip - one tapering bloom, upturned petals
                    Cube(fx, g, fz, 0.04f, h, 0.04f, Sw(stem, 0.6f), castShadow: false, collide: false);
                    // The leaf sits a third of the way up the stem, shifted sideways so it sticks
                    // out from one side.
                    Cube(fx + 0.05f, g + h * 0.35f, fz, 0.1f, 0.025f, 0.05f, Sw(stem, 0.6f), castShadow: false, collide: false);
                    // Two flat bars crossed at right angles form the four-pointed petal spread,
                    // with the centre cube set slightly higher so it shows on top.
                    Cube(fx, g + h, fz, 0.26f * sc, 0.035f, 0.09f * sc, Sw(petal, 0.8f), castShadow: false, collide: false);
                    Cube(fx, g + h, fz, 0.09f * sc, 0.035f, 0.26f * sc, Sw(petal, 0.8f), castShadow: false, collide: false);
                    Cube(fx, g + h + 0.02f, fz, 0.08f * sc, 0.04f, 0.08f * sc, Sw(center, 0.8f), castShadow: false, collide: false);
                    break;
                case 1: // Rose - a petalled bud with a leaf
                    Cube(fx, g, fz, 0.045f, h, 0.045f, Sw(stem, 0.6f), castShadow: false, collide: false);
                    // A half-height leaf beside the stem, lightened slightly so it reads apart
                    // from the stem.
                    Cube(fx - 0.05f, g, fz, 0.06f, h * 0.55f, 0.03f, Sw(Color.Lerp(stem, Color.white, 0.1f), 0.5f), castShadow: false, collide: false);
                    // The darker base block is the bud's core; the four side slabs, placed 0.05 *
                    // sc out on each side, wrap it as petals.
                    Cube(fx, g + h, fz, 0.14f * sc, 0.06f, 0.14f * sc, Sw(Color.Lerp(petal, Color.black, 0.2f), 0.8f), castShadow: false, collide: false);
                    Cube(fx - 0.05f * sc, g + h + 0.05f, fz, 0.04f * sc, 0.13f * sc, 0.13f * sc, Sw(petal, 0.85f), castShadow: false, collide: false);
                    Cube(fx + 0.05f * sc, g + h + 0.05f, fz, 0.04f * sc, 0.13f * sc, 0.13f * sc, Sw(petal, 0.85f), castShadow: false, collide: false);
                    Cube(fx, g + h + 0.05f, fz - 0.05f * sc, 0.1f * sc, 0.15f * sc, 0.04f * sc, Sw(Color.Lerp(petal, Color.white, 0.15f), 0.85f), castShadow: false, collide: false);
                    Cube(fx, g + h + 0.05f, fz + 0.05f * sc, 0.1f * sc, 0.15f * sc, 0.04f * sc, Sw(Color.Lerp(petal, Color.white, 0.15f), 0.85f), castShadow: false, collide: false);
                    break;
                case 2: // Snowdrop - drooping white bell
                    Cube(fx, g, fz, 0.04f, h, 0.04f, Sw(stem, 0.6f), castShadow: false, collide: false);
                    // A horizontal arm runs out to one side, and the bell hangs below its end (0.1
                    // under the stem top), giving the drooping look.
                    Cube(fx + 0.06f, g + h, fz, 0.14f, 0.035f, 0.035f, Sw(stem, 0.75f), castShadow: false, collide: false);
                    Cube(fx + 0.12f, g + h - 0.1f, fz, 0.09f * sc, 0.1f * sc, 0.09f * sc, Sw(petal, 0.85f), castShadow: false, collide: false);
                    Cube(fx + 0.12f, g + h - 0.13f, fz, 0.12f * sc, 0.035f, 0.12f * sc, Sw(Color.Lerp(petal, Color.white, 0.2f), 0.85f), castShadow: false, collide: false);
                    // A second, smaller bud partway down the stem, offset on the other side.
                    Cube(fx - 0.02f, g + h * 0.7f, fz + 0.05f, 0.07f * sc, 0.08f * sc, 0.07f * sc, Sw(petal, 0.7f), castShadow: false, collide: false);
                    break;
                case 3: // Lily-of-the-valley - spire of little bells
                    // The spire's stem is 10% taller than h, so the top bell at h * 0.7 + 0.21 *
                    // sc still sits near the tip.
                    Cube(fx, g, fz, 0.035f, h * 1.1f, 0.035f, Sw(stem, 0.6f), castShadow: false, collide: false);
                    // Four bells climb the stem in 0.07 * sc steps, swaying by ±0.015 on alternate
                    // steps. Each is 12% narrower than the first per step (widths 1, 0.88, 0.76,
                    // 0.64 of 0.07 * sc) and 8% closer to white.
                    for (int j = 0; j < 4; j++)
                        Cube(fx + (j % 2 == 0 ? 0.015f : -0.015f), g + h * 0.7f + j * 0.07f * sc, fz, 0.07f * sc * (1f - j * 0.12f), 0.06f * sc, 0.07f * sc * (1f - j * 0.12f), Sw(Color.Lerp(petal, Color.white, j * 0.08f), 0.85f), castShadow: false, collide: false);
                    break;
                case 4: // Sunflower - tall stem and a broad disc
                    // Raising h before any cube is placed makes the stem, both leaves and the disc
                    // all use the taller height.
                    h *= 1.9f;
                    Cube(fx, g, fz, 0.06f, h, 0.06f, Sw(stem, 0.5f), castShadow: false, collide: false);
                    Cube(fx + 0.09f, g + h * 0.45f, fz, 0.16f, 0.03f, 0.1f, Sw(stem, 0.55f), castShadow: false, collide: false);
                    Cube(fx - 0.09f, g + h * 0.65f, fz, 0.16f, 0.03f, 0.1f, Sw(stem, 0.6f), castShadow: false, collide: false);
                    // Disc and centre are thin in z and wide in x and y, so the head faces along
                    // z, with the centre pushed slightly forward so it is not hidden inside the
                    // disc.
                    Cube(fx, g + h, fz + 0.02f, 0.36f * sc, 0.36f * sc, 0.04f, Sw(petal, 0.8f), castShadow: false, collide: false);
                    Cube(fx, g + h + 0.1f * sc, fz + 0.035f, 0.17f * sc, 0.17f * sc, 0.04f, Sw(center, 0.8f), castShadow: false, collide: false);
                    break;
                default: // Poppy - full wide petals above ruffled base leaves
                    Cube(fx, g, fz, 0.04f, h, 0.04f, Sw(stem, 0.6f), castShadow: false, collide: false);
                    Cube(fx + 0.05f, g + h * 0.5f, fz, 0.09f, 0.03f, 0.06f, Sw(stem, 0.6f), castShadow: false, collide: false);
                    // Three stacked layers shrink from 0.17 to 0.12 to 0.06 * sc and lighten
                    // upward, giving the ruffled cup.
                    Cube(fx, g + h, fz, 0.17f * sc, 0.08f * sc, 0.17f * sc, Sw(Color.Lerp(petal, Color.black, 0.15f), 0.8f), castShadow: false, collide: false);
                    Cube(fx, g + h + 0.07f * sc, fz, 0.12f * sc, 0.07f * sc, 0.12f * sc, Sw(petal, 0.85f), castShadow: false, collide: false);
                    Cube(fx, g + h + 0.13f * sc, fz, 0.06f * sc, 0.04f, 0.06f * sc, Sw(Color.Lerp(petal, Color.white, 0.25f), 0.85f), castShadow: false, collide: false);
                    break;
            }
        }

        // Six flower kinds, 1-3 blooms per patch.
        void FlowerPatch(int x, int z, float g, string[] petals, int kinds = 6, float sc = 1f)
        {
            // n is 1 to 3 blooms. Every bloom in the patch shares one kind t, taken modulo kinds,
            // so kinds must be at least 1. Values below 6 restrict which kinds appear, and values
            // above 6 add rolls that fall to the poppy default.
            int n = 1 + (int)(Hash(x, z, 480) % 3u), t = (int)(Hash(x, z, 481) % (uint)kinds);
            for (int k = 0; k < n; k++)
            {
                // Each bloom lands 0.2 to 0.8 into the tile when H01 stays within 0 to 1; k shifts
                // the third argument so blooms get separate positions.
                float fx = x + 0.2f + H01(x, z, 482 + k) * 0.6f, fz = z + 0.2f + H01(x, z, 486 + k) * 0.6f;
                // Petal colour is rolled per bloom from the palette, so a patch of one kind can
                // mix colours; the modulo means petals must hold at least one entry.
                Color petal = C(petals[(int)(Hash(x, z, 490 + k) % (uint)petals.Length)]);
                int kind = t; if (kind == 4 && petals.Length != 0) { petal = C("ffd23f"); } // sunflowers are always gold
                // Centre colour: kind 4 and kind 0 each get a fixed colour, and the rest use the
                // petal colour lerped 40% toward white.
                Color center = kind == 4 ? C("6a4020") : kind == 0 ? C("ffffff") : Color.Lerp(petal, Color.white, 0.4f);
                FlowerOne(fx, g, fz, kind, petal, center, sc, x, z, k);
            }
            // The pad is centred on the tile regardless of where the blooms landed.
            if (H01(x, z, 495) < 0.5f) Cube(x + 0.5f, g, z + 0.5f, 0.34f, 0.04f, 0.28f, Sw(C("ffffff"), 0.2f), castShadow: false, collide: false); // half the patches carry one soft pad
        }

        // Tapering wedge blades fanning from a shared root; about 12% of the tufts grow a tiny cloud
        void GrassBlades(int x, int z, float g, Color root, Color tip, float hMul = 1f)
        {
            // n is 3 to 5 blades.
            int n = 3 + (int)(Hash(x, z, 520) % 3u);
            for (int i = 0; i < n; i++)
            {
                // Third-argument offsets step by ten per roll, and n never exceeds five, so no two
                // rolls in this loop share one.
                float fx = x + 0.12f + H01(x, z, 521 + i) * 0.76f, fz = z + 0.12f + H01(x, z, 531 + i) * 0.76f;
                // Height example: hMul = 1 and an H01 value of 0.5 give h = 0.22 + 0.18 = 0.4.
                // Lean is centred on zero, so blades tip either way along x.
                float h = (0.22f + H01(x, z, 541 + i) * 0.36f) * hMul, lean = (H01(x, z, 551 + i) - 0.5f) * 0.12f;
                Color col = Color.Lerp(root, tip, H01(x, z, 561 + i));
                // Each blade is three segments whose heights (0.5, 0.3 and 0.22 of h) add up to
                // slightly more than h. They start at 0, 0.5h and 0.8h, so they overlap a little.
                // Each moves further by the lean, and the top one also moves along z, so the blade
                // bends as it narrows.
                Cube(fx, g, fz, 0.05f, h * 0.5f, 0.05f, Sw(Color.Lerp(col, Color.black, 0.15f), 0.3f), castShadow: false, collide: false);
                Cube(fx + lean * 0.5f, g + h * 0.5f, fz, 0.045f, h * 0.3f, 0.045f, Sw(col, 0.7f), castShadow: false, collide: false);
                Cube(fx + lean, g + h * 0.8f, fz + lean * 0.3f, 0.035f, h * 0.22f, 0.035f, Sw(Color.Lerp(col, Color.white, 0.18f)), castShadow: false, collide: false);
            }
            if (H01(x, z, 570) < 0.12f)
            {
                // The cloud is three low pads around the tile centre, tinted halfway from the root
                // colour.
                float cx2 = x + 0.5f, cz2 = z + 0.5f; Color cc = Color.Lerp(root, C("fff8ee"), 0.5f);
                Cube(cx2 - 0.06f, g, cz2, 0.11f, 0.04f, 0.11f, Sw(cc, 0.2f), castShadow: false, collide: false);
                Cube(cx2 + 0.06f, g, cz2, 0.11f, 0.04f, 0.11f, Sw(cc, 0.2f), castShadow: false, collide: false);
                Cube(cx2, g, cz2 + 0.09f, 0.11f, 0.04f, 0.11f, Sw(Color.Lerp(cc, Color.white, 0.1f), 0.2f), castShadow: false, collide: false);
            }
        }

        // Little rainbow blossoms, three per tile
        void Flowers(int x, int z, float g)
        {
            // Palette of five colours; each of the three cubes rolls an index modulo its length.
            string[] pal = { "ff5a6a", "ffd23f", "ffffff", "ff8fc0", "8a6bff" };
            for (int k = 0; k < 3; k++)
            {
                float fx = x + 0.2f + H01(x, z, 10 + k) * 0.6f, fz = z + 0.2f + H01(x, z, 20 + k) * 0.6f;
                // The hash is widened to ulong before the modulo; the index still falls in 0 to 4.
                Cube(fx, g, fz, 0.18f, 0.3f, 0.18f, C(pal[(int)((ulong)Hash(x, z, 30 + k) % (ulong)pal.Length)]), castShadow: false, collide: false);
            }
        }
        // Cactus columns on the desert dunes
        void Cactus(float x, float g, float z, float s)
        {
            // One colour for every part; only the trunk passes castShadow explicitly, and the arms
            // use Cube's defaults.
            Color c = C("6aa060");
            Cube(x, g, z, 0.6f, 2.4f * s, 0.6f, c, castShadow: true);
            // The right arm is a short horizontal stub out from the trunk plus an upright piece at
            // its end. The left arm is a single upright piece set higher, with no stub.
            Cube(x + 0.55f, g + 0.9f * s, z, 0.5f, 0.4f, 0.4f, c);
            Cube(x + 0.75f, g + 0.9f * s, z, 0.4f, 1.0f * s, 0.4f, c);
            Cube(x - 0.5f, g + 1.3f * s, z, 0.4f, 0.8f * s, 0.4f, c);
        }
        // Giant mushroom: wide pale stem, broad cap with a shallow rim
        void GiantMushroom(float x, float g, float z, float s, Color cap)
        {
            // Example with s = 1: stem 3 high and 0.85 wide, base flare 1.275 wide, cap 3.5 across
            // at height 3, top dome at 3.9.
            float stemH = 3f * s, stemR = 0.5f + 0.35f * s;
            Cube(x, g, z, stemR, stemH, stemR, C("d8cfe0"), castShadow: true);
            Cube(x, g, z, stemR * 1.5f, 0.6f * s, stemR * 1.5f, C("c8bed4"), castShadow: true);
            // A darker plate just under the cap's bottom edge serves as the gills. It has no
            // collider, so only the cap and the pieces above it block movement.
            Cube(x, g + stemH - 0.3f * s, z, 2.6f * s, 0.3f * s, 2.6f * s, Color.Lerp(cap, Color.black, 0.35f), castShadow: false, collide: false);
            Cube(x, g + stemH, z, 3.5f * s, 0.9f * s, 3.5f * s, cap, collide: true);
            Cube(x, g + stemH + 0.9f * s, z, 2.2f * s, 0.5f * s, 2.2f * s, Color.Lerp(cap, Color.white, 0.25f), collide: true);
            // Spots appear only on mushrooms with s above 1.2; smaller ones keep a plain cap.
            if (s > 1.2f)
                for (int a = 0; a < 5; a++)
                {
                    // Five spots sit evenly around a ring of radius 1.2 * s on the top surface,
                    // and adding s to the angle rotates the ring differently for each size.
                    float ang = a / 5f * Mathf.PI * 2f + s;
                    Cube(x + Mathf.Cos(ang) * 1.2f * s, g + stemH + 0.9f * s, z + Mathf.Sin(ang) * 1.2f * s, 0.5f * s, 0.12f, 0.5f * s, Color.Lerp(cap, Color.white, 0.6f), collide: true);
                }
        }
        // Corruption in the Forest of Magick: an oily creeping patch... or much worse.
        void CorruptTrace(int x, int z, float g)
        {
            float fx = x + 0.5f, fz = z + 0.5f;
            Color tar = C("321046"), purple = C("6e3ac8"), vein = C("7a3aff"), pit = C("1e1428"), dJ = C("2e2434");
            // r = seed % 10 picks the variant: residues 0 to 5 give spore balls, 6 to 8 the shoot,
            // and 9 the plinth. Other bit ranges of the same seed set the scorch size and ball
            // count, so they vary independently of r.
            uint seed = Hash(x, z, 401); int r = (int)(seed % 10u);
            // the scorch mark every site shares
            Cube(fx, g + 0.01f, fz, 1.4f + (seed >> 4) % 3u * 0.4f, 0.03f, 1.1f + (seed >> 6) % 3u * 0.4f, pit);
            // The trail direction uses only half a turn of angle; a line looks the same in either
            // direction.
            float dir = H01(x, z, 402) * Mathf.PI;
            // d runs along the trail, and o is d turned a quarter turn to form the perpendicular.
            Vector2 d = new Vector2(Mathf.Cos(dir), Mathf.Sin(dir)), o = new Vector2(-d.y, d.x);
            // Five puddles run along d, 0.55 apart, zig-zagging ±0.12 across it. For negative i, i
            // & 1 still follows parity in two's complement (-1 & 1 is 1, -2 & 1 is 0), so the
            // zig-zag holds on both sides of the centre. Each puddle stretches along whichever
            // axis d leans toward, and the centre one uses the lighter accent.
            for (int i = -2; i <= 2; i++)
            {
                var p = new Vector2(fx, fz) + d * i * 0.55f + o * ((i & 1) == 0 ? 0.12f : -0.12f);
                Cube(p.x, g + 0.03f, p.y, 0.5f * Mathf.Abs(d.x) + 0.12f, 0.03f, 0.5f * Mathf.Abs(d.y) + 0.12f, i == 0 ? purple : tar, collide: true);
            }
            if (r < 6) // bulging spore balls
            {
                // 1 to 3 balls, counted from bits above those used for the scorch size.
                int n = 1 + (int)((seed >> 8) % 3u);
                for (int k2 = 0; k2 < n; k2++)
                {
                    // Each ball is offset from the tile centre by up to ±0.45 on each axis, if H01
                    // stays within 0 to 1.
                    float px = (H01(x, z, 403 + k2) - 0.5f) * 0.9f, pz = (H01(x, z, 413 + k2) - 0.5f) * 0.9f;
                    // pr sets the ball's total height and tw a sideways twist: the middle tier
                    // moves by tw and the top by 2 * tw, so the stack leans progressively.
                    float pr = 0.6f + H01(x, z, 423 + k2) * 1.1f, tw = (H01(x, z, 433 + k2) - 0.5f) * 0.3f;
                    // Width grows with height; with pr = 1.2, bh = 0.34 and the tiers are 0.6,
                    // 0.42 and 0.24 tall.
                    float bh = 0.22f + pr * 0.1f;
                    Cube(fx + px, g, fz + pz, bh, pr * 0.5f, bh, vein, collide: true);
                    Cube(fx + px + tw, g + pr * 0.5f, fz + pz, bh * 0.7f, pr * 0.35f, bh * 0.7f, tar, collide: true);
                    Cube(fx + px + tw * 2f, g + pr * 0.85f, fz + pz, bh * 0.35f, pr * 0.2f, bh * 0.35f, purple, collide: true);
                }
            }
            else if (r < 9) // a twisted blighted shoot
            {
                Cube(fx, g, fz, 0.6f, 1.1f, 0.6f, dJ, castShadow: true);
                // Two thin slabs sit flush against the shoot's faces, 0.31 out from a 0.6-wide
                // block, forming raised veins.
                Cube(fx + 0.31f, g + 0.2f, fz, 0.02f, 0.7f, 0.08f, tar, collide: true);
                Cube(fx, g + 0.35f, fz - 0.31f, 0.08f, 0.6f, 0.02f, tar, collide: true);
                Cube(fx - 0.2f, g + 1.1f, fz + 0.1f, 0.2f, 0.4f, 0.2f, dJ);
                Cube(fx + 0.15f, g + 1.1f, fz - 0.1f, 0.12f, 0.25f, 0.12f, purple, collide: true);
            }
            else // a dark plinth with filaments reaching from it
            {
                // A long flat shadow strip with a narrower accent stripe on top, both along x,
                // beneath a three-tier tower rising to 3.2.
                Cube(fx, g + 0.02f, fz, 2.6f, 0.03f, 0.5f, C("05020a"), castShadow: false, collide: false);
                Cube(fx, g + 0.035f, fz, 2.2f, 0.03f, 0.18f, purple, castShadow: false, collide: true);
                Cube(fx, g, fz, 0.6f, 1.6f, 0.6f, vein, castShadow: true, collide: true);
                Cube(fx, g + 1.6f, fz, 0.4f, 1.0f, 0.4f, tar, collide: true);
                Cube(fx, g + 2.6f, fz, 0.2f, 0.6f, 0.2f, purple, collide: true);
                for (int a = 0; a < 4; a++) // filaments reaching from the plinth
                {
                    // Four filaments at right angles, turned by the same angle as the trail, 1.1
                    // from the centre. Even ones are 0.5 tall and odd ones 0.8.
                    float ang = a * Mathf.PI / 2f + dir;
                    Cube(fx + Mathf.Cos(ang) * 1.1f, g, fz + Mathf.Sin(ang) * 1.1f,
                         0.25f, 0.5f + a % 2 * 0.3f, 0.25f, a % 2 == 0 ? tar : vein, collide: true);
                }
            }
        }
        /// <summary>
        /// A bare trunk 2.8 * s tall with two broken branch stubs at different heights, one along x
        /// and one along z.
        /// </summary>
        void DeadTree(float x, float g, float z, float s)
        {
            Color c = C("3a3430");
            Cube(x, g, z, 0.5f, 2.8f * s, 0.5f, c, castShadow: true);
            Cube(x + 0.5f, g + 1.8f * s, z, 1.0f, 0.3f, 0.3f, c);          // broken branches
            Cube(x - 0.4f, g + 2.3f * s, z + 0.3f, 0.3f, 0.3f, 0.9f, c);
        }
        /// <summary>
        /// Turns a pick into a table index by scaling and truncating, then clamps. For example, if
        /// the table held four entries, 0.6 would give index 2; a pick of 1 or more maps to the
        /// last entry and a negative pick to the first.
        /// </summary>
        static Color ForestCap(float pick) =>
            C(forestCaps[Mathf.Clamp((int)(pick * forestCaps.Length), 0, forestCaps.Length - 1)]);

        // Glow Shrooms: pale stalks with a collidable cap in one of the forest hues
        void GlowShrooms(int x, int z, float g)
        {
            // 2 to 4 stalks, all sharing the one cap colour rolled for the tile.
            int n = 2 + (int)(Hash(x, z, 121) % 3u);
            Color cap = ForestCap(H01(x, z, 122));
            for (int i = 0; i < n; i++)
            {
                float fx = x + 0.2f + H01(x, z, 123 + i) * 0.6f, fz = z + 0.2f + H01(x, z, 133 + i) * 0.6f;
                float h = 0.2f + H01(x, z, 143 + i) * 0.35f;
                Cube(fx, g, fz, 0.1f, h, 0.1f, C("ece4f4"));
                // Cap width grows with stalk height (0.26 + 0.4h), so taller shrooms get wider
                // caps; it sits at the stalk's top height.
                Cube(fx, g + h, fz, 0.26f + h * 0.4f, 0.1f, 0.26f + h * 0.4f, cap, collide: true);
            }
        }
        // Magick flowers: a spindle stem carrying a waxy bell cap
        void MagicFlower(int x, int z, float g)
        {
            float fx = x + 0.5f, fz = z + 0.5f;
            Color cap = ForestCap(H01(x, z, 151));
            // Stem, cap and boss are all centred on the tile; the boss starts at 0.62, inside the
            // 0.12-tall cap, so it pokes out of the cap's top.
            Cube(fx, g, fz, 0.08f, 0.55f, 0.08f, Sw(C("2c46a8"), 0.4f), castShadow: false);
            Cube(fx, g + 0.55f, fz, 0.32f, 0.12f, 0.32f, Color.Lerp(cap, Color.white, 0.3f), collide: true);
            Cube(fx, g + 0.62f, fz, 0.12f, 0.1f, 0.12f, C("fff6b0"), castShadow: false, collide: true); // bright boss
        }
        // Magic plant: a leaning stalk, a broad cap above it, side leaves
        void MagicPlant(int x, int z, float g)
        {
            // Height runs from 1.6 upward; with an H01 value of 0.5 it is 2.7.
            float fx = x + 0.5f, fz = z + 0.5f, h = 1.6f + H01(x, z, 181) * 2.2f;
            Color stem = C("3a7048"), cap = ForestCap(H01(x, z, 182));
            float lean = (H01(x, z, 183) - 0.5f) * 0.6f;
            // Four stacked segments, each h/4 + 0.02 tall, so they overlap slightly and leave no
            // gaps. Each shifts by a quarter of the lean per step, and its Sw argument rises by
            // 0.08 per step.
            for (int j = 0; j < 4; j++)
                Cube(fx + lean * j * 0.25f, g + j * h / 4f, fz, 0.18f, h / 4f + 0.02f, 0.18f, Sw(stem, 0.08f * j), castShadow: false);
            // The crown sits at the full lean, one quarter step past the top segment's 0.75 lean
            // offset, so it overhangs along the lean.
            float x2 = fx + lean, y2 = g + h; // the crown
            Cube(x2, y2, fz, 0.7f, 0.6f, 0.7f, cap, collide: true);
            Cube(x2, y2 + 0.6f, fz, 0.35f, 0.25f, 0.35f, Color.Lerp(cap, Color.white, 0.5f), collide: true);
            for (int k = 0; k < 4; k++)
            {
                // Four leaves at right angles around the stem base, turned by a rolled angle in
                // radians, each 0.08 higher than the last, in two alternating colours.
                float ang = k * Mathf.PI / 2f + H01(x, z, 184);
                Cube(fx + Mathf.Cos(ang) * 0.6f, g + 0.1f + k * 0.08f, fz + Mathf.Sin(ang) * 0.6f, 0.9f, 0.08f, 0.45f,
                     Sw(k % 2 == 0 ? C("3fae7a") : C("6a50b8"), 0.35f), castShadow: false);
            }
        }
        // Ground crystals: a little cluster of natural faceted stones
        void GroundCrystals(int x, int z, float g)
        {
            float fx = x + 0.5f, fz = z + 0.5f;
            Color col = ForestCap(H01(x, z, 191));
            // 2 to 4 stones, alternating between the rolled colour and a lightened one.
            int n = 2 + (int)(Hash(x, z, 192) % 3u);
            for (int i = 0; i < n; i++)
            {
                // Each stone is offset by up to ±0.45 from the tile centre, if H01 stays within 0
                // to 1.
                float cx2 = (H01(x, z, 193 + i) - 0.5f) * 0.9f, cz2 = (H01(x, z, 203 + i) - 0.5f) * 0.9f;
                // Width grows with height; a stone 1.2 tall is 0.38 wide and gets a 0.19-wide,
                // 0.3-tall sliver on top.
                float h = 0.5f + H01(x, z, 213 + i) * 1.4f, w = 0.2f + h * 0.15f;
                Cube(fx + cx2, g, fz + cz2, w, h, w, i % 2 == 0 ? col : Color.Lerp(col, Color.white, 0.35f), collide: true);
                Cube(fx + cx2, g + h, fz + cz2, w * 0.5f, h * 0.25f, w * 0.5f, Color.Lerp(col, Color.white, 0.6f), collide: true); // capping sliver
            }
        }
        // Moss rock: a stone with a mossy top and a moss patch; some carry a slab on the front.
        void MossRock(float cx, float g, float cz, float s, int x, int z)
        {
            // The moss layers ignore the tile rolls; only the slab depends on x and z.
            Cube(cx, g, cz, 1.5f * s, 0.9f * s, 1.2f * s, C("5e6460"), castShadow: true);
            Cube(cx, g + 0.9f * s, cz, 1.3f * s, 0.22f, 1.05f * s, C("345a34"), castShadow: false);
            // The inner moss patch uses a fixed 0.2 offset above the 0.9 * s layer while its
            // footprint scales with s.
            Cube(cx + 0.3f * s, g + 0.9f * s + 0.2f, cz - 0.1f, 0.6f * s, 0.15f, 0.5f * s, C("2e7032"), castShadow: false);
            // In 35% of the rolls below 1 the slab is added, set just in front of the rock's
            // negative-z face.
            if (H01(x, z, 161) < 0.35f)
                Cube(cx, g + 0.3f * s, cz - 0.6f * s - 0.02f, 0.5f, 0.35f, 0.06f, C("4a4846"), castShadow: false, collide: true);
        }

        // Four-to-seven tall blades per patch - gradient colour and an occasional yellow
        // seed head; hMul scales the height
        void TallGrass(int x, int z, float g, Color root, Color tip, float hMul)
        {
            // n is 4 to 7 blades; third-argument offsets step by ten, so up to seven blades never
            // share a roll.
            int n = 4 + (int)(Hash(x, z, 171) % 4u);
            for (int i = 0; i < n; i++)
            {
                float fx = x + 0.1f + H01(x, z, 172 + i) * 0.8f;
                float fz = z + 0.1f + H01(x, z, 182 + i) * 0.8f;
                // Height example: hMul = 1 and an H01 value of 0.5 give h = 1.125, split into a
                // darker 55% base and a lighter 45% top.
                float h = (0.75f + H01(x, z, 192 + i) * 0.75f) * hMul;
                Color col = Color.Lerp(root, tip, H01(x, z, 202 + i));
                Cube(fx, g, fz, 0.07f, h * 0.55f, 0.07f, Sw(Color.Lerp(col, Color.black, 0.12f), 0.3f), castShadow: false, collide: false);
                Cube(fx, g + h * 0.55f, fz, 0.06f, h * 0.45f, 0.06f, Sw(Color.Lerp(col, Color.white, 0.08f), 0.85f), castShadow: false, collide: false);
                if (H01(x, z, 212 + i) < 0.25f)
                    Cube(fx, g + h, fz, 0.1f, 0.18f, 0.1f, Sw(C("d8c880")), castShadow: false, collide: false);
            }
        }
        // Dry grass: tan blades; 25% carry a small flower
        void DryGrass(int x, int z, float g)
        {
            // 3 to 5 blades, each a single cube tinted between two tans by its own roll.
            int t = 3 + (int)(Hash(x, z, 221) % 3u);
            for (int i = 0; i < t; i++)
            {
                float fx = x + 0.15f + H01(x, z, 222 + i) * 0.7f, fz = z + 0.15f + H01(x, z, 232 + i) * 0.7f;
                float h = 0.3f + H01(x, z, 242 + i) * 0.35f;
                Cube(fx, g, fz, 0.07f, h, 0.07f, Sw(Color.Lerp(C("c8a860"), C("e8d090"), H01(x, z, 252 + i)), 0.5f), castShadow: false, collide: false);
            }
            if (H01(x, z, 260) < 0.25f)
            {
                // A small bud centred on the tile with a colour tip on top at 0.18.
                Cube(x + 0.5f, g, z + 0.5f, 0.3f, 0.18f, 0.3f, C("e0c8a0"), castShadow: false, collide: false);
                Cube(x + 0.5f, g + 0.18f, z + 0.5f, 0.1f, 0.08f, 0.1f, C("ff7aa8"), castShadow: false, collide: false);
            }
        }
        // Snow grass: icy blades, each wearing a frost cap
        void FrostGrass(int x, int z, float g)
        {
            // 3 to 5 blades, each topped by a wider, thin frost cube placed at the blade's full
            // height.
            int t = 3 + (int)(Hash(x, z, 271) % 3u);
            for (int i = 0; i < t; i++)
            {
                float fx = x + 0.15f + H01(x, z, 272 + i) * 0.7f, fz = z + 0.15f + H01(x, z, 282 + i) * 0.7f;
                float h = 0.35f + H01(x, z, 292 + i) * 0.4f;
                Cube(fx, g, fz, 0.07f, h, 0.07f, Sw(C("78b8c0"), 0.25f), castShadow: false, collide: false);
                Cube(fx, g + h, fz, 0.09f, 0.07f, 0.09f, C("eefaff"), castShadow: false, collide: false);  // frost boss
            }
        }
        // Ash grass: scorched nubs with rusted tips
        void AshGrass(int x, int z, float g)
        {
            // 2 to 4 nubs; only the tips pass collide: true, while the nubs themselves have no
            // collider.
            int t = 2 + (int)(Hash(x, z, 301) % 3u);
            for (int i = 0; i < t; i++)
            {
                float fx = x + 0.15f + H01(x, z, 302 + i) * 0.7f, fz = z + 0.15f + H01(x, z, 312 + i) * 0.7f;
                float h = 0.3f + H01(x, z, 322 + i) * 0.4f;
                Cube(fx, g, fz, 0.07f, h, 0.07f, Sw(C("3a3034"), 0.35f), castShadow: false, collide: false);
                Cube(fx, g + h, fz, 0.07f, 0.08f, 0.07f, C("7a3028"), castShadow: false, collide: true); // rusted tip
            }
        }
        // Crystal grass: the shared glass palette; an alternating column is collidable
        void CrystalGrass(int x, int z, float g)
        {
            // 3 to 5 columns, each picking one of two colours on an even split of its own roll.
            int t = 3 + (int)(Hash(x, z, 331) % 3u);
            for (int i = 0; i < t; i++)
            {
                float fx = x + 0.15f + H01(x, z, 332 + i) * 0.7f, fz = z + 0.15f + H01(x, z, 342 + i) * 0.7f;
                float h = 0.3f + H01(x, z, 352 + i) * 0.5f;
                Color col = H01(x, z, 362 + i) < 0.5f ? C("a8e8ff") : C("d0b0ff");
                // Only even-indexed columns collide, so a tile always has at least the first
                // column solid.
                Cube(fx, g, fz, 0.08f, h, 0.08f, col, collide: i % 2 == 0);
            }
        }
        // ---------------------------------------------------------------
        //  Pixel Island decorations
        // ---------------------------------------------------------------

        /// <summary>
        /// Island jungle: palms, jungle trees, bananas, ferns, flowers, bushes and grass,
        /// picked by the roll r.
        /// </summary>
        void IslandJungle(int x, int z, float cx, float cz, float g, float r, float s)
        {
            // TreeVar's value multiplies into the scale of the tree-like picks only; ferns, bushes
            // and grass use s or fixed values.
            float tv = TreeVar(x, z);
            // r bands, checked in order: below 0.06 palm, 0.10 jungle tree, 0.12 banana, 0.22
            // fern, 0.27 flower, 0.30 bush, 0.52 tall grass, 0.70 tuft; r of 0.70 or more places
            // nothing. For example r = 0.25 falls in the flower band.
            if (r < 0.06f) Palm(cx, g, cz, tv * s * 1.6f);
            else if (r < 0.10f) JungleTree(cx, g, cz, tv * s * 1.7f);
            else if (r < 0.120f) Banana(cx, g, cz, tv * s);
            else if (r < 0.22f) Fern(cx, g, cz, s * 1.7f);
            else if (r < 0.27f) TropicalFlower(cx, g, cz, H01(x, z, 12));
            else if (r < 0.300f) Bush(cx, g, cz, s * 1.5f, C("e060a8"), x, z);
            else if (r < 0.52f) TallGrass(x, z, g, C("a8d848"), C("8ad060"), 1.15f);
            else if (r < 0.7f) GrassTuft(x, z, g, C("4fa848"), C("7cc25a"));
        }

        // Two-to-four pairs of small blades per tuft, alternating two greens
        void GrassTuft(int x, int z, float g, Color a, Color b)
        {
            // 2 to 4 pairs; the main blade alternates between a and b, while its shorter partner,
            // offset 0.12 in x and 0.05 in z, is always b.
            int n = 2 + (int)(Hash(x, z, 71) % 3u);
            for (int i = 0; i < n; i++)
            {
                float fx = x + 0.15f + H01(x, z, 72 + i) * 0.7f, fz = z + 0.15f + H01(x, z, 82 + i) * 0.7f;
                float h = 0.28f + H01(x, z, 92 + i) * 0.38f;
                Cube(fx, g, fz, 0.09f, h, 0.09f, Sw(i % 2 == 0 ? a : b, 0.35f), castShadow: false, collide: false);
                Cube(fx + 0.12f, g, fz + 0.05f, 0.08f, h * 0.7f, 0.08f, Sw(b, 0.3f), castShadow: false, collide: false);
            }
        }

        // A low wide bush: a dark skirt, a foliage mass, a brighter crown, and sometimes
        // small blossom cubes on its top and edges.
        void Bush(float cx, float g, float cz, float s, Color leaf, int x, int z)
        {
            // Skirt and crown colours come from the leaf colour darkened 15% and lightened 12%.
            Color dark = Color.Lerp(leaf, Color.black, 0.15f);
            Color hi = Color.Lerp(leaf, Color.white, 0.12f);
            Cube(cx, g, cz, 1.3f * s, 0.55f * s, 1.2f * s, dark, castShadow: false, collide: false);   // shadow skirt
            Cube(cx + 0.10f, g + 0.50f * s, cz - 0.05f, 1.0f * s, 0.4f * s, 0.95f * s, Sw(leaf, 0.2f), castShadow: false, collide: false);
            Cube(cx - 0.05f, g + 0.85f * s, cz + 0.05f, 0.6f * s, 0.25f * s, 0.6f * s, Sw(hi, 0.3f), castShadow: false, collide: false); // crown glow
            // blossom/bright leaf cubes at the top and a few edge tops
            if (H01(x, z, 101) < 0.4f)
            {
                // Blossoms appear in 40% of the rolls below 1, in one of two colours split evenly.
                // All three share a colour and keep a fixed 0.14 size whatever s is.
                Color blossom = H01(x, z, 102) < 0.5f ? C("e0404a") : C("6a4aff");
                Cube(cx + 0.45f * s, g + 0.6f * s, cz + 0.3f * s, 0.14f, 0.14f, 0.14f, blossom, castShadow: false, collide: false);
                Cube(cx - 0.35f * s, g + 0.75f * s, cz - 0.4f * s, 0.14f, 0.14f, 0.14f, blossom, castShadow: false, collide: false);
                Cube(cx + 0.10f, g + 0.95f * s, cz + 0.42f * s, 0.14f, 0.14f, 0.14f, blossom, castShadow: false, collide: false);
            }
        }
        // A plain mossy rock with a flat top and cracked detail.
        void Rock(float cx, float g, float cz, float s, int x, int z)
        {
            // Base block, a smaller top plate at the base's height, a thin moss strip above that,
            // and a chip on the ground beside the rock. The x and z parameters are not used in
            // this body.
            Cube(cx, g, cz, 1.3f * s, 0.75f * s, 1.05f * s, C("8a8478"), castShadow: true);
            Cube(cx + 0.15f, g + 0.75f * s, cz, 0.8f * s, 0.3f * s, 0.7f * s, C("9a948a"), castShadow: false);  // flat top plate
            Cube(cx - 0.1f, g + 0.95f * s, cz + 0.05f, 0.6f * s, 0.1f, 0.5f * s, C("3f692f"), castShadow: false); // mossy crown
            Cube(cx + 0.9f * s, g, cz - 0.5f, 0.35f, 0.25f, 0.3f, C("7a7468"), castShadow: false);          // cracked detail chip
        }

        // A fallen log lying along x or z, with a cut end, moss and a toadstool.
        void FallenLog(float cx, float g, float cz, int x, int z)
        {
            // One roll picks the axis. The x-aligned branch returns early so the z-aligned pieces
            // below are not also drawn.
            bool e = H01(x, z, 111) < 0.5f;
            // Length runs from 2.4 upward; with an H01 value of 0.5 it is 3.1.
            float L = 2.4f + H01(x, z, 112) * 1.4f;
            if (e)
            {
                Cube(cx, g, cz, L, 0.6f, 0.6f, C("6b4d2e"), castShadow: true);                    // the trunk
                // The cut end sits L/2 - 0.05 from the centre, matching the end of a trunk of
                // length L centred on cx.
                Cube(cx + L/2f - 0.05f, g + 0.05f, cz, 0.1f, 0.5f, 0.5f, C("c8a070")); // cut end
                // Moss covers half the length, shifted 0.3 back from the centre, on top of the
                // 0.6-tall trunk.
                Cube(cx - 0.3f, g + 0.6f, cz, L * 0.5f, 0.08f, 0.45f, C("fbe0e4"));      // creeping moss
                // a toadstool growing off the bark
                Cube(cx + 0.5f, g + 0.6f, cz + 0.2f, 0.15f, 0.2f, 0.15f, C("fff7ee"));
                Cube(cx + 0.5f, g + 0.8f, cz + 0.2f, 0.3f, 0.1f, 0.3f, C("d0443a"));
                return;
            }
            // Same pieces as the x-aligned log, with the x and z sizes and offsets swapped.
            Cube(cx, g, cz, 0.6f, 0.6f, L, C("6b4d2e"), castShadow: true);
            Cube(cx, g + 0.05f, cz + L/2f - 0.05f, 0.5f, 0.5f, 0.1f, C("c8a070"));
            Cube(cx, g + 0.6f, cz - 0.3f, 0.45f, 0.08f, L * 0.5f, C("fbe0e4"));
            // a toadstool growing off the bark
            Cube(cx + 0.2f, g + 0.6f, cz + 0.5f, 0.15f, 0.2f, 0.15f, C("fff7ee"));
            Cube(cx + 0.2f, g + 0.8f, cz + 0.5f, 0.3f, 0.1f, 0.3f, C("d0443a"));
        }

        // Reeds: four thin stalks
        void Reeds(int x, int z, float g)
        {
            // Always four stalks, each 0.8 tall plus its own rolled extra.
            for (int i = 0; i < 4; i++)
            {
                float fx = x + 0.15f + H01(x, z, 40 + i) * 0.7f, fz = z + 0.15f + H01(x, z, 50 + i) * 0.7f;
                Cube(fx, g, fz, 0.1f, 0.8f + H01(x, z, 60 + i) * 0.6f, 0.1f, C("a89a5a"), castShadow: false, collide: false);
            }
        }
        /// <summary>
        /// A crystal cluster: one tall column and two smaller ones.
        /// </summary>
        void Crystals(float x, float g, float z, float s, Color col)
        {
            // The tall column alone passes castShadow explicitly. The two shorter ones sit on
            // either side and all three collide; the first of these is lightened 30%.
            Cube(x, g, z, 0.6f, 2.0f * s, 0.6f, col, castShadow: true, collide: true);
            Cube(x + 0.6f, g, z + 0.3f, 0.4f, 1.2f * s, 0.4f, Color.Lerp(col, Color.white, 0.3f), collide: true);
            Cube(x - 0.4f, g, z - 0.5f, 0.35f, 0.9f * s, 0.35f, col, collide: true);
        }
    }
}
