/*
 * Produces the colours and box geometry for an ice raid: per-cell floor, wall and light tints
 * chosen by wing, and prop builders for pillars, spikes, icicles, crystal outcrops, statues, a
 * magic tree, flowers and a frozen lake. Most props go through IceAt, which turns a centre, size
 * and height above the raid floor into a box offset by CurRaidY. IceAt then calls IceBox, which
 * splits that box at CurRaidY+10 into the 'low' list and the non-colliding 'up' list. Icicles and
 * the lake's ice bands build their boxes directly instead. Builders that take a System.Random draw
 * from it in a fixed order, so reordering draws changes the layout for the same seed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Tiled crystal floor: per-cell variation + snowdrift banding.
        Color IceFloorCol(int x, int z, float seed)
        {
            // The wing number selects one of four palettes; wings other than 1 to 3 use the
            // default palette.
            int wing = WingAt(x, z);
            // Low-frequency noise (0.09 per cell) gives broad bands. The seed shifts x and z by
            // different amounts so the bands don't line up diagonally.
            float n = Mathf.PerlinNoise(x * 0.09f + seed, z * 0.09f + seed * 0.6f);
            // A second, finer noise above 0.8 forces shade 3 whatever n is; otherwise n picks the
            // shade. For example, n=0.5 with the finer noise at 0.3 gives shade 1, and n=0.7 gives
            // shade 2.
            int bot = Mathf.PerlinNoise(x * 0.31f + seed * 1.3f, z * 0.31f + 3f) > 0.8f ? 3 : n > 0.66f ? 2 : n > 0.42f ? 1 : 0;
            switch (wing)
            {
                // Each row returns one colour per shade level 3, 2, 1, 0 in that order.
                case 1: return bot == 3 ? VoxelFactory.Hex("7ab4cc") : bot == 2 ? VoxelFactory.Hex("c8eaf4") : bot == 1 ? VoxelFactory.Hex("96cbe0") : VoxelFactory.Hex("a9d8e8");
                case 2: return bot == 3 ? VoxelFactory.Hex("8aa8dc") : bot == 2 ? VoxelFactory.Hex("dce8f8") : bot == 1 ? VoxelFactory.Hex("b0c8ea") : VoxelFactory.Hex("c4d8f2");
                case 3: return bot == 3 ? VoxelFactory.Hex("4a6a9c") : bot == 2 ? VoxelFactory.Hex("9ab4d8") : bot == 1 ? VoxelFactory.Hex("6e8cb8") : VoxelFactory.Hex("7e9cc4");
                default: return bot == 3 ? VoxelFactory.Hex("9cc4e0") : bot == 2 ? VoxelFactory.Hex("e6f2fa") : bot == 1 ? VoxelFactory.Hex("bcd8ec") : VoxelFactory.Hex("cfe4f2");
            }
        }

        // Chamber wall: alternating blue-glint slabs, tinted by the wing of the nearest floor cell.
        Color IceWallCol(int x, int z)
        {
            // -1 means no floor found yet. The loops scan the 5x5 block row by row from (-2,-2)
            // and stop at the first interior cell, so that cell's wing wins even if another floor
            // cell is closer.
            int wing = -1;
            for (int dz = -2; dz <= 2 && wing < 0; dz++)
                for (int dx = -2; dx <= 2 && wing < 0; dx++)
                    if (RFl(x + dx, z + dz)) wing = WingAt(x + dx, z + dz);
            // A wall with no floor cell within two cells gets one fixed colour and skips the hash.
            if (wing < 0) return VoxelFactory.Hex("0c1a2a");
            // Shifting both coordinates right by 2 makes each 4x4 block share one hash, which
            // produces the slabs. The arithmetic shift floors negatives (-1>>2 is -1), so blocks
            // stay four cells wide across zero.
            uint bh = RdHash(x >> 2, z >> 2, ItemScarecrow);
            // The remainder 0, 1 or 2 picks one of three shades in the wing's row.
            int v = (int)(bh % 3);
            switch (wing)
            {
                case 1: return v == 0 ? VoxelFactory.Hex("5f9ab8") : v == 1 ? VoxelFactory.Hex("528ca8") : VoxelFactory.Hex("70a8c4");
                case 2: return v == 0 ? VoxelFactory.Hex("6f86c4") : v == 1 ? VoxelFactory.Hex("6276b6") : VoxelFactory.Hex("8296d0");
                case 3: return v == 0 ? VoxelFactory.Hex("3e5a8c") : v == 1 ? VoxelFactory.Hex("34507e") : VoxelFactory.Hex("4a689a");
                default: return v == 0 ? VoxelFactory.Hex("7fa8cc") : v == 1 ? VoxelFactory.Hex("6f98c0") : VoxelFactory.Hex("8fb8d8");
            }
        }
        /// <summary>
        /// Maps a wing to a single light tint; any wing other than 1, 2 or 3 gets the default.
        /// </summary>
        static Color IceLightCol(int wing)
        {
            switch (wing)
            {
                case 3: return VoxelFactory.Hex("c8e8ff");
                case 2: return VoxelFactory.Hex("a8b8ff");
                case 1: return VoxelFactory.Hex("8af0ff");
                default: return VoxelFactory.Hex("bfe8ff");
            }
        }

        // A box in RAID-LOCAL space. Anything reaching above y=CurRaidY+10 is split in two: the low part keeps
        // the collide flag, the part above goes to 'up' and never collides.
        void IceBox(List<WorldGen.Box> low, List<WorldGen.Box> up, Vector3 min, Vector3 max, Color col, bool collide, bool glow = false)
        {
            float ul = CurRaidY + 10f; // the 10 underline
            // The 0.01 tolerance keeps a box whose top lands on the line only within float error
            // entirely in 'low'.
            if (max.y > ul + 0.01f)
            {
                // A box that straddles the line is cut, and only the lower piece keeps collide.
                // For example, with CurRaidY=0 a box spanning y 8..14 becomes low 8..10 and up
                // 10..14, since min.y is raised to the line.
                if (min.y < ul - 0.01f) { low.Add(new WorldGen.Box { min = min, max = new Vector3(max.x, ul, max.z), col = col, collide = collide, glow = glow }); min.y = ul; }
                // collide is not set here, so the upper piece keeps the field's default.
                up.Add(new WorldGen.Box { min = min, max = max, col = col, glow = glow });
            }
            else low.Add(new WorldGen.Box { min = min, max = max, col = col, collide = collide, glow = glow });
        }

        // A box centred at raid-local (c.x,c.z), y-range [c.y+y0, c.y+y0+size.y]; the caller's ground-level coords are
        // shifted by CurRaidY so all raid pieces live in the inflated raid-local frame.
        void IceAt(List<WorldGen.Box> low, List<WorldGen.Box> up, Vector3 c, Vector3 size, float y0, Color col, bool collide, bool glow = false)
        {
            // y0 and size.y are measured from the raid floor; x and z are used unchanged as
            // raid-local coordinates.
            float raidY = CurRaidY;
            IceBox(low, up, new Vector3(c.x - size.x * 0.5f, raidY + y0, c.z - size.z * 0.5f), new Vector3(c.x + size.x * 0.5f, raidY + y0 + size.y, c.z + size.z * 0.5f), col, collide, glow);
        }

        // Raid queries in RAID-LOCAL space: the interior mask is RFl, the ceiling height RaidCeilAt.
        bool IceFl(Vector3 p) { Vector2Int c = RCell(p); return RFl(c.x, c.y); }
        /// <summary>
        /// Returns the ceiling height above the raid floor. Callers add CurRaidY, either themselves
        /// or through IceAt.
        /// </summary>
        float IceCeil(Vector3 p) { Vector2Int c = RCell(p); return RaidCeilAt(c.x, c.y); }
        /// <summary>
        /// Checks the centre plus four diagonal points at distance r; all five must be interior.
        /// Cells lying between those samples are not checked.
        /// </summary>
        bool IceRoomFor(Vector3 p, float r) { return IceFl(p) && IceFl(p + new Vector3(r, 0, r)) && IceFl(p + new Vector3(-r, 0, r)) && IceFl(p + new Vector3(r, 0, -r)) && IceFl(p + new Vector3(-r, 0, -r)); }
        // A stepped crystal base, stacked jittered blades with glowing seams up towards the ceiling, and a cap under it.
        void IcePillar(Vector3 p, float r, List<WorldGen.Box> boxes, List<WorldGen.Box> deco, List<WorldGen.Box> up, System.Random rr)
        {
            // The ceiling is sampled once at the pillar centre, even though stages are later
            // jittered sideways.
            float ceil = IceCeil(p);
            for (int i = 0; i < 3; i++)
            {
                // Each base step narrows by 0.35r; with r=1 the widths are 2.4, 2.05 and 1.7.
                // Steps stack at multiples of RollTime and alternate colour.
                float w2 = r * (2.4f - i * 0.35f);
                IceAt(boxes, up, p, new Vector3(w2, RollTime, w2), i * RollTime, i % 2 == 0 ? IceSculpt2 : IceSculpt, true);
            }
            // Blade stages start 2.1 above the raid floor.
            float y = 2.1f;
            // Stages stop at IceRaidLevel or once y comes within 2.5 of the ceiling, whichever
            // happens first.
            for (int i = 0; i < IceRaidLevel && y < ceil - 2.5f; i++) // stages up to just under the ceiling
            {
                // A stage is at most 3 tall and may not rise past ceil-RuneTrigger, where the cap
                // begins.
                float h = Mathf.Min(3f, ceil - RuneTrigger - y);
                // A leftover gap shorter than NarrOut ends the stack instead of adding a sliver.
                if (h < NarrOut) break;
                // Each stage draws two values, shifting it by up to ±0.5*r*NarrOut on x and z.
                Vector3 off = new Vector3(((float)rr.NextDouble() - 0.5f) * r * NarrOut, 0, ((float)rr.NextDouble() - 0.5f) * r * NarrOut);
                // Width wobbles by ±0.15r around 1.55r as the stage index grows.
                float w = r * (1.55f + 0.15f * Mathf.Sin(i * KPersp));
                IceAt(boxes, up, p + off, new Vector3(w, h, w), y, i % 2 == 0 ? IceSculpt : IceSculpt2, true);
                // The seams sit 0.03 outside the +x face and the -z face, so they show on the
                // blade surface. They go to deco and never collide.
                IceAt(deco, up, p + off + new Vector3(w * 0.5f + 0.03f, 0, 0), new Vector3(0.08f, h * RollTime, 0.22f), y + h * 0.15f, IceGlowC, false, true);
                IceAt(deco, up, p + off + new Vector3(0, 0, -w * 0.5f - 0.03f), new Vector3(0.22f, h * 0.6f, 0.08f), y + h * AltarStepRise, IceGlowW, false, true);
                y += h;
            }
            // The three cap layers start at ceil-RuneTrigger and stack 0.75 each. They don't
            // collide, and any part above CurRaidY+10 lands in 'up'.
            for (int i = 0; i < 3; i++) // the cap sits just under the cavern ceiling
            {
                float w = r * (KPersp + i * NarrIn);
                IceAt(boxes, up, p, new Vector3(w, 0.75f, w), ceil - RuneTrigger + i * 0.75f, i % 2 == 0 ? IceSculpt2 : IceDeep, false);
            }
        }
        // An inward-narrowing spike column: deco shards + optionally one colliding base block; the tip may glow.
        void IceSpike(Vector3 p, float h, float w, List<WorldGen.Box> boxes, List<WorldGen.Box> deco, List<WorldGen.Box> up, bool glowTip, bool collide)
        {
            for (int i = 0; i < 4; i++)
            {
                // Each of the four segments narrows by 0.78/4 of w; with w=1 the widths are 1,
                // 0.805, 0.61 and 0.415.
                float ww = w * (1f - i / 4f * 0.78f);
                Color col = Color.Lerp(IceSculpt2, IceGlowW, i / 4f);
                // Only the bottom segment goes to 'boxes', and only when collide is set; the rest
                // are decoration.
                IceAt(collide && i == 0 ? boxes : deco, up, p, new Vector3(ww, h / 4f, ww), i * h / 4f, col, collide && i == 0);
            }
            // The tip is placed at height h, directly on top of the four segments that fill 0..h.
            if (glowTip) IceAt(deco, up, p, new Vector3(w * 0.18f, h * 0.12f, w * 0.18f), h, IceGlowW, false, true);
        }
        // Interior icicles hanging from the cavern ceiling: a tapering cascade + a glowing tip segment.
        void Icicle(Vector3 p, float len, float w, List<WorldGen.Box> up)
        {
            float raidY = CurRaidY;
            // This is an absolute height. Boxes here bypass IceBox and go straight to 'up', so
            // they never collide.
            float top = raidY + IceCeil(p);
            // The length is clamped so the icicle ends at least 1.5 above the CurRaidY+10 line.
            // For example, with a ceiling 14 above a floor at 0, a length of 5 becomes 2.5.
            len = Mathf.Min(len, top - (raidY + 10f + 1.5f));
            // Icicles shorter than 1 after clamping are skipped entirely.
            if (len < 1f) return;
            for (int i = 0; i < 4; i++)
            {
                float ww = w * (1f - i / 4f * 0.75f);
                // Segments hang downward from the ceiling. The extra 0.05 on top overlaps the
                // segment above to hide gaps.
                float yTop = top - i * len / 4f, yBot = yTop - len / 4f;
                up.Add(new WorldGen.Box { min = new Vector3(p.x - ww * 0.5f, yBot, p.z - ww * 0.5f), max = new Vector3(p.x + ww * 0.5f, yTop + 0.05f, p.z + ww * 0.5f), col = Color.Lerp(IceDeep, IceSculpt, i / 4f) });
            }
            // The glowing tip is 0.35 tall and hangs just below the last segment, at top-len.
            up.Add(new WorldGen.Box { min = new Vector3(p.x - w * 0.1f, top - len - 0.35f, p.z - w * 0.1f), max = new Vector3(p.x + w * 0.1f, top - len, p.z + w * 0.1f), col = IceGlowW, glow = true });
        }
        // A crystalline rune outcrop: 3-5 blades at graduated heights around p.
        void IceCrystals(Vector3 p, float s, Color col, List<WorldGen.Box> deco, List<WorldGen.Box> up, System.Random rr)
        {
            // rr.Next(3) returns 0..2, so each outcrop has 3 to 5 blades.
            for (int n = 3 + rr.Next(3), k = 0; k < n; k++)
            {
                float a = k * 2.3f + (float)rr.NextDouble();
                // The first blade stands at p; the others sit on a circle of radius NarrIn*s, at
                // angles stepping by 2.3 rad plus up to 1 rad of jitter.
                Vector3 off = p + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * (k == 0 ? 0 : SelvaNex.WorldMode.NarrIn * s);
                // The central blade is 2.4s tall; the others are 0.9s to 2.2s.
                float h = (k == 0 ? 2.4f : 0.9f + (float)rr.NextDouble() * 1.3f) * s;
                float w = (k == 0 ? 0.55f : 0.32f) * s;
                IceAt(deco, up, off, new Vector3(w, h, w), 0f, Color.Lerp(col, IceSculpt, 0.45f), false);
                // The glow collar spans h..1.35h, so the last piece, placed at 1.35h, sits exactly
                // on top of it.
                IceAt(deco, up, off, new Vector3(w * 0.6f, h * 0.35f, w * 0.6f), h, col, false, true);
                IceAt(deco, up, off, new Vector3(w * 0.3f, h * 0.25f, w * 0.3f), h * 1.35f, IceGlowW, false, true);
            }
            // iceGlow may be null, in which case no floor decal is drawn. The decal sits at
            // raid-floor height with alpha 0.22.
            iceGlow?.Flat(new Vector3(p.x, CurRaidY, p.z), 3.2f * s, new Color(col.r, col.g, col.b, 0.22f));
        }
        // Ice statues on a plinth — kind 1 idol, 2 guardian, anything else a spire.
        void IceStatue(Vector3 p, int kind, float s, List<WorldGen.Box> boxes, List<WorldGen.Box> deco, List<WorldGen.Box> up)
        {
            Color body = IceSculpt, body2 = IceSculpt2, dark = IceDeep;
            // Only the plinth collides. Every figure part goes through IceStatuePart, which always
            // passes collide=false.
            IceAt(boxes, up, p, new Vector3(2.4f * s, RollTime * s, 2.4f * s), 0f, VoxelFactory.Hex("6f98c0"), true);
            // The second plinth layer rests on the first, which is RollTime*s tall.
            IceAt(deco, up, p, new Vector3(GainLife * s, 0.15f * s, GainLife * s), RollTime * s, body2, false);
            // Figure heights in IceStatuePart are measured from Y, so every part scales with s
            // together with its offsets.
            float Y = RiftClose * s;
            // Scales the offsets and sizes by s and adds y to Y. Parts always go to deco, and gw
            // alone decides the glow.
            void IceStatuePart(float ox, float y, float oz, float sx, float sy, float sz, Color c, bool gw)
            { IceAt(deco, up, p + new Vector3(ox * s, 0, oz * s), new Vector3(sx * s, sy * s, sz * s), Y + y * s, c, false, gw); }
            switch (kind)
            {
                case 1: // idol
                    IceStatuePart(0, 0.9f, 0.1f, 0.8f, 0.75f, 1.9f, body, false);
                    IceStatuePart(0, 1.55f, 0.9f, 0.6f, RollTime, 0.6f, body2, false);
                    IceStatuePart(0, RuneTrigger, 1.25f, 0.42f, 0.5f, 0.6f, body, false);
                    IceStatuePart(0, 2.5f, 1.55f, 0.24f, 0.24f, NarrIn, body2, false);
                    // Two small mirrored parts at x=±0.15.
                    foreach (float x in new[] { -0.15f, 0.15f }) IceStatuePart(x, RuneR, 1.12f, 0.1f, 0.28f, 0.1f, body2, false);
                    // Each pass adds a front and a back part at one x offset, forming the mirrored
                    // legs.
                    foreach (float ox in new[] { -0.25f, AltarStepRise }) { IceStatuePart(ox, 0, 0.75f, 0.2f, 0.95f, 0.22f, body2, false); IceStatuePart(ox, 0, -0.6f, 0.22f, 0.95f, 0.26f, body2, false); }
                    IceStatuePart(0, 1.2f, -1.1f, 0.18f, 0.18f, 0.8f, body, false);
                    // Two glowing points mirrored at x=±0.12 near the front of the figure.
                    IceStatuePart(0.12f, 2.25f, 1.53f, 0.05f, 0.05f, 0.03f, IceGlowC, true); IceStatuePart(-0.12f, 2.25f, 1.53f, 0.05f, 0.05f, 0.03f, IceGlowC, true);
                    break;
                case 2: // guardian: wide trunk, arms, glowing crown
                    IceStatuePart(0, 0, 0, NormDmg, 1.4f, 0.9f, body2, false);
                    IceStatuePart(0, 1.4f, 0, 0.8f, 1.1f, 0.6f, body, false);
                    IceStatuePart(0, 2.5f, 0, 0.5f, 0.55f, 0.5f, body, false);
                    IceStatuePart(0, 2.95f, -0.08f, 0.6f, 0.15f, 0.55f, body2, false);
                    // ox=-1 and ox=1 build mirrored left and right arm sets from the same three
                    // offsets.
                    foreach (float ox in new[] { -1f, 1f })
                    { IceStatuePart(ox * 0.55f, RuneTrigger, 0.2f, 0.22f, 0.9f, 0.22f, body2, false); IceStatuePart(ox * 0.95f, 1.6f, -0.4f, 0.9f, StageH, 0.1f, Color.Lerp(body, Color.white, 0.3f), false); IceStatuePart(ox * 1.3f, GainLife, -0.45f, 0.6f, 0.9f, 0.08f, body, false); }
                    IceStatuePart(0, 3.25f, AltarStepRise, 0.5f, 0.5f, 0.5f, IceGlowC, true);
                    // A white core sits inside the glowing crown block, slightly higher.
                    IceStatuePart(0, 3.38f, AltarStepRise, AltarStepRise, AltarStepRise, AltarStepRise, Color.white, true);
                    iceGlow?.Flat(new Vector3(p.x, CurRaidY, p.z), 4f * s, new Color(IceGlowC.r, IceGlowC.g, IceGlowC.b, 0.2f));
                    break;
                default: // spire
                    // Two legs, at x=-0.25 and x=AltarStepRise.
                    foreach (float ox in new[] { -0.25f, AltarStepRise }) IceStatuePart(ox, 0, 0, 0.32f, 1.2f, 0.4f, body2, false);
                    IceStatuePart(0, 1.2f, 0, 0.95f, 1.2f, 0.6f, body, false);
                    IceStatuePart(0, 2.4f, 0, 0.5f, 0.55f, 0.5f, body, false);
                    IceStatuePart(0, 2.95f, 0, 0.12f, 0.35f, NarrIn, dark, false);
                    IceStatuePart(0, GainLife, 0.26f, 0.32f, 0.07f, 0.03f, IceGlowC, true);
                    IceStatuePart(-0.6f, KPersp, 0.1f, 0.5f, 0.32f, 0.5f, body2, false); IceStatuePart(0.6f, KPersp, 0.1f, 0.5f, 0.32f, 0.5f, body2, false);
                    IceStatuePart(-0.72f, 1, 0.35f, 0.15f, 1, 0.9f, dark, false);
                    IceStatuePart(0.65f, 1.9f, 0.15f, 0.22f, 0.8f, 0.22f, body2, false); IceStatuePart(0.65f, RuneR, 0.15f, 0.6f, 0.14f, 0.18f, dark, false);
                    IceStatuePart(0.65f, 2.85f, 0.15f, 0.12f, RuneTrigger, 0.32f, Color.Lerp(body, Color.white, 0.4f), false);
                    IceStatuePart(0.65f, 3.2f, 0.33f, 0.04f, 1.5f, 0.03f, IceGlowW, true);
                    break;
            }
        }
        // Magic tree: glowing root spurs, a jittered trunk with a glowing seam, 4-6 branches, gem crowns with
        // hanging jewels at every tip, and a point light.
        void MagicTree(Vector3 p, float s, System.Random rr, List<WorldGen.Box> boxes, List<WorldGen.Box> deco, List<WorldGen.Box> up)
        {
            Color crown = VoxelFactory.Hex("dfeeff"), crown2 = VoxelFactory.Hex("b8d4ee");
            Color[] gems = {
                VoxelFactory.Hex("5ad8ff"), VoxelFactory.Hex("8ae8ff"), VoxelFactory.Hex("b8f4ff"),
                VoxelFactory.Hex("9ab8ff"), VoxelFactory.Hex("4aa8e0") };
            for (int k = 0; k < 5; k++)
            {
                // Five spurs spaced 1.257 rad apart, each with up to 0.4 rad of jitter.
                float a = k * 1.257f + (float)rr.NextDouble() * 0.4f;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                // Each spur has pieces at 0.9s, 1.5s and 1.9s outward, and only the outermost
                // glows.
                IceAt(deco, up, p + dir * 0.9f * s, new Vector3(0.5f * s, 0.4f * s, 0.5f * s), 0f, crown2, false);
                IceAt(deco, up, p + dir * 1.5f * s, new Vector3(0.35f * s, 0.22f * s, 0.35f * s), 0f, crown2, false);
                IceAt(deco, up, p + dir * 1.9f * s, new Vector3(0.18f * s, 0.12f * s, 0.18f * s), 0.05f, IceGlowC, false, true);
            }
            // The trunk height is between 5.5s and 7.5s.
            float th = (5.5f + (float)rr.NextDouble() * 2f) * s;
            int seg = 5;
            Vector3 cur = p; List<Vector3> tips = new List<Vector3>();
            for (int k = 0; k < seg; k++)
            {
                // Width narrows linearly from NormDmg*s at the base to 0.55s at the fifth segment.
                float w = Mathf.Lerp(NormDmg, 0.55f, k / (float)(seg - 1)) * s;
                // Only the base segment collides. Each segment is 0.05 taller than its step so
                // neighbours overlap.
                IceAt(k == 0 ? boxes : deco, up, cur, new Vector3(w, th / seg + 0.05f, w), k * th / seg, k % 2 == 0 ? crown : crown2, k == 0);
                IceAt(deco, up, cur + new Vector3(w * 0.5f + 0.02f, 0, 0), new Vector3(0.06f, th / seg * 0.8f, 0.14f), k * th / seg + 0.1f, IceGlowC, false, true);
                // After every segment, including the last, the trunk axis drifts by up to ±0.2s on
                // x and z.
                cur += new Vector3(((float)rr.NextDouble() - 0.5f) * 0.4f * s, 0, ((float)rr.NextDouble() - 0.5f) * 0.4f * s);
            }
            // The trunk top is the first crown tip.
            tips.Add(cur + Vector3.up * th);
            {
                // Four to six branches.
                int nb2 = 4 + rr.Next(3);
                for (int k = 0; k < nb2; k++)
                {
                    // Branch angles are evenly spaced around the circle, with up to 0.5 rad of
                    // jitter.
                    float a = k * (6.283f / nb2) + (float)rr.NextDouble() * 0.5f;
                    Vector3 dir = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                    // Branches leave the trunk at 0.55 of the trunk height plus up to NarrOut of
                    // it.
                    float from = th * (0.55f + (float)rr.NextDouble() * NarrOut);
                    Vector3 b = cur;
                    for (int j = 1; j <= 3; j++)
                    {
                        // Each branch has three blocks stepping RiftClose*s outward and 0.5s
                        // upward.
                        Vector3 bp = b + dir * j * RiftClose * s;
                        IceAt(deco, up, bp, new Vector3(0.35f * s, 0.35f * s, 0.35f * s), from + j * 0.5f * s, crown2, false);
                    }
                    // The branch tip is placed 3s out and 1.6s above the branch's start height,
                    // independent of the block step.
                    tips.Add(b + dir * 3f * s + Vector3.up * (from + 1.6f * s));
                }
            }
            // Fan crowns: crystal plates of random gem hues scattered around each tip.
            foreach (Vector3 tip in tips)
            {
                // Four to six plates per tip.
                int nl = 4 + rr.Next(3);
                for (int k = 0; k < nl; k++)
                {
                    // The vertical offset ranges from -0.42 to 0.98 (times s), so plates cluster
                    // above the tip.
                    Vector3 lp = new Vector3(((float)rr.NextDouble() - 0.5f) * 2.4f, ((float)rr.NextDouble() - 0.3f) * 1.4f, ((float)rr.NextDouble() - 0.5f) * 2.4f) * s;
                    float w = (NormDmg + (float)rr.NextDouble() * 1.2f) * s;
                    Color lc = gems[rr.Next(gems.Length)];
                    // Colours are compared by value. The fifth gem colour never glows, and the
                    // others glow with probability 0.6.
                    bool lg = lc != gems[4] && rr.NextDouble() < 0.6;
                    // y0 is lowered by half the plate height (0.7w/2), so each plate is centred on
                    // tip.y+lp.y.
                    IceAt(deco, up, new Vector3(tip.x + lp.x, 0, tip.z + lp.z), new Vector3(w, w * 0.7f, w), tip.y + lp.y - w * 0.35f, lc, false, lg);
                }
                for (int k = 0; k < 3; k++) // hanging jewel threads: slim pendants so the cluster hangs VISIBLY like a magic tree
                {
                    Vector3 pp = new Vector3(((float)rr.NextDouble() - 0.5f) * GainLife, 0, ((float)rr.NextDouble() - 0.5f) * GainLife) * s;
                    float pl = (1f + (float)rr.NextDouble() * 1.6f) * s;
                    // The thread hangs from 0.4s below the tip down by pl. The jewel starts 0.15s
                    // lower, so at s=1 it just touches the thread's end.
                    IceAt(deco, up, new Vector3(tip.x + pp.x, 0, tip.z + pp.z), new Vector3(0.07f, pl, 0.07f), tip.y - pl - 0.4f * s, IceGlowW, false, true);
                    IceAt(deco, up, new Vector3(tip.x + pp.x, 0, tip.z + pp.z), new Vector3(0.16f, 0.16f, 0.16f), tip.y - pl - 0.55f * s, k % 2 == 0 ? IceGlowC : IceLilac, false, true);
                }
            }
            {
                // The light is parented under dungeonRoot, then placed in world space at CurRaidY
                // plus th*RiftClose.
                var lgt = new GameObject("RaidLight"); lgt.transform.SetParent(dungeonRoot, false); lgt.transform.position = new Vector3(p.x, CurRaidY + th * RiftClose, p.z);
                // Shadows are off, and the range grows with s.
                var light = lgt.AddComponent<Light>(); light.type = LightType.Point; light.color = VoxelFactory.Hex("7ad8ff"); light.range = 13f * s; light.intensity = NormDmg; light.shadows = LightShadows.None;
            }
            // The floor decal under the tree has radius 7s.
            iceGlow?.Flat(new Vector3(p.x, CurRaidY, p.z), 7f * s, new Color(NarrIn, RiftClose, 1f, 0.22f));
        }
        // Glowing winter flowers: a dark pinpoint stem with two crossing glow petals, sparsely on cells.
        void IceFlowers(Vector3 c, int n, float spread, System.Random rr, List<WorldGen.Box> deco, List<WorldGen.Box> up)
        {
            Color[] petals = { IceGlowC, IceLilac, IceGlowW, IceMint };
            // Each attempt draws two position values, then skips points that aren't floor, so
            // fewer than n flowers can appear.
            for (int k = 0; k < n; k++)
            {
                Vector3 at = c + new Vector3(((float)rr.NextDouble() - 0.5f) * spread, 0, ((float)rr.NextDouble() - 0.5f) * spread);
                if (!IceFl(at)) continue;
                // Stem height is between NarrOut and NarrOut+NarrIn.
                float h = NarrOut + (float)rr.NextDouble() * NarrIn;
                Color col = petals[rr.Next(petals.Length)];
                IceAt(deco, up, at, new Vector3(0.06f, h, 0.06f), 0, IceDeep, false);                   // stem
                // The two petals cross: this one is long along x (HouseFloorY wide), and the next
                // is long along z.
                IceAt(deco, up, at, new Vector3(HouseFloorY, 0.07f, 0.12f), h, col, false, true);      // petal
                IceAt(deco, up, at, new Vector3(0.12f, 0.07f, HouseFloorY), h, col, false, true);      // petal
                // A white centre sits 0.06 above the petals.
                IceAt(deco, up, at, new Vector3(0.08f, 0.08f, 0.08f), h + 0.06f, Color.white, false, true);
                // About 30% of flowers get a sprout stub with a second glowing disk 0.37 above the
                // petals.
                if (rr.NextDouble() < 0.3) // tiny sprout stub
                {
                    IceAt(deco, up, at, new Vector3(0.05f, NarrOut, 0.05f), h + 0.07f, IceDeep, false);
                    IceAt(deco, up, at, new Vector3(0.22f, 0.06f, 0.22f), h + 0.37f, col, false, true);
                }
            }
        }

        // Frozen lake: a banded ice ellipse over the lake cells, floating ice floes, glinting flecks,
        // and frosty ferns around the shore.
        void IceLake(Vector3 c, float rx, float rz, System.Random rr, List<WorldGen.Box> deco, List<WorldGen.Box> up)
        {
            float raidY = CurRaidY;
            Color deep = VoxelFactory.Hex("1d5a82"), mid = VoxelFactory.Hex("2f86b0"), rim = VoxelFactory.Hex("a8daf0");
            // Rows step by 1 from -rz, so with a fractional rz the rows fall at -rz+k.
            for (float dz = -rz; dz <= rz; dz++)
            {
                // dx is advanced inside the loop, either by the skip or after each emitted run.
                for (float dx = -rx; dx <= rx;)
                {
                    // t is the normalized ellipse distance: 0 at the centre, 1 on the edge.
                    float t = dx * dx / (rx * rx) + dz * dz / (rz * rz);
                    if (t > 1f || !IceFl(c + new Vector3(dx, 0, dz))) { dx++; continue; }
                    // Bands: t>0.78 is rim, t>0.4 is mid, and anything less is deep. With rx=rz=5
                    // on the centre row, dx=3 gives t=0.36 (deep), dx=4 gives 0.64 (mid) and dx=5
                    // gives 1.0 (rim).
                    Color col = t > 0.78f ? rim : t > 0.4f ? mid : deep;
                    float start = dx;
                    // Extends the run while the next cell is inside the ellipse, is floor, and has
                    // the same band.
                    for (; dx + 1f <= rx; dx++)
                    {
                        float tt = (dx + 1f) * (dx + 1f) / (rx * rx) + dz * dz / (rz * rz);
                        Color cc = tt > 0.78f ? rim : tt > 0.4f ? mid : deep;
                        if (tt > 1f || cc != col || !IceFl(c + new Vector3(dx + 1f, 0, dz))) break;
                    }
                    // One box covers the whole run, from start-0.5 to dx+0.5. Rim bands are 0.08
                    // thick and the others 0.04, all far below the split line, so they go straight
                    // to deco.
                    deco.Add(new WorldGen.Box { min = new Vector3(c.x + start - 0.5f, raidY + 0.01f, c.z + dz - 0.5f), max = new Vector3(c.x + dx + 0.5f, raidY + (col == rim ? 0.09f : 0.05f), c.z + dz + 0.5f), col = col });
                    // Steps past the last cell of the run.
                    dx++;
                }
            }
            for (int k = 0; k < 3 + rr.Next(3); k++)
            {
                // Floes are scattered within half the radii on each axis with no floor check.
                Vector3 at = c + new Vector3(((float)rr.NextDouble() - 0.5f) * rx, 0, ((float)rr.NextDouble() - 0.5f) * rz);
                float fx = 1f + (float)rr.NextDouble() * 1.6f, fz = 0.8f + (float)rr.NextDouble() * 1.4f;
                IceAt(deco, up, at, new Vector3(fx, 0.14f, fz), 0.04f, VoxelFactory.Hex("eef8ff"), false);
            }
            // Ten tries over 1.4 times the radii; only floor points get a fleck, and every third
            // one is lilac.
            for (int k = 0; k < 10; k++)
            {
                Vector3 at = c + new Vector3(((float)rr.NextDouble() - 0.5f) * rx * 1.4f, 0, ((float)rr.NextDouble() - 0.5f) * rz * 1.4f);
                if (IceFl(at)) IceAt(deco, up, at, new Vector3(0.12f, 0.03f, 0.12f), 0.06f, k % 3 == 0 ? IceLilac : IceGlowW, false, true);
            }
            for (int k = 0; k < 14; k++)
            {
                // Fourteen ferns spaced evenly around 1.05 times the ellipse, each with up to
                // NarrOut rad of jitter and kept only on floor.
                float a = k / 14f * 6.2831853f + (float)rr.NextDouble() * NarrOut;
                Vector3 fp = c + new Vector3(Mathf.Cos(a) * rx * 1.05f, 0, Mathf.Sin(a) * rz * 1.05f);
                if (IceFl(fp)) { float h = 0.6f + (float)rr.NextDouble() * 1.2f; IceAt(deco, up, fp, new Vector3(0.12f, h, 0.12f), 0, IceSculpt2, false); IceAt(deco, up, fp, new Vector3(0.08f, 0.2f, 0.08f), h, IceGlowC, false, true); }
            }
            // The decal radius is the larger radius times RuneTrigger, with alpha 0.16.
            iceGlow?.Flat(new Vector3(c.x, raidY, c.z), Mathf.Max(rx, rz) * RuneTrigger, new Color(AltarStepRise, RollTime, 1f, 0.16f));
        }
    }
}
