/*
 * Builds two arena layouts as methods of the FpsMode partial class: BuildRuins, a sunken circular
 * core inside a walled terrace, and BuildCatacombs, an enclosed ice hall with a raised central
 * ceiling. Each method first assigns the shared theme, killY and bounds, then places geometry, and
 * finally registers spawns, pickups and weapon pads through AddSpawn, AddPickup and AddWeaponPad.
 * Nearly every structure is built inside loops over a sign variable s = -1, +1, and often t or s2
 * as well, so the layout is mirrored or rotated through the origin. Changing one half of a loop
 * body changes its counterpart too. The domPos and domR fields are also set here, to the centre of
 * each map.
 */
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        void BuildRuins()
        {
            theme = new MapTheme { fog = H("3a2450"), tint = H("c08aff"), tod = 0.8f, fogStart = 35f, fogEnd = 150f };
            killY = -12f;
            Bounds(V(-33, -4, -33), V(33, 8, 33));

            Color stone = H("5f5770"), stone2 = H("4d465a"), dark = H("2e2836");
            Color cyan = H("00cfff"), mag = H("ff4d6d");

            // terraço em volta do núcleo rebaixado
            SBox(V(-32, -3.5f, -32), V(32, 0f, -8), stone2);
            SBox(V(-32, -3.5f, 8), V(32, 0f, 32), stone2);
            SBox(V(-32, -3.5f, -8), V(-8, 0f, 8), stone2);
            SBox(V(8, -3.5f, -8), V(32, 0f, 8), stone2);
            // The four terrace slabs leave a hole from -8 to 8 in x and z, with their tops at 0;
            // this dark slab fills that hole with its top at -2.5, so the core sits 2.5 below the
            // terrace.
            SBox(V(-8, -4.5f, -8), V(8, -2.5f, 8), dark);
            for(int i = 0; i < 140; i++)
            {
                Vector3 p = V(Rnd(-31f, 31f), 0.01f, Rnd(-31f, 31f));
                // This skip test keeps floor decals off the sunken core, with a 0.5 margin past
                // its edge at 8.
                if(Mathf.Abs(p.x) < 8.5f && Mathf.Abs(p.z) < 8.5f) continue;
                VB(p, V(Rnd(1.5f, 3.8f), 0.04f, Rnd(1.5f, 3.8f)), Jit(i % 3 == 0 ? stone : i % 3 == 1 ? mag : stone2, 0.06f), false);
            }
            for(int i = 0; i < 16; i++)
            {
                float a = i * Mathf.PI * 2 / 16 + Rnd(-0.1f, 0.1f);
                Vector3 dir = V(Mathf.Cos(a), 0, Mathf.Sin(a));
                float len = Rnd(6f, 14f);
                // LookRotation points the strip's length along dir, so a strip of length len
                // centred at 9 + len/2 always runs from radius 9 outward; for len 10 the centre is
                // at 14 and the strip spans 9 to 19, starting just outside the core.
                Vector3 p = dir * (9 + len * 0.5f) + Vector3.up * 0.03f;
                VBR(p, V(0.16f, 0.04f, len), Quaternion.LookRotation(dir), cyan, true);
            }

            // 4 rampas em cruz invadindo a sala, com parede-guia
            for(int i = 0; i < 4; i++)
            {
                // Each ramp runs from the core floor at -2.5, 1.6 from the centre, up to terrace
                // height 0 at 8.1, just past the core edge. Rotating both ends by i*90 degrees
                // gives the four arms of the cross.
                Quaternion rq = Quaternion.Euler(0, i * 90, 0);
                Ramp(rq * V(0, -2.5f, 1.6f), rq * V(0, 0, 8.1f), 4f, stone, 0.3f);
                // At local x 2.15 with thickness 0.3, the guide wall spans 2.0 to 2.3, just
                // outside half of the ramp's width of 4.
                VBR(rq * V(2.15f, -1.2f, 5), V(0.3f, 2.6f, 6.6f), rq, dark, false);
            }

            // 7 pilares irregulares ao redor do núcleo
            for(int i = 0; i < 7; i++)
            {
                float a = i * Mathf.PI * 2 / 7;
                // The pillar with i = 0 gets radius 0 and stands at the centre, so only six
                // pillars sit on the 2.2 ring; for that pillar the angle has no effect.
                float rad = i == 0 ? 0f : 2.2f;
                Vector3 c = V(Mathf.Cos(a) * rad, -2.5f, Mathf.Sin(a) * rad);
                float h = i == 0 ? AdsSpeed : Rnd(1.2f, 2.2f);
                // The centre is raised by half the height so that each pillar's base rests on the
                // core floor at -2.5 before it is tilted.
                SBR(c + Vector3.up * (h * 0.5f), V(0.9f, h, 0.9f), Quaternion.Euler(Rnd(-15, 15), Rnd(0, 90), Rnd(-15, 15)),
                    Color.Lerp(cyan, mag, Rnd(0, 0.4f)), true);
            }
            Lantern(V(0, -0.5f, 0), cyan, true, 14);

            // The core floor centre is stored with radius 4, which covers the inner half of the
            // core's half-width of 8.
            domPos = V(0, -2.5f, 0);
            domR = 4f;
            Spinner(V(0, 3.5f, 0), mb =>
            {
                for(int i = 0; i < 8; i++)
                {
                    Quaternion oq = Quaternion.Euler(0, i * 45, 0);
                    // The eight pieces are 45 degrees apart at radius 3.4; i % 2 * 0.6f lifts the
                    // odd, cyan pieces by 0.6, and only those get a true last argument.
                    FBoxR(mb, oq * V(0, i % 2 * 0.6f, 3.4f), V(0.5f, 0.9f, 0.5f), oq * Quaternion.Euler(30, 0, 20), i % 2 == 0 ? mag : cyan, i % 2 == 1);
                }
            });

            // paredões externos
            for(int s = -1; s <= 1; s += 2)
                for(int i = 0; i < 16; i++)
                {
                    // % and * bind left to right, so this is ((i*7 + offset) % 5) * 0.5, which
                    // gives heights of 4.5 to 6.5 in steps of 0.5. For example, i = 1 gives 5.5 on
                    // the s = -1 side and 4.5 on the s = +1 side, because the offset of 3 shifts
                    // the pattern.
                    float h = 4.5f + (i * 7 + (s > 0 ? 3 : 0)) % 5 * 0.5f;
                    // Centres at -30 + i*4 for i from 0 to 15, with width 4.02, tile -32 to 32
                    // with a 0.02 overlap; each pass builds the x-facing wall here and the
                    // z-facing wall on the next line.
                    SB(V(32.5f * s, h * 0.5f, -30 + i * 4), V(1, h, 4.02f), Jit(stone, 0.05f), false);
                    SB(V(-30 + i * 4, h * 0.5f, 32.5f * s), V(4.02f, h, 1), Jit(stone, 0.05f), false);
                }

            // sacada + escada + pórtico de altar em cada lado
            for(int s = -1; s <= 1; s += 2)
            {
                float xo = 18f * s;
                // sacada superior + platibanda
                SB(V(xo, 3.1f, -3.4f), V(7.6f, 6.2f, 0.8f), stone, false);
                SB(V(xo, 3.1f, 3.4f), V(7.6f, 6.2f, 0.8f), stone, false);
                SB(V(xo + 3.4f * s, 2.7f, 0), V(0.8f, WalkSpeed, 6f), stone, false);
                SB(V(xo + 3.4f * s, 5.8f, -2.1f), V(0.8f, 0.8f, StandH), stone, false);
                SB(V(xo + 3.4f * s, 5.8f, 2.1f), V(0.8f, 0.8f, StandH), stone, false);
                SB(V(xo - 3.4f * s, 3.1f, -2.1f), V(0.8f, 6.2f, 2.2f), stone, false);
                SB(V(xo - 3.4f * s, 3.1f, 2.1f), V(0.8f, 6.2f, 2.2f), stone, false);
                // The lintel spans 2.6 to 6.2 over the gap between the two inner pieces, whose
                // edges are at z = ±1.0, which leaves a doorway 2 wide and 2.6 high.
                SB(V(xo - 3.4f * s, 4.3999996f, 0), V(0.8f, 3.6f, 2f), stone, false);
                SB(V(xo, 5.2f, 0), V(6f, 0.4f, 6f), stone2, false);
                for(int i2 = -3; i2 <= 3; i2 += 2)
                {
                    SB(V(xo + i2, 6.6f, -3.4f), V(0.9f, 0.8f, 0.8f), stone2, false);
                    SB(V(xo + i2, 6.6f, 3.4f), V(0.9f, 0.8f, 0.8f), stone2, false);
                    // The inner wall gets merlons only at i2 = ±3, which keeps the space above the
                    // doorway open.
                    if(Mathf.Abs(i2) > 1)
                    {
                        SB(V(xo - 3.4f * s, 6.6f, i2), V(0.8f, 0.8f, 0.9f), stone2, false);
                    }
                }
                // escada
                float sx = xo + 5f * s;
                // The sign of s flips both the start z and the direction, so the two staircases
                // are rotated through the origin: for s = +1 the stairs start at z -9.2 and climb
                // toward +z.
                Stairs(V(sx, 0f, -9.2f * s), s > 0 ? Vector3.forward : Vector3.back, 13, 0.42f, 0.7f, 2.2f, stone);
                // pórtico de altar: passa por baixo da sacada
                SB(V(sx, 5.2f, 0), V(2.2f, 0.4f, 0.6f), stone2, false);
                SB(V(xo + 3.9f * s, 5.2f, 0), V(1.1f, 0.4f, 2f), stone2, false);
                // The magenta strips at 6.25 lie just on top of the side walls, which end at 6.2.
                VB(V(xo, 6.25f, -3.4f), V(7.7f, 0.12f, 0.9f), mag, false);
                VB(V(xo, 6.25f, 3.4f), V(7.7f, 0.12f, 0.9f), mag, false);
                Lantern(V(xo, 3f, 0), cyan, true, 9f);
                // obelisco cristalino à meia distância
                for(int k = 0; k < 5; k++)
                {
                    // Each crystal rises 1.2 and shifts 0.3 in z; Mathf.Sin takes k in radians, so
                    // the roll angle of 20*sin(k) varies without repeating across the five pieces.
                    VBR(V(xo - 3.8f * s, 1f + k * 1.2f, -2.6f + k * 0.3f), V(0.3f, 1.3f, 0.3f), Quaternion.Euler(0, 0, 20 * Mathf.Sin(k)),
                        k % 2 == 0 ? cyan : mag, k % 2 == 0);
                }
            }

            // alas leste e oeste com plataforma alta
            for(int s = -1; s <= 1; s += 2)
            {
                float x = 25.6f * s;
                SB(V(x, 1.8f, -10), V(0.8f, 3.6f, 8f), stone, false);
                SB(V(x, 1.8f, 10), V(0.8f, 3.6f, 8f), stone, false);
                SB(V(x, 1.8f, 0), V(0.8f, 3.6f, 6f), stone, false);
                SB(V(29 * s, 3.8f, 0), V(6.4f, 0.4f, 28), stone2, false);
                for(int z2 = -3; z2 <= 3; z2++)
                {
                    // The strips sit at 3.55, just under the platform's underside at 3.6, every 4
                    // units from z = -12 to 12.
                    VB(V(29 * s, 3.55f, z2 * 4), V(6f, 0.1f, 0.4f), dark, false);
                }
                Lantern(V(29 * s, 3.2f, -7), cyan, false, 9f);
                Lantern(V(29 * s, 3.2f, 7), cyan, false, 9f);
                Crate(V(29.5f * s, 0, -3.5f), 1.2f, dark, 10);
                Barrel(V(28.2f * s, 0, 4.5f), mag);
            }

            // labirinto norte e sul, espelhado
            float[,] maze = { { -12, -14, 6f, 2.4f, 0 }, { 5, -18, 5f, 1.4f, 90 }, { -4, -12, 3.5f, 1.2f, 0 }, { 13, -8, 4, 3f, 90 },
                { -20, -16, 5f, 2f, 45 }, { 20, -22, 4f, 1.3f, 0 }, { -22, -20, 3f, 2.6f, 90 }, { 9, -26, 3f, 1.1f, 0 } };
            // Each maze row holds x, z, length, height and yaw. Multiplying both x and z by s
            // rotates the copy 180 degrees about the origin, and the yaw needs no change because a
            // box rotated by 180 degrees looks the same.
            for(int i = 0; i < maze.GetLength(0); i++)
            {
                for(int s = -1; s <= 1; s += 2)
                {
                    Vector3 p = V(maze[i, 0] * s, 0, maze[i, 1] * s);
                    float len = maze[i, 2], h = maze[i, 3];
                    Quaternion q = Quaternion.Euler(0, maze[i, 4], 0);
                    SBR(p + Vector3.up * (h * 0.5f), V(len, h, 0.9f), q, Jit(stone, 0.05f), false);
                    // The cap sits 0.15 above the wall top, covers 40 percent of the wall's
                    // length, and is shifted a quarter length along the wall's local x axis.
                    VBR(p + Vector3.up * (h + 0.15f) + q * V(len * 0.25f, 0, 0), V(len * 0.4f, 0.3f, 0.95f), q, stone2, false);
                    VBR(p + Vector3.up * 0.25f + q * V(0, 0, 0.55f), V(len * 0.8f, 0.5f, 0.3f), q, mag, false);
                    // caixas como cobertura rápida pelo caminho
                    VBR(p + q * V(len * 0.5f + 0.6f, 0.3f, 0.8f), V(0.7f, 0.6f, 0.7f), Quaternion.Euler(0, 30, 10), stone2, false);
                }
            }

            // torres norte e sul
            for(int s = -1; s <= 1; s += 2)
            {
                // The pillars at x = ±5 reach height 6; the cyan cubes at 6.1 sit on top of them.
                float z = 25 * s;
                SB(V(-5, 3, z), V(1.6f, 6f, 1.6f), stone, false);
                SB(V(5, 3, z), V(1.6f, 6f, 1.6f), stone, false);
                SB(V(-2.5f, 5.6f, z), V(4, 0.8f, 1.4f), stone2, false);
                VBR(V(2.6f, RollEnd, z), V(AdsSpeed, 0.8f, 1.4f), Quaternion.Euler(0, 0, -24), stone2, false);
                VB(V(-5, 6.1f, z), V(0.5f, 0.5f, 0.5f), cyan, true);
                VB(V(5, 6.1f, z), V(0.5f, 0.5f, 0.5f), cyan, true);
                // spawns das equipes
                for(int i = -2; i <= 2; i++) AddSpawn(V(i * 3, 0, 29 * s), s < 0 ? 0f : 180f, s >= 0 ? 1 : 0);
                // The third argument is 1 for the +z end and 0 for the -z end, matching the team
                // spawn rows above. A yaw of 0 or 180 faces the centre, and the ±15 offsets on
                // these flank spawns angle them inward.
                AddSpawn(V(-14, 0, 27 * s), s < 0 ? 15f : 165f, s >= 0 ? 1 : 0);
                AddSpawn(V(14, 0, 27 * s), s < 0 ? -15f : 195f, s >= 0 ? 1 : 0);
                // torreões baixos
                for(int s2 = -1; s2 <= 1; s2 += 2)
                {
                    // s2 mirrors the low turrets across x, so each end of the map gets two, at x =
                    // ±11 and z = ±19.
                    Vector3 t = V(11 * s2, 0, 19 * s);
                    SB(t + Vector3.up * 1.6f, V(0.5f, 3.2f, 0.5f), dark, false);
                    VBR(t + V(0.5f, 2.8f, 0), V(1.4f, 0.25f, 0.25f), Quaternion.Euler(0, 0, 30), dark, false);
                    VBR(t + V(-0.4f, 2.4f, 0.3f), V(1.1f, 0.22f, 0.22f), Quaternion.Euler(0, 40, -35), dark, false);
                }
            }

            // spawns e itens
            AddSpawn(V(-18f, 0f, -0.5f), 90, -1); AddSpawn(V(18f, 0f, 0.5f), 270, -1);
            // The free spawns, which use -1, come in pairs mirrored through the origin with
            // opposite yaws; the pair at y 5.45 stands on the balcony floors.
            AddSpawn(V(-29f, 0, -12f), 0, -1); AddSpawn(V(29f, 0, 12f), 180, -1);
            AddSpawn(V(-18f, 5.45f, 1.5f), 90, -1); AddSpawn(V(18f, 5.45f, -1.5f), 270, -1);
            AddSpawn(V(-10f, 0, 14f), 160, -1); AddSpawn(V(10f, 0, -14f), -20, -1);
            for(int s = -1; s <= 1; s += 2)
            {
                AddPickup(V(18f * s, 0.02f, 0f), 0); AddPickup(V(18f * s, 5.42f, 0f), 1);
                AddPickup(V(28.6f * s, 0.02f, 0f), 2); AddPickup(V(0f, 0.02f, 16 * s), 2);
            }
            // The core items sit at -2.48, just above the core floor top at -2.5, on the four
            // diagonal corners at 3.8.
            AddPickup(V(-3.8f, -2.48f, -3.8f), 3); AddPickup(V(3.8f, -2.48f, 3.8f), 0);
            AddWeaponPad(V(3.8f, -2.48f, -3.8f), 8); AddWeaponPad(V(-3.8f, -2.48f, 3.8f), 9);
            for(int s = -1; s <= 1; s += 2) { AddWeaponPad(V(-8f * s, 0.02f, -20 * s), W_Estilhaco); AddWeaponPad(V(29f * s, 0.02f, -8 * s), 7); }
        }

        void BuildCatacombs()
        {
            // The narrow fog range of 14 to 75 and snow set to 0 set this map's look, which the
            // theme assignment applies the same way as in BuildRuins.
            theme = new MapTheme { fog = H("142033"), tint = H("9ad0ff"), tod = 0.92f, fogStart = 14f, fogEnd = 75f, snow = 0f };
            killY = -10f;
            Bounds(V(-29, -1, -29), V(29, 10, 29));

            Color stone = H("5d7088"), floor = H("7888a2"), ice = H("bfe6ff");
            Color dark = H("26303f"), steel = H("7f8fa6"), warm = H("ffb36b"), cyan = H("66d9ff");

            // piso de gelo com veios
            SBox(V(-28, -1, -28), V(28, 0, 28), floor);
            // + binds tighter than &, so the test is (3x + 5z) & 3 == 0, which keeps the cells
            // where 3x + 5z is a multiple of 4. For example, x = 1, z = 1 gives 8 and is kept,
            // while x = 1, z = 0 gives 3 and is skipped. The grid is spaced 2 apart with tiles
            // 1.94 wide, which leaves 0.06 gaps.
            for(int x = -13; x <= 13; x++)
                for(int z2 = -13; z2 <= 13; z2++)
                    if((x * 3 + z2 * 5 & 3) == 0)
                    {
                        VB(V(x * 2f, 0.01f, z2 * 2f), V(1.94f, 0.02f, 1.94f), Jit((x + z2 & 1) == 0 ? ice : Color.Lerp(ice, stone, 0.6f), 0.04f), false);
                    }

            // blocos do anel, espelhados nos quatro quadrantes
            float[,] ring = { { 14, 2, 17, 14 }, { 2, 14, 17, 19 }, { 24, 0, 28, 28 }, { 10, 24, 24, 28 } };
            // Each ring row holds two corners, x0, z0 and x1, z1, for a block from 0 to 5 high,
            // and is repeated in all four quadrants, which gives 16 blocks. Min and max reorder
            // the negated corners: for row 0 with s = -1, x becomes -17 to -14.
            for(int i = 0; i < ring.GetLength(0); i++)
                for(int s = -1; s <= 1; s += 2)
                    for(int t = -1; t <= 1; t += 2)
                    {
                        float x0 = ring[i, 0] * s, x1 = ring[i, 2] * s, z0 = ring[i, 1] * t, z1 = ring[i, 3] * t;
                        SBox(V(Mathf.Min(x0, x1), 0, Mathf.Min(z0, z1)), V(Mathf.Max(x0, x1), 5f, Mathf.Max(z0, z1)), Jit(stone, 0.04f));
                    }

            // paredões externos
            for(int s = -1; s <= 1; s += 2)
            {
                // The walls at ±28.5 are 58 long and centred at y 5, so they enclose the floor
                // from 0 to 10 with a 1 unit overlap at each corner.
                SB(V(28.5f * s, 5f, 0), V(1f, 10f, 58f), stone, false);
                SB(V(0, 5f, 28.5f * s), V(58f, 10f, 1f), stone, false);
            }

            // paredes internas com arcos
            for(int s = -1; s <= 1; s += 2)
            {
                // The side pieces span z ±2 to ±9.2 and rise from 0 to 9. The lintel spans 5 to 9,
                // so each arch is 4 wide and 5 high; the same layout is repeated on the z walls at
                // ±9.5.
                SB(V(9.5f * s, 4.5f, -5.6f), V(1f, 9f, 7.2f), stone, false);
                SB(V(9.5f * s, 4.5f, 5.6f), V(1f, 9f, 7.2f), stone, false);
                SB(V(9.5f * s, 7f, 0), V(1f, 4f, 4f), stone, false);
                SB(V(-5.6f, 4.5f, 9.5f * s), V(7.2f, 9f, 1f), stone, false);
                SB(V(5.6f, 4.5f, 9.5f * s), V(7.2f, 9f, 1f), stone, false);
                SB(V(0, 7f, 9.5f * s), V(4f, 4f, 1f), stone, false);
                for(int t = -1; t <= 1; t += 2)
                {
                    // An offset of 0.55 toward the centre puts each ice strip just past the wall's
                    // inner face, which is 0.5 from its centre, and flanks the arch edges at ±2.2.
                    VB(V(9.5f * s - 0.55f * s, 2.6f, 2.2f * t), V(0.15f, 5.2f, 0.4f), ice, true);
                    VB(V(2.2f * t, 2.6f, 9.5f * s - 0.55f * s), V(0.4f, 5.2f, 0.15f), ice, true);
                }
            }

            // teto com estalactites de gelo
            noShadow = true;
            SBox(V(-28, 5f, -28), V(28, 6f, -10), dark);
            SBox(V(-28, 5f, 10), V(28, 6f, 28), dark);
            SBox(V(-28, 5f, -10), V(-10, 6f, 10), dark);
            SBox(V(10, 5f, -10), V(28, 6f, 10), dark);
            SBox(V(-10, 9f, -10), V(10, 10f, 10), dark);
            for(int i = 0; i < 70; i++)
            {
                Vector3 p = V(Rnd(-27f, 27f), 0, Rnd(-27f, 27f));
                bool upper = Mathf.Abs(p.x) < 9 && Mathf.Abs(p.z) < 9;
                float len = Rnd(0.4f, 1.3f);
                // Subtracting half the length keeps each stalactite's top at the ceiling
                // underside: at 9 under the raised centre, where |x| and |z| are below 9, and at 5
                // elsewhere.
                VB(V(p.x, (upper ? 9f : 5f) - len * 0.5f, p.z), V(0.18f, len, 0.18f), Color.Lerp(ice, Color.white, 0.4f), false);
            }
            noShadow = false;

            // escadas até as sacadas
            for(int s = -1; s <= 1; s += 2)
            {
                Stairs(V(7.5f * s, 0, -8.6f * s), s > 0 ? Vector3.forward : Vector3.back, 10, 0.4f, 0.6f, 2.6f, floor);
                SBox(V(s > 0 ? 6.2f : -8.95f, 3.6f, s > 0 ? -2.6f : -7.6f), V(s > 0 ? 8.95f : -6.2f, 4, s > 0 ? 7.6f : 2.6f), floor);
                Balustrade(V(6.2f * s, 4, -2.6f * s), V(6.2f * s, 4, 7.6f * s), ice, stone, 1.05f);
                Lantern(V(8.5f * s, 6.2f, 6.5f * s), cyan, true, 12);
            }

            // palco central baixo com filetes ciano
            SB(V(0, 0.5f, 0), V(4f, 1f, 6f), stone, false);
            // The ice top at 1.04 and the cyan cross at 1.1 sit just above the stage top at 1; the
            // weapon pad at 1.02 rests on the same surface.
            VB(V(0, 1.04f, 0), V(3.6f, 0.08f, 5.6f), ice, true);
            VB(V(0, 1.1f, 0), V(0.6f, 0.06f, 4f), cyan, true);
            VB(V(0, 1.1f, 0), V(2.4f, 0.06f, 0.6f), cyan, true);
            // estilhaços de gelo em volta do palco
            for(int i = 0; i < 10; i++)
            {
                float a = i * Mathf.PI * 2 / 10;
                // The shards stand on an ellipse with radii 4.6 and 5.6, just outside the stage's
                // half-extents of 2 and 3.
                Vector3 p = V(Mathf.Cos(a) * 4.6f, 0, Mathf.Sin(a) * 5.6f);
                float h = Rnd(1f, 2.4f);
                // A centre at 0.4h puts the base 0.1h below the floor, so tilted shards do not
                // float; the last argument is true for i = 0, 3, 6 and 9.
                SBR(p + Vector3.up * (h * 0.4f), V(0.5f, h, 0.5f), Quaternion.Euler(Rnd(-20, 20), Rnd(0, 90), Rnd(-20, 20)),
                    Color.Lerp(ice, Color.white, Rnd(0, 0.5f)), i % 3 == 0);
            }
            // lustre central
            Lantern(V(0, 7.5f, 0), cyan, true, 16);

            // The stored point is the stage centre, with radius 5.2.
            domPos = V(0, 0, 0);
            domR = 5.2f;

            // salões leste e oeste
            for(int s = -1; s <= 1; s += 2)
            {
                // The eleven wall bays repeat every 4.2 from z = -21 to 21. In each bay, j % 2 *
                // 0.6 raises the middle of the three warm cubes to 2.1.
                for(int i = -5; i <= 5; i++)
                {
                    float z = i * 4.2f;
                    VB(V(23.85f * s, 2f, z), V(0.3f, 1.6f, 2.6f), dark, false);
                    for(int j = 0; j < 3; j++) VB(V(23.6f * s, 1.5f + j % 2 * 0.6f, z - 0.8f + j * 0.8f), V(0.4f, 0.4f, 0.4f), warm, false);
                    VB(V(23.4f * s, 1.5f, z - 0.8f), V(0.06f, 0.1f, 0.1f), cyan, true);
                }
                // colunas, bases e caixas
                for(int a = -1; a <= 1; a += 2)
                {
                    // Columns stand at z = ±7 and ±16, but only the columns at ±7 get a base; a
                    // also flips the last Crate argument between 15 and -15.
                    SB(V(20.5f * s, 2.5f, 7f * a), V(1.8f, 5f, 1.8f), ice, false);
                    SB(V(20.5f * s, 2.5f, 16f * a), V(1.8f, 5f, 1.8f), ice, false);
                    VB(V(20.5f * s, 0.3f, 7f * a), V(2.2f, 0.6f, 2.2f), stone, false);
                    Crate(V(19f * s, 0f, 11.5f * a), 1.1f, steel, 15 * a);
                    VB(V(13.5f * s, 2.6f, 13.5f * a), V(0.5f, 5.2f, 0.5f), ice, true);
                }
                Lantern(V(20.5f * s, 3.5f, 0), cyan, true, 11);
            }

            // corredores norte/sul com coberturas baixas
            for(int s = -1; s <= 1; s += 2)
            {
                // The low covers are 1.1 tall, and the warm strips at 1.15 and 1.25 sit on top of
                // them.
                for(int j = -1; j <= 1; j += 2)
                {
                    SB(V(5.5f * j, 0.55f, 22.5f * s), V(2f, 1.1f, 3.6f), stone, false);
                    VB(V(5.5f * j, 1.15f, 22.5f * s), V(1.8f, 0.1f, 3.4f), warm, false);
                    VB(V(5.5f * j, 1.25f, 21.4f * s), V(0.6f, 0.15f, 0.5f), warm, false);
                    Lantern(V(9f * j, 1.4f, 26.5f * s), cyan, j > 0, 10);
                }
                // faixas de spawn das equipes
                for(int i = -2; i <= 2; i++) AddSpawn(V(i * 2.4f, 0, 26 * s), s < 0 ? 0f : 180f, s >= 0 ? 1 : 0);
                // These flank spawns use the same yaw and team value as the row of five above, at
                // the same end of the map.
                AddSpawn(V(-8.5f, 0, 20.5f * s), s < 0 ? 0f : 180f, s >= 0 ? 1 : 0);
                AddSpawn(V(8.5f, 0, 20.5f * s), s < 0 ? 0f : 180f, s >= 0 ? 1 : 0);
            }
            AddSpawn(V(-20.5f, 0, -20), 0, -1); AddSpawn(V(20.5f, 0, 20), 180, -1);
            AddSpawn(V(-20.5f, 0, 3), 90, -1); AddSpawn(V(20.5f, 0, -3), 270, -1);
            AddSpawn(V(12, 0, 12), 225, -1); AddSpawn(V(-12, 0, -12), 45, -1);
            AddSpawn(V(7.5f, 4.05f, 5), 270, -1); AddSpawn(V(-7.5f, 4.05f, -5), 90, -1);
            for(int s = -1; s <= 1; s += 2)
            {
                AddPickup(V(20.5f * s, 0.02f, 0), 0); AddPickup(V(7.6f * s, 4.02f, 5.5f * s), 1);
                AddPickup(V(12f * s, 0.02f, 12f * s), 2); AddPickup(V(12f * s, 0.02f, -12 * s), 2);
            }
            AddWeaponPad(V(0, 1.02f, 0), 8);
            for(int s = -1; s <= 1; s += 2)
            {
                AddPickup(V(22 * s, 0.02f, -11.5f * s), 3); AddWeaponPad(V(7.6f * s, 4.02f, 0), 9);
                AddWeaponPad(V(0f, 0.02f, 17 * s), W_Estilhaco);
                AddWeaponPad(V(21.5f * s, 0.02f, 4 * s), 7);
            }
        }
    }
}
