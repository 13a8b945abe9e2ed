/*
 * Builds the low-detail distant terrain as flat lists of vertex-colored quads, and runs the
 * flying-mount controls, the fire dive and the checks that allow or refuse flight. BuildFar
 * samples a square grid around a center, emits a top quad for each solid cell, walls where a
 * neighbour is lower, optional props and far buildings, then publishes farV/farC/farT and sets
 * farReady; BuildFarOuter does the same for a fixed grid into foV/foC/foT. UpdateMountFlight runs
 * each frame: grounded it waits for takeoff, airborne it works out floor, ceiling, speed, bank and
 * roll, and LandMount ends flight. FlyDive is a coroutine that steers knockVel toward the aimed
 * point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using Unity.Services.Authentication;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace SelvaNex {
    public partial class WorldMode : MonoBehaviour {
        /// <summary>
        /// The grid spans 6144 units in n cells per side, centered on c; for n = 128 each cell is
        /// 48 units. Any exception is logged; farCenter is still set, but the arrays and farReady
        /// are left as they were.
        /// </summary>
        void BuildFar(WorldGen g, Vector3 c, int n, int maxBuildings, bool props) {
            try {
            float cell = 6144f / n;
            var top = new float[n * n];
            var dim = new Color[n * n];
            var hb = new bool[n * n];
            var col = new bool[n * n];
            float x0 = c.x - n * cell * .5f, z0 = c.z - n * cell * .5f;
            for (int iz = 0; iz < n; iz++) for (int ix = 0; ix < n; ix++) {
                int i = iz * n + ix;
                // Each cell is sampled at its center; rf marks solid ground, and hb[i] is a
                // per-cell flag that later zeroes prop density.
                bool rf = g.FarSampleExact(x0 + (ix + .5f) * cell, z0 + (iz + .5f) * cell, out float h, out var fc, out hb[i]);
                dim[i] = fc;
                col[i] = rf;
                // Heights snap to 3-unit steps, are lowered by StageH and floored at 0.39999998; h
                // = 10 gives Round(3.33) * 3 = 9, then 9 - StageH. Cells without ground get -9999,
                // but col is false for them, so they are never drawn.
                top[i] = rf ? Mathf.Max(.39999998f, Mathf.Round(h / 3f) * 3f - StageH) : -9999f;
            }
            var stone = new Color(.56f, .55f, .52f);
            var v = new List<Vector3>(n * n * 6); var vc = new List<Color32>(n * n * 6); var t = new List<int>(n * n * 9);
            // Appends four vertices with alpha forced to 255 and two triangles (0,1,2) and
            // (0,2,3); the winding decides which side faces out, so callers must pass corners in a
            // consistent order.
            void Quad(Vector3 q0, Vector3 q1, Vector3 q2, Vector3 q3, Color qc) {
                int b0 = v.Count;
                v.Add(q0); v.Add(q1); v.Add(q2); v.Add(q3);
                Color32 c32 = qc; c32.a = 255;
                vc.Add(c32); vc.Add(c32); vc.Add(c32); vc.Add(c32);
                t.Add(b0); t.Add(b0 + 1); t.Add(b0 + 2); t.Add(b0); t.Add(b0 + 2); t.Add(b0 + 3);
            }
            for (int iz = 0; iz < n; iz++) for (int ix = 0; ix < n; ix++) {
                int i = iz * n + ix; if (!col[i]) continue;
                float h = top[i]; float x = x0 + ix * cell, xe = x + cell, z = z0 + iz * cell, ze = z + cell;
                // Hashing the cell's world corner gives deterministic brightness jitter from 0.94
                // (low byte 0) to 1.06 (low byte 255), so a cell shades the same on every rebuild.
                uint hh = (uint)(Mathf.FloorToInt(x) * 73856093 ^ Mathf.FloorToInt(z) * 19349663);
                hh ^= hh >> PHay; hh *= 0x5BD1E995; hh ^= hh >> 15;
                float jit = 0.94f + (hh & 255) / 255f * 0.12f;
                var dc = dim[i] * jit;
                dc.a = 1f;
                Quad(new Vector3(x, h, z), new Vector3(x, h, ze), new Vector3(xe, h, ze), new Vector3(xe, h, z), dc * 1.04f);
                for (int d = 0; d < 4; d++) {
                    // d picks the neighbour: 0 is +x, 1 is -x, 2 is +z, 3 is -z.
                    int nix = ix + (d == 1 ? -1 : d == 0 ? 1 : 0), niz = iz + (d == 3 ? -1 : d == 2 ? 1 : 0);
                    // Off-grid neighbours count as the same height, so the grid rim gets no wall;
                    // a neighbour without ground counts as -1, so the wall runs down to y = -1.
                    float nh = nix < 0 || niz < 0 || nix >= n || niz >= n ? h : (col[niz * n + nix] ? top[niz * n + nix] : -1f);
                    // Only the higher cell emits the shared wall, so each step is drawn once.
                    if (nh >= h - .01f) continue;
                    float drop = h - nh;
                    // Walls fade toward stone with the drop: up to 8 units keeps the cell color,
                    // 38 or more is full stone, 23 is halfway. X-facing walls are darkened by
                    // 0.74, z-facing ones by TrSitHeight.
                    var grass = Color.Lerp(dim[i], stone, Mathf.Clamp01((drop - 8f) / 30f)) * jit * (d < 2 ? .74f : TrSitHeight);
                    if (dim[i].r > .9f && dim[i].g > .9f) grass = Color.Lerp(grass, new Color(.8f, .84f, .9f), .5f); // neve na borda também
                    if (d == 0) Quad(new Vector3(xe, nh, z), new Vector3(xe, h, z), new Vector3(xe, h, ze), new Vector3(xe, nh, ze), grass);
                    else if (d == 1) Quad(new Vector3(x, nh, ze), new Vector3(x, h, ze), new Vector3(x, h, z), new Vector3(x, nh, z), grass);
                    else if (d == 2) Quad(new Vector3(xe, nh, ze), new Vector3(xe, h, ze), new Vector3(x, h, ze), new Vector3(x, nh, ze), grass);
                    else Quad(new Vector3(x, nh, z), new Vector3(x, h, z), new Vector3(xe, h, z), new Vector3(xe, nh, z), grass);
                }
            }
            // Adereços sobre o relevo: cabanas e rochas
            for (int iz = 0; iz < n; iz++) for (int ix = 0; ix < n; ix++) {
                    int i = iz * n + ix; if (!col[i]) continue;
                    float h = top[i]; float x = x0 + ix * cell, z = z0 + iz * cell;
                    // With props false the rest of this pass is skipped for every cell.
                    if (!props) continue;
                    uint hp = (uint)(Mathf.FloorToInt(x) * 73856093 ^ Mathf.FloorToInt(z) * 19349663);
                    hp ^= hp >> PHay; hp *= 0x5BD1E995; hp ^= hp >> 15;
                    var geo = dim[i];
                    // The sampled color picks one class: altar when all channels exceed RiftClose,
                    // ashy when green dominates, boneyard for near-grey colors darker than
                    // RollTime above GalHoldZ1. The negations keep the classes exclusive.
                    bool altar = geo.r > RiftClose && geo.g > RiftClose && geo.b > RiftClose;
                    bool ashy = geo.g > geo.r * 1.15f && geo.g > geo.b * 1.05f && !altar;
                    bool boneyard = !altar && !ashy && Mathf.Abs(geo.r - geo.g) < .06f && Mathf.Abs(geo.g - geo.b) < .08f && geo.r < RollTime && h > GalHoldZ1;
                    // pj takes hash bits 8 to 17 as a value from 0 to 1 and is compared against
                    // the density to decide whether this cell gets props.
                    float pj = (float)((hp >> 8) & 1023u) / 1023f;
                    // Darker ashy cells (g < 0.5) start at 0.75 and lighter ones at 0.28. hb or
                    // real detail at the cell center clears the density; lighter ashy cells above
                    // 25 are raised to 0.6.
                    float dens = ashy ? (geo.g < .5f ? .75f : .28f) : 0f;
                    if (hb[i]) dens = 0f;
                    else if (g.HasRealDetail(x + cell * .5f, z + cell * .5f)) dens = 0f;
                    else if (ashy && geo.g >= .5f && h > 25f) dens = .6f;
                    if (ashy && pj < dens && h > 2f) {
                        // Darker cells get two boxes and lighter ones one; mixing q into a fresh
                        // hash places each box differently.
                        int mp = geo.g < .5f ? 2 : 1;
                        for (int q = 0; q < mp; q++) {
                            uint hq = hp * (uint)(q + 3) + 0x9E3779B9u;
                            hq ^= hq >> 15; hq *= 0x2C1B3C6D; hq ^= hq >> 12;
                            // Offsets keep a 3-unit margin, landing from 3 to cell - 3 inside the
                            // cell.
                            float bx = 3f + (hq & 255u) / 255f * (cell - 6f), bz = 3f + ((hq >> 8) & 255u) / 255f * (cell - 6f);
                            float bw = GainLife + ((hq >> 16) & 15u) / 15f * 2.4f;
                            float bh = 5f + ((hq >> 20) & 15u) / 15f * 6f;
                            var bcH = Color.Lerp(geo, new Color(.12f, NarrOut, .12f), .55f) * (RiftClose + ((hq >> 24) & 15u) / 15f * AltarStepRise);
                            // The local Quad is passed in as a delegate, so the boxes go into the
                            // same vertex, color and index lists as the terrain.
                            FarBox(new System.Action<Vector3, Vector3, Vector3, Vector3, Color>(Quad),
                                new Vector3(x + bx, h + 1.2f, z + bz), bw, bh, bcH);
                        }
                    } else if (boneyard && pj < .18f) {
                        // A boneyard cell gets one box with a 4-unit margin, and pj also scales
                        // its size, height and brightness.
                        float bx = 4f + ((hp >> 4) & 7u) / 7f * (cell - 8f), bz = 4f + ((hp >> PEmber) & 7u) / 7f * (cell - 8f);
                        FarBox(new System.Action<Vector3, Vector3, Vector3, Vector3, Color>(Quad),
                            new Vector3(x + bx, h - .5f, z + bz), 3f + pj * 10f, 2.5f + pj * 8f, stone * (RiftClose + pj)); // crânio claro
                    }
                }
            // Casas/barracões do mundo pequeno: volumes claros
            var bs = new List<WorldGen.Box>();
            // FarBuildings fills bs with boxes inside the grid bounds, up to maxBuildings.
            g.FarBuildings(x0, z0, x0 + n * cell, z0 + n * cell, bs, maxBuildings);
            foreach (var b in bs) {
                var bc = (Color)b.col; bc.a = 1f;
                float x0b = b.min.x, x1b = b.max.x, y0b = b.min.y, y1b = b.max.y, z0b = b.min.z, z1b = b.max.z;
                // Each building gets a roof and four walls but no floor, shaded like the terrain:
                // roof 1.08, x walls 0.74, z walls TrSitHeight.
                var roof = bc * 1.08f; roof.a = 1f;
                Quad(new Vector3(x0b, y1b, z0b), new Vector3(x0b, y1b, z1b), new Vector3(x1b, y1b, z1b), new Vector3(x1b, y1b, z0b), roof);
                Quad(new Vector3(x1b, y0b, z0b), new Vector3(x1b, y1b, z0b), new Vector3(x1b, y1b, z1b), new Vector3(x1b, y0b, z1b), bc * .74f);
                Quad(new Vector3(x0b, y0b, z1b), new Vector3(x0b, y1b, z1b), new Vector3(x0b, y1b, z0b), new Vector3(x0b, y0b, z0b), bc * .74f);
                Quad(new Vector3(x1b, y0b, z1b), new Vector3(x1b, y1b, z1b), new Vector3(x0b, y1b, z1b), new Vector3(x0b, y0b, z1b), bc * TrSitHeight);
                Quad(new Vector3(x0b, y0b, z0b), new Vector3(x0b, y1b, z0b), new Vector3(x1b, y1b, z0b), new Vector3(x1b, y0b, z0b), bc * TrSitHeight);
            }
            // farReady is set only after all three arrays and farCenter are assigned.
            farV = v.ToArray(); farC = vc.ToArray(); farT = t.ToArray();
            farTCount = t.Count; farCenter = c;
            farReady = true;
            } catch (Exception e) { Debug.LogException(e); farCenter = c; }
        }
        /// <summary>
        /// b is the bottom center, half the half-width on x and z, hgt the height; the top is
        /// brightened by 1.12 and the walls shaded as in BuildFar.
        /// </summary>
        static void FarBox(Action<Vector3, Vector3, Vector3, Vector3, Color> Quad, Vector3 b, float half, float hgt, Color c) {
            float x0 = b.x - half, x1 = b.x + half, z0 = b.z - half, z1 = b.z + half, y0 = b.y, y1 = b.y + hgt;
            var bc = c * 1.12f; bc.a = 1f;
            Quad(new Vector3(x0, y1, z0), new Vector3(x0, y1, z1), new Vector3(x1, y1, z1), new Vector3(x1, y1, z0), bc);
            Quad(new Vector3(x1, y0, z0), new Vector3(x1, y1, z0), new Vector3(x1, y1, z1), new Vector3(x1, y0, z1), c * .74f);
            Quad(new Vector3(x0, y0, z1), new Vector3(x0, y1, z1), new Vector3(x0, y1, z0), new Vector3(x0, y0, z0), c * .74f);
            Quad(new Vector3(x1, y0, z1), new Vector3(x1, y1, z1), new Vector3(x0, y1, z1), new Vector3(x0, y0, z1), c * TrSitHeight);
            Quad(new Vector3(x0, y0, z0), new Vector3(x0, y1, z0), new Vector3(x1, y1, z0), new Vector3(x1, y0, z0), c * TrSitHeight);
        }
        /// <summary>
        /// Covers a fixed 500 by 300 grid of 48-unit cells from (-17200, -7200), so x runs to 6800
        /// and z to 7200. Only cells whose raw height is above 22 are drawn. Errors are logged, and
        /// farOuterReady then stays unset.
        /// </summary>
        void BuildFarOuter(WorldGen g) {
            // Scaled colors such as dc * 1.04 can go above 1, so each channel is clamped to 0..255
            // before the byte cast.
            Color32 C32(Color cc) => new Color32((byte)Mathf.Clamp(cc.r * 255f, 0, 255), (byte)Mathf.Clamp(cc.g * 255f, 0, 255),
                (byte)Mathf.Clamp(cc.b * 255f, 0, 255), 255);
            try {
                const float cell = 48f, x0 = -17200f, z0 = -7200f;
                int n = 500, nz = 300; // 500x300
                var top = new float[n * nz]; var dim = new Color[n * nz]; var col = new bool[n * nz];
                for (int iz = 0; iz < nz; iz++) for (int ix = 0; ix < n; ix++) {
                        int i = iz * n + ix;
                        bool rf = g.FarSample(x0 + (ix + .5f) * cell, z0 + (iz + .5f) * cell, out float h, out var fc);
                        dim[i] = fc;
                        // Heights snap to 3-unit steps and drop 6; cells without ground take
                        // GalHoldZ0.
                        top[i] = rf ? Mathf.Round(h / 3f) * 3f - 6f : GalHoldZ0;
                        col[i] = rf && h > 22f;
                    }
                var stone = new Color(.56f, .55f, .52f);
                var v = new List<Vector3>(200000); var vc = new List<Color32>(200000); var t = new List<int>(300000);
                void Quad(Vector3 a, Vector3 b, Vector3 cc, Vector3 d, Color c) {
                    int b0 = v.Count;
                    v.Add(a); v.Add(b); v.Add(cc); v.Add(d);
                    var c32 = C32(c);
                    vc.Add(c32); vc.Add(c32); vc.Add(c32); vc.Add(c32);
                    t.Add(b0); t.Add(b0 + 1); t.Add(b0 + 2); t.Add(b0); t.Add(b0 + 2); t.Add(b0 + 3);
                }
                for (int iz = 0; iz < nz; iz++) for (int ix = 0; ix < n; ix++) {
                        int i = iz * n + ix; if (!col[i]) continue;
                        float h = top[i];
                        float x = x0 + ix * cell, xe = x + cell, z = z0 + iz * cell, ze = z + cell;
                        // This hash uses grid indices, not world coordinates as in BuildFar.
                        uint hh = (uint)(ix * 73856093 ^ iz * 19349663);
                        hh ^= hh >> PHay; hh *= 0x5BD1E995; hh ^= hh >> 15;
                        float jit = 0.94f + (hh & 255) / 255f * 0.12f;
                        var dc = dim[i] * jit;
                        dc.a = 1f;
                        Quad(new Vector3(x, h, z), new Vector3(x, h, ze), new Vector3(xe, h, ze), new Vector3(xe, h, z), dc * 1.04f);
                        for (int d = 0; d < 4; d++) {
                            int nix = ix + (d == 1 ? -1 : d == 0 ? 1 : 0), niz = iz + (d == 3 ? -1 : d == 2 ? 1 : 0);
                            // Off-grid neighbours use GalHoldZ0. An undrawn neighbour uses the
                            // lower of its own top and h - 8, so a wall is at least 8 units tall:
                            // h = 30 with a neighbour top of 18 gives 18, while a neighbour top of
                            // 25 gives 22.
                            float nh = nix < 0 || niz < 0 || nix >= n || niz >= nz ? GalHoldZ0 : (col[niz * n + nix] ? top[niz * n + nix] : Mathf.Min(top[niz * n + nix], h - 8f));
                            if (nh >= h - .01f) continue;
                            float drop = h - nh;
                            var grass = Color.Lerp(dim[i], stone, Mathf.Clamp01((drop - 8f) / 30f)) * jit * (d < 2 ? .74f : TrSitHeight);
                            if (dim[i].r > .9f && dim[i].g > .9f) grass = Color.Lerp(grass, new Color(.8f, .84f, .9f), .5f);
                            if (d == 0) Quad(new Vector3(xe, nh, z), new Vector3(xe, h, z), new Vector3(xe, h, ze), new Vector3(xe, nh, ze), grass);
                            else if (d == 1) Quad(new Vector3(x, nh, ze), new Vector3(x, h, ze), new Vector3(x, h, z), new Vector3(x, nh, z), grass);
                            else if (d == 2) Quad(new Vector3(xe, nh, ze), new Vector3(xe, h, ze), new Vector3(x, h, ze), new Vector3(x, nh, ze), grass);
                            else Quad(new Vector3(x, nh, z), new Vector3(x, h, z), new Vector3(xe, h, z), new Vector3(xe, nh, z), grass);
                        }
                    }
                foV = v.ToArray(); foC = vc.ToArray(); foT = t.ToArray();
                farOuterReady = true;
            } catch (Exception e) { Debug.LogException(e); }
        }
        /// <summary>
        /// A flying mount needs bit i of flyMounts, or a GM; a ground mount is owned when free
        /// (price 0 or less) or when bit i of groundMounts is set.
        /// </summary>
        bool MountOwned(int i)
            => Companions.IsFlying(i) ? (Save.flyMounts & (1 << i)) != 0 || WorldNet.IsGM
               : Companions.Mount(i).price <= 0 || (Save.groundMounts & (1 << i)) != 0;
        int MountsOwnedCount() { int n = 0; for (int i = 0; i < Companions.Mounts.Length; i++) if (MountOwned(i)) n++; return n; }
        /// <summary>
        /// All five conditions must hold: a player, mounted, a live mount object, a non-negative
        /// Save.mount, and a flying kind.
        /// </summary>
        bool OnFlyingMount => player != null && player.mounted && myMount != null && Save.mount >= 0 && Companions.IsFlying(Save.mount);

        // Montaria voadora: a solta no chão ou em queda. Sobe; no ar voa pra
        // frente; Q dá um surto de aceleração; E faz uma evasão; pousa no chão.
        void UpdateMountFlight(float dt, bool canInput) {
            // player is read without a null check, so callers must only run this with a player
            // present.
            var pos = player.transform.position;
            var m = Companions.Mount(Save.mount);
            bool tryUp = canInput && InputUtil.KeyDown(AVKey.Space);
            // On the ground all flight state is cleared; takeoff needs Space, the mountTakeoffAt
            // cooldown to have passed and no Tower winds. lastFacing is seeded so the first
            // yaw-rate sample is not a spike.
            if (!mountAir) {
                Hud.FlyMode = false;
                if (player.flying) { player.flying = false; player.flyInput = 0f; player.flyTilt = Quaternion.identity; }
                if (tryUp && Time.time < mountTakeoffAt) {
                    // montaria ainda respira do vôo anterior: explica em vez de tremer sozinha
                    Fx.Text("A montaria está recuperando o fôlego", pos + Vector3.up * 2.8f, new Color(1, .85f, .6f), .8f, .9f);
                    return;
                }
                if (tryUp && !TowerNoFly(pos)) {
                    mountAir = true; player.flying = true; player.vy = 9f;
                    lastFacing = player.facing;
                    Sfx.Play(Snd.WingOpen, .85f, .8f); Sfx.Play(Snd.Wind, .5f, .9f);
                    using (NetSync.Local()) Fx.Ring(pos, .6f, m.glow, 40, 12f, .2f, .3f, .6f);
                }
                return;
            }
            // Checked every airborne frame, so flying into the Tower zone forces a landing at
            // once.
            if (TowerNoFly(pos)) { Toast("Ventos da Torre", "fortes demais para voar: a montaria pousou", C("")); LandMount(); return; }
            // Mar aberto: lá os navios são mais rápidos — a montaria pesa as asas.
            bool sea = !inSky && NearOpenSea(pos);
            // seaSlowTold limits the sea warning to one toast.
            if (sea && !seaSlowTold) { seaSlowTold = true; Toast("Vento do mar", "sobre o mar aberto a montaria voa mais devagar: os navios são mais rápidos", C("8ad0ff")); }
            Hud.FlyMode = true; player.flying = true;
            float v = 0f;
            // Space adds +1 and Shift adds -1 unless minus is pressed, so holding both gives 0.
            if (canInput && InputUtil.KeyHeld(AVKey.Space)) v += 1f;
            if (canInput && InputUtil.KeyHeld(AVKey.Shift) && !MinusDown()) v -= 1f;
            // The floor is 170 in the sky, the generator ground otherwise (at least RuneTrigger),
            // or pos.y - 2 without a generator; a 3-unit ray down raises it onto roofs and rocks.
            float ground = inSky ? 170f : gen != null ? gen.Ground(pos.x, pos.z) : pos.y - 2f;
            if (!inSky) ground = Mathf.Max(ground, RuneTrigger);
            // Telhados e rochas acima do solo conhecido do WorldGen: o raio lê
            // esse piso sem trocar o piso principal.
            if (Physics.Raycast(pos + Vector3.up * .3f, Vector3.down, out var gpRay, 3f))
                ground = Mathf.Max(ground, gpRay.point.y);
            float alt = pos.y - ground;
            // Where the generator ground is below -20, descending does not land the mount.
            bool galAbyss = !inSky && gen != null && gen.Ground(pos.x, pos.z) < -20f;
            if (v < 0f && !galAbyss) {
                // descendo: no chão ou já quase, pousa
                if (alt < .35f || player.Grounded) { LandMount(); return; }
            }
            // Near the ground with no input there is a gentle lift, from 0.8 at the floor to 0.2
            // at 1.6 units; at alt 0.8 it is 0.5.
            if (alt < 1.6f && v == 0f) v = Mathf.Lerp(.8f, .2f, alt / 1.6f);
            // Above the ceiling (280 in the sky, otherwise FlyTerrainTop plus HeroRaidDrop)
            // climbing is cancelled, but descent is still allowed.
            float flyTop = inSky ? 280f : FlyTerrainTop(pos, ground) + HeroRaidDrop;
            if (pos.y > flyTop && v > 0) v = 0f;
            // v = 1 becomes 1.25 and v = -1 becomes -1.25, inside the -1.3..1.4 clamp.
            player.flyInput = Mathf.Clamp(v * 1.25f, -1.3f, 1.4f);
            // Boost has a 7 s cooldown and lasts 3.2 s. Evade has a 2.5 s cooldown, pushes 10
            // sideways and 12 forward, gives 5 s of 1.2x speed and starts the roll.
            if (canInput && InputUtil.KeyDown(AVKey.Q) && boostCd <= 0f) {
                boostCd = 7f; boostT = 3.2f;
                Sfx.Play(Snd.WingOpen, .8f, .9f); Sfx.Play(Snd.Wind, .6f, 1.2f);
                using (NetSync.Local()) { Fx.Ring(pos + Vector3.up * 1.5f, .8f, m.glow, 40, 16f, .22f, NarrOut, .5f); Fx.Burst(pos + Vector3.up * 1.5f, m.detail, 24, 10f, .16f, .5f, 0f, .6f); }
            }
            if (canInput && InputUtil.KeyDown(AVKey.E) && evadeCd <= 0f) {
                evadeCd = 2.5f; rollT = 0f; evadeSpdT = 5f; rollDir = Random.value < .5f ? 1f : -1f;
                Vector3 side = Vector3.Cross(Vector3.up, player.facing).normalized * rollDir;
                player.knockVel += side * 10f + player.facing * 12f;
                Sfx.Play(Snd.Wind, .7f, 1.3f);
            }
            Hud.FlyCd[0] = boostCd; Hud.FlyCd[1] = evadeCd;
            // Only the effect timers count down here; boostCd and evadeCd are not reduced in this
            // method.
            boostT -= dt; evadeSpdT -= dt;
            bool boost = boostT > 0f;
            // With m.speed = 2 the base speed is 15.5 * 2 = 31; boost makes it 54.25 and evade
            // makes that 65.1. Over open sea it is capped at 22, or 28 while boosting.
            float baseSp = 15.5f * Mathf.Max(1.6f, m.speed); // andando ~9.7*1.6=15.5: acompanha, sem isso "cai" pra trás
            player.flySpeed = (boost ? baseSp * 1.75f : baseSp) * (evadeSpdT > 0f ? 1.2f : 1f);
            if (sea) player.flySpeed = Mathf.Min(player.flySpeed, boost ? 28f : 22f);
            // Yaw rate in degrees per second comes from the change in facing. The bank target is
            // -0.12 times it, clamped to ±30 (100°/s gives -12), eased in at rate 5.
            float yawRate = lastFacing.sqrMagnitude > .01f ? Vector3.SignedAngle(lastFacing, player.facing, Vector3.up) / Mathf.Max(dt, .0001f) : 0f;
            lastFacing = player.facing;
            flyBank = Mathf.Lerp(flyBank, Mathf.Clamp(-yawRate * .12f, -30f, 30f), 1f - Mathf.Exp(-dt * 5f));
            // The pitch target is 8 when boosting or 3 otherwise, scaled by move input, minus 8
            // per unit of vertical intent.
            flyPitch = Mathf.Lerp(flyPitch, (boost ? 8f : 3f) * Mathf.Clamp01(Combat.Flat(player.cmd.move).magnitude) - v * 8f, 1f - Mathf.Exp(-dt * 4f));
            float roll = 0f;
            // The roll runs from rollT 0 to RollTime as a smoothstep of 0 to 360 degrees in
            // rollDir, then rollT = -1 marks it idle.
            if (rollT >= 0f) { rollT += dt; float a = Mathf.Clamp01(rollT / RollTime); roll = Mathf.SmoothStep(0f, 360f, a) * rollDir; if (a >= 1f) rollT = -1f; }
            player.flyTilt = Quaternion.Euler(flyPitch, 0f, flyBank + roll);
            float spd = Combat.Flat(player.cmd.move).magnitude * player.flySpeed;
            // Wind motes are more likely at higher speed (full at 12 and above) and when boosting;
            // scaling by dt keeps the rate steady across frame rates.
            if (Random.value < dt * (boost ? 45f : 12f) * Mathf.Clamp01(spd / 12f))
                using (NetSync.Local()) Fx.Mote(pos + Vector3.up * 2.5f + Random.insideUnitSphere * 5f, -player.facing * (boost ? 26f : 12f), new Color(1, 1, 1, .5f), new Color(1, 1, 1, 0), .06f, .45f);
        }
        // ==== Mergulho / Fênix (tecla F, com montaria voadora ou Espada Voadora) ====
        // Sobe, mira o cursor, vem em rasante atropelando/queimando e, se
        // acertou alguém, rebate de volta ao céu — um para cima e para baixo.
        bool CanFlyDive => !flyDiving && diveCd <= 0f && player != null && player.IsAlive
                           && ((OnFlyingMount && mountAir) || mySword != null);
        /// <summary>
        /// Sets flyDiving and a 3.5 s diveCd at the start and clears flyDiving after the loop,
        /// which ends when the player is gone, dead, or has reached the target.
        /// </summary>
        IEnumerator FlyDive() {
            flyDiving = true; diveCd = 3.5f;
            var p = player;
            float lift = 0f;                                      // quanto essa passada jà encurtou na subida
            Vector3 planStart = p.transform.position;
            float planLen = 0f;
            using (NetSync.Local()) Fx.Buff(p.transform.position, new Color(1f, .45f, .1f), .5f);
            Sfx.Play(Snd.WingOpen, .9f, .9f); Sfx.Play(Snd.Wind, .7f, .8f);
            while (p != null && p.IsAlive) {
                Vector3 pos = p.transform.position;
                // alvo: o cursor projetado no chão (se o jogador não olha pra baixo,
                // cai numa frente rasteira) — permite achatar na horizontal.
                float tgY = gen != null ? gen.Ground(pos.x, pos.z) : 0f;
                // The target is 600 units along the aim on x and z; its y is the ground under the
                // player, not under the target.
                Vector3 tgt = new Vector3(pos.x + p.cmd.aimWorld.x * 600f, tgY,
                                          pos.z + p.cmd.aimWorld.z * 600f);
                // The ray starts 6 units above the player's height over the target and reaches 160
                // down, lifting the target onto a roof or peak above the ground.
                if (Physics.Raycast(new Vector3(tgt.x, pos.y + 6f, tgt.z), Vector3.down, out var gh, 160f)
                    && gh.point.y > tgt.y + .5f) tgt.y = gh.point.y; // mira no telhado/pico
                // An aim with sqrMagnitude at most 0.04 raises the target 3 units.
                if (p.cmd.aimWorld.sqrMagnitude <= .04f) tgt.y += 3f; // sem mira: cai levemente de volta
                // The dive stops once the horizontal distance is 2 units or less; until then each
                // frame hits foes around the target.
                bool stop = Combat.Flat(tgt - pos).magnitude <= 2f;
                if (!stop) NetRaid.KillFoeAt(0, 1000f, Vector3.zero, tgt, 3.8f, 2000f, false, true);
                // Mathf.Max keeps the mount index non-negative for the sword dive. For a mount
                // with speed 1 this is 15.5 * 1.6 * 1.9 = 47.12.
                float up = 15.5f * Mathf.Max(1.6f, Companions.Mount(Mathf.Max(0, Save.mount)).speed) * 1.9f;
                // Heads 4 units above the target and is applied through knockVel; it is zero only
                // once stopped and grounded.
                Vector3 v = stop && p.Grounded ? Vector3.zero
                          : ((tgt + Vector3.up * 4f) - pos).normalized * up;
                p.knockVel = v;
                // Effects run every third frame to limit the spawn rate.
                if (Time.frameCount % 3 == 0) {
                    // rastro de fogo descendo até onde mirou
                    using (NetSync.Local())
                        Fx.Explosion(pos + Vector3.up * 1.5f, .6f, new Color(1f, .45f, .1f), 1f);
                    Prop(pos + new Vector3(0, .2f, 0), stop ? pos + Vector3.up * 1.7f : tgt + Vector3.up * 1.2f, .68f, .82f, .05f * (stop && p.Grounded ? 4f : 1f), null, false);
                }
                // lift adds up the climb until it reaches 4 units; the frame that crosses 4 moves
                // the transform and the active character to the predicted position once.
                if (!stop && lift < 4f) {
                    float before = planLen;
                    pos += v * Time.deltaTime; Fx.Smoke(pos, .15f);
                    planLen += v.magnitude * Time.deltaTime; lift += up * Time.deltaTime;
                    if (lift >= 4f) {
                        p.transform.position = pos;
                        p.chars[p.target].transform.position = pos;
                        yield return null;
                        continue;
                    }
                }
                if (stop) break;                                  // chegou ao alvo: fim do rasante
                yield return null;
            }
            flyDiving = false;
        }
        /// <summary>
        /// mountAir and the HUD flag are reset before the player null check, so they clear even
        /// with no player.
        /// </summary>
        void LandMount() {
            mountAir = false;
            Hud.FlyMode = false;
            if (player == null) return;
            player.flying = false; player.flyInput = 0f; player.flyTilt = Quaternion.identity;
            flyPitch = flyBank = 0f;
            var p = player.transform.position;
            using (NetSync.Local()) Fx.Ring(p, .6f, new Color(.85f, .8f, .7f, .7f), 30, 8f, .16f, .2f, .4f);
        }
        /// <summary>
        /// Reserves a 22-unit radius around the stable.
        /// </summary>
        void ReserveStable() => Reserve(StablePos.x, StablePos.z, 22f);
        /// <summary>
        /// Checks run in order and the first failure sets why; below level 50 the message names
        /// level 50, otherwise it points to the skill tree.
        /// </summary>
        bool CanSword(out string why) {
            why = "";
            if (!Save.swordArt) { why = Save.level < 50 ? "A Espada Voadora libera no nível " + 50 : "Aprenda a Espada Voadora na árvore de habilidades (K)"; return false; }
            if (inDungeon) { why = "Não dá para voar na masmorra"; return false; }
            if (InCombat) { why = "Em combate! Espere alguns segundos para invocar a espada"; return false; }
            if (player == null || dead || onBoat || player.swimming || player.sitting || Riding) { why = "Agora não"; return false; }
            if (curTavern != null) { why = "Dentro de casa, não!"; return false; }
            if (TowerNoFly(player.transform.position)) { why = "Os ventos da Torre do Firmamento não deixam voar aqui"; return false; }
            return true;
        }
        /// <summary>
        /// Counts the point itself or any of 8 points 10 units around it, 45 degrees apart.
        /// </summary>
        bool NearOpenSea(Vector3 p) {
            if (inSky || gen == null) return false;
            if (WideSea(p.x, p.z)) return true;
            for (int i = 0; i < 8; i++) {
                float a = i * Mathf.PI / 4f;
                if (WideSea(p.x + Mathf.Cos(a) * 10f, p.z + Mathf.Sin(a) * 10f)) return true;
            }
            return false;
        }
        /// <summary>
        /// Needs open sea at the point and at least 6 of 8 probes at ExploreRadius to be deep.
        /// </summary>
        bool WideSea(float x, float z) {
            if (!gen.IsOpenSea(x, z)) return false;
            int deep = 0;
            for (int i = 0; i < 8; i++) {
                float a = i * Mathf.PI / 4f;
                if (gen.IsDeep(x + Mathf.Cos(a) * ExploreRadius, z + Mathf.Sin(a) * ExploreRadius)) deep++;
            }
            return deep >= 6;
        }
        /// <summary>
        /// Prefers the worn back item if it is valid, back-slot and owned, then the first owned
        /// back item, else -1.
        /// </summary>
        int WingChoice() {
            int made = EpicGear.Worn(Save.look, EpicSlot.Back);
            if (made >= 0 && made < EpicGear.All.Length && EpicGear.All[made].slot == EpicSlot.Back && EpicGear.Owned(made)) return made;
            for (int i = 0; i < EpicGear.All.Length; i++)
                if (EpicGear.All[i].slot == EpicSlot.Back && EpicGear.Owned(i)) return i;
            return -1;
        }
        /// <summary>
        /// Refreshes earned gear before WingChoice, so freshly earned wings count.
        /// </summary>
        bool CanWings(out string why) {
            why = "";
            if (!Save.swordArt) {
                why = Save.level < 50 ? "A Montaria Voadora libera no nível " + 50 : "Aprenda a Montaria Voadora na árvore de habilidades (K)";
                return false;
            }
            EpicGear.CheckEarned();
            if (WingChoice() < 0) { why = "Você ainda não tem asas"; return false; }
            if (inDungeon) { why = "Não dá para voar na masmorra"; return false; }
            if (player == null || dead || onBoat || player.swimming || player.sitting || Riding) { why = "Agora não"; return false; }
            if (curTavern != null) { why = "Dentro de casa, não!"; return false; }
            if (TowerNoFly(player.transform.position)) { why = "Os ventos da Torre do Firmamento não deixam voar aqui"; return false; }
            return true;
        }
        // Menos, em qualquer outra língua sem InputManager antigo (só o do teclado vale)
        static bool MinusDown() => InputUtil.KeyDown(AVKey.Minus) || InputUtil.KeyDown(AVKey.NumMinus);
        /// <summary>
        /// True when the save prefers the sword, or when the skill is learned but no wings are
        /// owned.
        /// </summary>
        bool FlyPickSword => Save.flySword || (Save.swordArt && WingChoice() < 0);
        /// <summary>
        /// Priority: wings out dismiss them, a sword out is toggled off, and a pending wingsReady
        /// is cleared; on the normal press that only plays a sound and returns. Otherwise alt flips
        /// the preference, giving the sword when FlyPickSword differs from alt.
        /// </summary>
        void ToggleFlyMount(bool alt = false) {
            if (player == null) return;
            if (wingsOn) { DismissWings(true); return; } // asas guardam: sem o menu de escolha
            if (mySword != null) { ToggleSword(); return; }
            if (wingsReady) { wingsReady = false; if (!alt) { Sfx.Play(Snd.Wind, .5f, 1.3f); return; } }
            if (FlyPickSword != alt) ToggleSword(); else ToggleWings();
        }
    }
}
