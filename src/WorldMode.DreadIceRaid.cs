/*
 * Builds the decorative geometry for two raids: the Dread throne hall, its entrance and its
 * outdoor portal, plus the Ice Tomb entrance and the shape of its caves and tunnels. The raid-room
 * methods test the floor with RdFl and the ceiling with RdCeil, place boxes with RdAbs at heights
 * measured from CurRaidY, and add glow decals through rdPools, which must already be set when they
 * run. They also record decor spots with MarkRaidDecor. BuildRaidPortalDread creates rdPortal and
 * rdPools itself, fills them, builds meshes under a new object and then sets both fields back to
 * null. The ice methods add portal effects and an interactable that starts the raid, and give
 * noise-based tests for cave outlines, tunnel widths and tunnel offsets.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SelvaNex
{
    // Decoracao dos raids Dread e Tumba de Gelo.
    public partial class WorldMode
    {
        // ================= Raid da Dread Peak =================
        // Salao do trono: plataforma em degraus no fundo, arco de plasma, colunas de vertebras,
        // anel de braseiros junto as paredes e trilhas de runas no piso.
        void DreadThroneHall(RaidRoom room)
        {
            // Every height below is an offset from this raid floor level.
            float Y = CurRaidY;
            Vector3 c = room.center;
            // Paleta: plasma roxo + pedra escura.
            Color plasma = VoxelFactory.Hex("b46bff");
            Color plasmaHot = VoxelFactory.Hex("e0c8ff");
            Color dark1 = VoxelFactory.Hex("1c1626"), dark2 = VoxelFactory.Hex("2e2638"), dark3 = VoxelFactory.Hex("3a3046");
            // Finds the depth of the hall's far wall by stepping along +z from 30 up to hx+12 and
            // stopping at the first point with no floor. If every step has floor, the depth stays
            // hx; for example, hw 20 gives hx 40 and tests k from 30 to 51.
            float hx = room.hw * 2f;
            float tcap = hx + 12f;
            float halcov = hx;
            for (float k = 30f; k < tcap; k++)
                if (!RdFl(c + new Vector3(0f, 0f, k))) { halcov = k; break; }
            // The throne sits TrRibWide in front of that wall, and it is skipped entirely when
            // that spot has no floor.
            Vector3 tcen = c + new Vector3(0f, 0f, halcov - TrRibWide);
            if (RdFl(tcen))
            {
                // Scale factor from the ceiling: a ceiling of 21 gives (21-1.2)/19.8 = 1, and a
                // ceiling of 10 gives 0.44, which is clamped up to 0.55. Only heights and vertical
                // sizes use it; widths stay fixed.
                float s = Mathf.Clamp((RdCeil(tcen) - 1.2f) / 19.8f, 0.55f, 1f);
                // Turns a layout height designed for a full-height room into an absolute height,
                // so the whole throne stack shrinks evenly under a low ceiling.
                float SY(float bs) { return Y + bs * s; }
                RdAbs(tcen, new Vector3(12f, 1.4f * s, 6f), Y, dark3, false, true);                                        // base do trono
                RdAbs(tcen + new Vector3(0f, 0f, -3.02f), new Vector3(9f, AltarStepRise, 0.06f), SY(0.55f), RdGlow(plasma, 210), true);
                RdAbs(tcen, new Vector3(8f, 4f * s, 4f), SY(1.4f), dark2, false, true);                                    // degrau baixo
                RdAbs(tcen, new Vector3(7f, 4f * s, RippleSpeed), SY(KDrumZ), dark2, false, true);                         // degrau medio
                RdAbs(tcen, new Vector3(6.2f, 3f * s, GalHoldY), SY(9.4f), dark2, false, true);                            // plataforma alta (pedestal)
                for (int co = -3; co <= 3; co++)                                                              // 7 hastes em fila
                    RdAbs(tcen + new Vector3(co * NormDmg, 0f, -2.02f), new Vector3(NarrOut, RWallH * s, 0.1f), SY(1.4f), dark1, false, true);
                RdAbs(tcen, new Vector3(9.6f, 1.6f * s, 3.8f), SY(12.4f), dark3, false, true);                             // viga sobre a plataforma alta
                RdAbs(tcen + new Vector3(0f, 0f, 0.2f), new Vector3(QdHold, 4.2f * s, 4.2f), SY(TunnelCeil), dark2, false, true);  // encosto do trono
                RdAbs(tcen + new Vector3(0f, 0f, 0.6f), new Vector3(3f, 1.2f * s, 3f), SY(18.2f), dark2, false, true);     // remate do topo
                RdAbs(tcen + new Vector3(0f, 0f, -1.95f), new Vector3(3f, GainLife * s, 0.4f), SY(14.6f), RdHole, false); // vao no encosto
                // Each eye is a glow box with a smaller, hotter box set slightly further forward
                // and higher as its pupil.
                foreach (float cl in new float[] { -0.75f, 0.75f })                                           // olhos brilhantes no encosto
                {
                    RdAbs(tcen + new Vector3(cl, 0f, -2.2f), new Vector3(0.6f, 0.32f, 0.12f), SY(FarCell), RdGlow(plasma, 210), true);
                    RdAbs(tcen + new Vector3(cl, 0f, -2.28f), new Vector3(0.24f, 0.16f, 0.06f), SY(FarCell) + 0.08f, RdGlow(plasmaHot, 210), true);
                }
                foreach (float cx in new float[] { -3.6f, RippleSpeed })                                      // bracos do trono
                {
                    RdAbs(tcen + new Vector3(cx, 0f, -1.2f), new Vector3(1.4f, 1.4f * s, RippleSpeed), SY(10.8f), dark3, false, true);
                    RdAbs(tcen + new Vector3(cx, 0f, -3.3f), new Vector3(1.2f, 1.4f * s, 1.2f), SY(GalDeckY), RdBoneD);
                }
                RdAbs(tcen + new Vector3(RippleSpeed, 0f, -3.3f), new Vector3(NarrIn, AltarTopR * s, NarrIn), SY(1.4f), RdIronD);    // mastro de ferro
                for (int u = 0; u < 8; u++)                                                                   // faixa de tecido pendente
                {
                    // The banner hangs in a parabola: segment 0 is at MemR, and segment 7 drops by
                    // 7*7*0.07 = 3.43, so it sags more toward the free end.
                    float tu = SY(MemR - u * u * 0.07f);
                    RdAbs(tcen + new Vector3(RippleSpeed - 0.75f * u, 0f, -3.3f), new Vector3(RiftClose, 0.5f, AltarStepRise), tu, VoxelFactory.Hex("8a8498"));
                    RdAbs(tcen + new Vector3(RippleSpeed - 0.75f * u, 0f, -3.47f), new Vector3(RiftClose, 0.12f, 0.1f), tu - 0.1f, RdGlow(plasma, 210), true);
                }
                // Wall takes a height relative to the position, so Y is subtracted, leaving 15.5*s
                // above the floor.
                rdPools.Wall(tcen + new Vector3(0f, SY(15.5f) - Y, -2.3f), Vector3.right, 7f, 5f, new Color(plasma.r, plasma.g, plasma.b, NarrOut)); // halo atras do trono
                rdPools.Flat(tcen + new Vector3(0f, 0f, -3.6f), 10f, new Color(plasma.r, plasma.g, plasma.b, 0.18f));                             // poca no piso
                MarkRaidDecor(tcen, 5);
            }
            // arco de plasma no meio do salao
            Vector3 zc = c + new Vector3(0f, 0f, SvmFogCell);
            // Arc centre, and met is the height of its middle.
            Vector3 mend = zc + new Vector3(0f, 0f, 2.1f);
            float met = Y + 7.6f;
            for (float px = -3.9f; px <= 3.9f; px += 0.5f)
            {
                // py is the half-chord of a circle of radius 3.9, since 3.9 squared is 15.21. Each
                // slab is 2*py wide and px also serves as its height offset, so the slabs stack
                // into a disc. At px 0 the slab is 7.8 wide; at ±3.9 py is 0 and the slab is
                // skipped by the 0.2 test.
                float py = Mathf.Sqrt(Mathf.Max(0f, 15.21f - px * px));
                if (py > 0.2f) RdAbs(mend + new Vector3(0f, 0f, NarrOut), new Vector3(py * 2f, 0.5f, NarrOut), met + px - AltarStepRise, dark1, false, true);   // disco do arco
            }
            for (int cn = 0; cn < ExploreCell; cn++)                                                     // anel externo de brasas
            {
                // Ember positions step by 1/32 of a turn; every fourth ember uses the hotter
                // colour.
                float en = cn / 32f * Mathf.PI * 2f;
                RdAbs(mend + new Vector3(Mathf.Cos(en) * GalHoldY, 0f, 0f), new Vector3(0.4f, 0.4f, 0.2f), met + Mathf.Sin(en) * GalHoldY - 0.2f, RdGlow(cn % 4 == 0 ? plasmaHot : plasma, 210), true);
            }
            for (int cm = 0; cm < PEmber; cm++)                                                          // anel interno de brasas
            {
                float em = cm / AltarTopR * Mathf.PI * 2f;
                RdAbs(mend + new Vector3(Mathf.Cos(em) * 2.4f, 0f, 0f), new Vector3(AltarStepRise, AltarStepRise, 0.2f), met + Mathf.Sin(em) * 2.4f - 0.12f, RdGlow(plasmaHot, 210), true);
            }
            Color rx0 = new Color(plasma.r, plasma.g, plasma.b, 0.32f);
            for (int rj = 0; rj < 6; rj++)                                                               // raios de plasma do arco
            {
                // Six rays 60 degrees apart, rotated by 0.26 rad. Each ray has five cubes at
                // distances 0.6, 1.0, 1.4, 1.8 and 2.2 from the arc centre.
                float rc = rj / 6f * Mathf.PI * 2f + 0.26f;
                for (int rk = 0; rk < 5; rk++)
                {
                    float rm = 0.6f + rk * 0.4f;
                    RdAbs(mend + new Vector3(Mathf.Cos(rc) * rm, 0f, 0f), new Vector3(0.18f, 0.18f, 0.2f), met + Mathf.Sin(rc) * rm - 0.09f, RdGlow(plasma, 210), true);
                }
            }
            rdPools.Wall(mend + new Vector3(0f, met - Y, -0.2f), Vector3.right, 10f, 10f, rx0);           // halo do arco
            foreach (float rs in new float[] { -7.6f, 7.6f })                                             // 2 colunas de vertebras
            {
                Vector3 rt = zc + new Vector3(rs, 0f, 2.5f);
                for (int ru = 0; ru < 9; ru++)
                {
                    float rw = 1.3f - ru * 0.12f;
                    // Each vertebra is 0.12 narrower than the one below: 1.3 at the base and 0.34
                    // at the ninth. The two bone colours alternate.
                    RdAbs(rt, new Vector3(rw, 1f, rw), Y + ru, ru % 2 == 0 ? RdBone : RdBoneD);          // vertebra
                    // Skulls jut forward from the column face, which sits half the current
                    // vertebra width out, at the fourth and seventh vertebrae.
                    if (ru == 3 || ru == 6)
                    {
                        Vector3 ry = rt + new Vector3(0f, 0f, -rw * 0.5f - 0.15f);
                        RdAbs(ry, new Vector3(GlBallR, 0.32f, NarrOut), Y + ru + 0.35f, RdBone);         // cranio saindo da coluna
                        RdAbs(ry + new Vector3(-0.08f, 0f, -0.16f), new Vector3(0.08f, 0.08f, 0.02f), Y + ru + 0.5f, RdGlow(plasma, 210), true); // olhos
                        RdAbs(ry + new Vector3(0.08f, 0f, -0.16f), new Vector3(0.08f, 0.08f, 0.02f), Y + ru + 0.5f, RdGlow(plasma, 210), true);
                    }
                }
                RdAbs(rt, new Vector3(0.22f, 0.6f, 0.22f), Y + 9f, RdGlow(plasmaHot, 210), true);        // brilho no topo
            }
            // The point light is parented to dungeonRoot, created switched off and casts no
            // shadows.
            GameObject rlo = new GameObject("RaidDreadLight"); rlo.transform.SetParent(dungeonRoot, false); rlo.transform.position = zc + new Vector3(0f, 6f, 1.2f);
            Light rll = rlo.AddComponent<Light>(); rll.type = LightType.Point; rll.color = plasma; rll.range = TrSpeed; rll.intensity = RuneTrigger; rll.shadows = LightShadows.None; rll.enabled = false;
            // anel de braseiros junto as paredes (livre na frente do trono e na entrada)
            for (int bi = 0; bi < 14; bi++)
            {
                // With TunnelCeil as the divisor, the angles do not have to reach a full turn over
                // the 14 steps.
                float ba = bi / TunnelCeil * Mathf.PI * 2f;
                float bd = ba * Mathf.Rad2Deg;
                // Skips angles within 26 degrees of 90, the +z side where the throne stands, and
                // within AltarTopR degrees of 270, the -z side.
                if (Mathf.Abs(Mathf.DeltaAngle(bd, 90f)) < 26f || Mathf.Abs(Mathf.DeltaAngle(bd, 270f)) < AltarTopR) continue;
                // Braziers sit on a circle 5 units inside hx and are only built where there is
                // floor.
                Vector3 bpos = c + new Vector3(Mathf.Cos(ba), 0f, Mathf.Sin(ba)) * (hx - 5f);
                if (RdFl(bpos))
                {
                    DreadStandBrazier(bpos, plasma, 1.2f);
                    MarkRaidDecor(bpos, 2);
                }
            }
            // 28 trilhas de runas serpenteando em direcao as paredes
            for (int ti = 0; ti < 28; ti++)
            {
                // The 0.37 step offset keeps the trails off exact multiples of the 28 step angles.
                float ta = (ti + 0.37f) / 28f * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Cos(ta), 0f, Mathf.Sin(ta));
                Vector3 perp = new Vector3(-dir.z, 0f, dir.x);
                // rdS is set from a hash of the trail index before the RdR calls below, so each
                // trail gets its own fixed value.
                rdS = RdHash(ti, PHay, 77);
                float wob = 0f;
                Vector3 last = c;
                // Trails run from 9.5 inside hx to 2 beyond it in 0.6 steps, and end at the first
                // point with no floor.
                for (float td = hx - 9.5f; td < hx + 2f; td += 0.6f)
                {
                    // Sideways drift is a random walk with steps of at most ±0.25, held within
                    // ±1.2 of the straight line.
                    wob = Mathf.Clamp(wob + (RdR() - 0.5f) * 0.5f, -1.2f, 1.2f);
                    Vector3 tp = c + dir * td + perp * wob;
                    if (!RdFl(tp)) break;
                    last = tp;
                    // Width starts at 0.12 and grows 0.02 per unit, reaching about 0.35 after the
                    // 11.5-unit run.
                    float tw = 0.12f + (td - (hx - 9.5f)) * 0.02f;                                     // trilha alarga para fora
                    RdAbs(tp, new Vector3(RollTime, 0.012f, RollTime), Y + 0.004f, RdChar);
                    // Sizes are mixed by the direction components, so a trail along x is 0.6 long
                    // in x and tw wide in z, and the reverse along z. Diagonal trails get a blend
                    // of the two.
                    RdAbs(tp, new Vector3(Mathf.Abs(dir.x) * 0.6f + Mathf.Abs(dir.z) * tw, 0.032f, Mathf.Abs(dir.z) * 0.6f + Mathf.Abs(dir.x) * tw), Y + 0.006f, RdGlow(RdMul(plasma, RollTime), CommTitleMaxC), true);
                }
                // The pool is placed 3 units back from the last drawn point, and only when at
                // least one point was placed.
                if (last != c) rdPools.Flat(last - dir * 3f, GalHoldY, new Color(plasma.r, plasma.g, plasma.b, 0.16f));
            }
        }

        /// <summary>
        /// Every size and height is multiplied by sc, so one call builds the same brazier at any
        /// scale. The flame layers lighten toward the top by mixing 0.35 and then 0.65 with white.
        /// </summary>
        void DreadStandBrazier(Vector3 p, Color flame, float sc)
        {
            float Y = CurRaidY;
            RdAbs(p, new Vector3(1.3f, NarrOut, 1.3f) * sc, Y, RdIronD);                                  // base
            RdAbs(p, new Vector3(NarrOut, 1.9f, NarrOut) * sc, Y + NarrOut * sc, RdIron);                 // mastro
            foreach (float r44 in new float[] { -0.45f, NarrIn })                                         // 2 hastes laterais
                RdAbs(p + new Vector3(r44, 0f, 0f) * sc, new Vector3(0.12f, 0.5f, 0.12f) * sc, Y + 2.1f * sc, RdIron);
            RdAbs(p, new Vector3(1.4f, 0.35f, 1.4f) * sc, Y + RuneTrigger * sc, RdIron);                  // anel do mastro
            RdAbs(p, new Vector3(1.6f, 0.1f, 1.6f) * sc, Y + 2.55f * sc, RdIronD);                        // bacia sobre o mastro
            RdAbs(p, new Vector3(NormDmg, 0.12f, NormDmg) * sc, Y + 2.55f * sc, RdGlow(RdMul(flame, 0.8f), CommChatMaxC), true); // brasa
            RdAbs(p, new Vector3(0.8f, 0.6f, 0.8f) * sc, Y + 2.65f * sc, RdGlow(flame, CommChatMaxC), true);       // labareda
            RdAbs(p + new Vector3(0.1f, 0f, -0.05f) * sc, new Vector3(0.5f, 0.5f, 0.5f) * sc, Y + 3.2f * sc, RdGlow(Color.Lerp(flame, Color.white, 0.35f), CommChatMaxC), true);
            RdAbs(p + new Vector3(-0.05f, 0f, 0.06f) * sc, new Vector3(0.24f, NarrIn, 0.24f) * sc, Y + 3.65f * sc, RdGlow(Color.Lerp(flame, Color.white, 0.65f), CommChatMaxC), true);
            // Glow decal on the floor whose size grows with the scale (6 at sc 1), using the flame
            // colour at alpha 0.26.
            rdPools.Flat(p, 6f * sc, new Color(flame.r, flame.g, flame.b, 0.26f));
        }

        // Entrada: 2 braseiros ladeando a sala, na cor de chama do raid
        void DreadEntrance(RaidRoom room)
        {
            // Two braziers 10 units to each side of the room centre and 3 forward, each only where
            // there is floor.
            foreach (float rm0 in new float[] { -10f, 10f })
            {
                Vector3 rn = room.center + new Vector3(rm0, 0f, 3f);
                if (RdFl(rn))
                {
                    DreadStandBrazier(rn, RaidFlameCol(0), 1f);
                    MarkRaidDecor(rn, 1);
                }
            }
        }

        // ================= Portal da Dread =================
        // Portal do raid Dread: chao escuro com veios brilhantes, colunas de ossos, arcos, 2 forcas com gaiolas e 4 obeliscos.
        // Toda peca evita agua e as areas excluidas.
        void BuildRaidPortalDread(Vector3 org)
        {
            // Exclusoes: entrada, caverna e montanha.
            bool Keep(float dx, float dz)
            {
                // Keep rejects three rectangles around org: the entrance, the cave strip from dz
                // 4.2 to 21, and the mountain side behind dz -4.
                if (Mathf.Abs(dx) < 7.8f && dz > -5.4f && dz < 4.4f) return false;
                if (Mathf.Abs(dx) < 8.8f && dz > 4.2f && dz < 21f) return false;      // caverna
                if (Mathf.Abs(dx) < GalHAx1 && dz < -4f) return false;               // montanha
                return true;
            }
            float Gg(float gx, float gz) { return gen.Ground(gx, gz); }
            // Gg only reads gen when called, so declaring it before this null check is harmless.
            // Batch mode builds nothing.
            if (gen == null || Application.isBatchMode) return;
            // Fresh collectors for this call only; they are turned into meshes and set back to
            // null at the end.
            rdPortal = new List<WorldGen.Box>(); rdPools = new RdPools();
            Color glow = VoxelFactory.Hex("7affc8");                              // brilho ciano pastel
            Color plasma = VoxelFactory.Hex("b46bff");
            bool perf = RdPerf;
            // The floor grid is centred 5 units ahead of org in z, matching the +5 used below for
            // the posts and obelisks.
            int ox = Mathf.FloorToInt(org.x), oz = Mathf.FloorToInt(org.z + 5f);

            // Chao em anel: placas de rocha escura por ruido, com veios brilhantes esparsos
            Color stone = VoxelFactory.Hex("1a1418"), stone2 = VoxelFactory.Hex("2a1e1a");
            for (int dz = -24; dz <= 24; dz++)
                for (int dx = -24; dx <= 24; dx++)
                {
                    float rr = Mathf.Sqrt(dx * dx + dz * dz);
                    // Only cells in the ring between radius 6 and SvmFogCell are considered.
                    if (rr < 6f || rr > SvmFogCell) continue;
                    int cx0 = ox + dx, cz0 = oz + dz;
                    if (!Keep(cx0 + 0.5f - org.x, cz0 + 0.5f - org.z)) continue;
                    // Perlin noise minus a radial falloff of up to 0.35 means the slabs thin out
                    // toward the rim. Perf mode raises the cut to 0.42.
                    if (Mathf.PerlinNoise(cx0 * 0.17f + 3.1f, cz0 * 0.17f + 7.7f) - rr / SvmFogCell * 0.35f < (perf ? 0.42f : GlBallR)) continue;
                    if (gen.IsWater(cx0 + 0.5f, cz0 + 0.5f)) continue;
                    float gt = gen.Height(cx0, cz0);
                    float dh = RdHashF(cx0, cz0, 3);
                    // A thin slab, 0.035 high, sitting just above the ground height of the cell.
                    // The per-cell hash blends the two stone colours.
                    rdPortal.Add(new WorldGen.Box { min = new Vector3(cx0, gt + 0.005f, cz0), max = new Vector3(cx0 + 1, gt + 0.04f, cz0 + 1), col = Color.Lerp(stone, stone2, dh) });
                    // About one in ten slabs gets a glowing strip. dh under 0.05 runs the strip
                    // along x through the cell middle; otherwise it runs along z.
                    if (dh < 0.10f)                                               // veio brilhante
                    {
                        bool vv = dh < 0.05f;
                        rdPortal.Add(new WorldGen.Box { min = new Vector3(cx0 + (vv ? 0f : 0.46f), gt + 0.04f, cz0 + (vv ? 0.46f : 0f)), max = new Vector3(cx0 + (vv ? 1f : 0.54f), gt + 0.065f, cz0 + (vv ? 0.54f : 1f)), col = RdGlow(RdMul(glow, 0.65f), CommTitleMaxC), glow = true });
                    }
                }
            // costelas gigantes: 3 pares de colunas de 9 ossos curvando para dentro
            for (int bt = 0; bt < 3; bt++)
            {
                // Three rib pairs, each 4.5 further back than the last, starting 7 behind org.
                // Each pair also moves inward by NarrOut.
                float bz = org.z - 7f - bt * 4.5f;
                foreach (float side in new float[] { -1f, 1f })
                {
                    float px0 = org.x + side * (GalHalfW - bt * NarrOut);
                    float gy0 = Gg(px0, bz) - NarrOut;
                    for (int k = 0; k < 9; k++)
                    {
                        float tr = k / 8f;
                        // Bones curve inward along a square curve: the top bone (tr 1) is 4.2
                        // closer to the centre and 7.2 higher than the first.
                        float ox1 = px0 - side * (tr * tr * 4.2f);
                        float ow = 0.75f - k * 0.045f;                            // larga em baixo, estreita em cima
                        RdAbs(new Vector3(ox1, 0f, bz), new Vector3(ow, 0.95f, ow * 0.8f), gy0 + tr * 7.2f, k % 2 == 0 ? RdBone : RdBoneD);
                    }
                }
            }
            // 9 postes com cranio e olhos brilhantes em anel
            for (int ar = 0; ar < 9; ar++)
            {
                // Posts sit at half-step angles on a circle around the floor centre. Their radius
                // is TunnelCeil plus up to 4 from a hash.
                float ath = (ar + 0.5f) / 9f * Mathf.PI * 2f;
                float ard = TunnelCeil + RdHashF(ar, 5, PTile) * 4f;
                float ax1 = org.x + Mathf.Cos(ath) * ard, az1 = org.z + 5f + Mathf.Sin(ath) * ard;
                if (!Keep(ax1 - org.x, az1 - org.z) || gen.IsWater(ax1, az1)) continue;
                float ag1 = Gg(ax1, az1);
                Vector3 abase = new Vector3(ax1, 0f, az1);
                RdAbs(abase, new Vector3(0.18f, GainLife, 0.18f), ag1, VoxelFactory.Hex("3a2a20"));   // poste
                RdAbs(abase, new Vector3(0.9f, 0.14f, 0.14f), ag1 + 1.9f, VoxelFactory.Hex("3a2a20"));  // travessa
                RdAbs(abase, new Vector3(0.38f, HouseFloorY, 0.38f), ag1 + 2.5f, RdBone);             // cranio
                // A 0.2-long step toward org, so the eyes sit on the skull's face that points
                // inward. The sideways vector separates the two eyes.
                Vector3 atop = new Vector3(org.x - ax1, 0f, org.z - az1).normalized * 0.2f;    // face voltada ao centro
                Vector3 aside = new Vector3(-atop.z, 0f, atop.x) * NarrIn;
                RdAbs(abase + atop + aside, new Vector3(0.09f, 0.09f, 0.09f), ag1 + 2.65f, RdGlow(glow, 210), true);
                RdAbs(abase + atop - aside, new Vector3(0.09f, 0.09f, 0.09f), ag1 + 2.65f, RdGlow(glow, 210), true);
                rdPools.Flat(new Vector3(ax1, ag1, az1), 3f, new Color(glow.r, glow.g, glow.b, 0.22f));
            }
            // 2 forcas com gaiola pendurada e ossos dentro
            foreach (float side in new float[] { -1f, 1f })
            {
                // Gallows at ±11.5 in x and 3 behind org. Only water is checked here, not Keep.
                float d0X = org.x + side * 11.5f, d0Z = org.z - 3f;
                if (gen.IsWater(d0X, d0Z)) continue;
                float gg1 = Gg(d0X, d0Z);
                Vector3 dbase = new Vector3(d0X, 0f, d0Z);
                RdAbs(dbase, new Vector3(GlBallR, SvReach, GlBallR), gg1, VoxelFactory.Hex("3a2a20"));
                // The beam and its brace are shifted toward the centre (minus side), so the
                // gallows arm reaches inward.
                RdAbs(dbase - new Vector3(side * NormDmg, 0f, 0f), new Vector3(2.5f, NarrOut, NarrOut), gg1 + 5.2f, VoxelFactory.Hex("3a2a20"));
                for (int dk = 0; dk < 3; dk++)
                    RdAbs(dbase - new Vector3(side * (NarrOut + dk * AltarStepRise), 0f, 0f), new Vector3(0.2f, 0.2f, 0.2f), gg1 + 4.4f + dk * AltarStepRise, VoxelFactory.Hex("3a2a20"));
                Vector3 dtip = dbase - new Vector3(side * 2.1f, 0f, 0f);                       // ponta do braco da forca
                // Chain links step down from the beam at gg1+5.2 to just above gg1+4, spaced
                // NarrOut apart.
                for (float dyv = gg1 + 5.2f; dyv > gg1 + 4f; dyv -= NarrOut)
                    RdAbs(dtip, new Vector3(0.12f, 0.26f, 0.05f), dyv - 0.26f, RdIron);          // corrente de ferro
                float gh = gg1 + 1.6f;                                                        // base da gaiola
                RdAbs(dtip, new Vector3(1.4f, 0.1f, 1.4f), gh, RdIronD);
                RdAbs(dtip, new Vector3(1.2f, 0.12f, 1.2f), gh + RuneTrigger, RdIronD);
                // Eight bars on a 3x3 grid with the centre left empty form the cage sides.
                for (int gk = -1; gk <= 1; gk++)
                    for (int gj = -1; gj <= 1; gj++)
                        if (gk != 0 || gj != 0) RdAbs(dtip + new Vector3(gk * 0.62f, 0f, gj * 0.62f), new Vector3(0.06f, 2.1f, 0.06f), gh + 0.1f, RdIron);
                RdAbs(dtip + new Vector3(0.15f, 0f, 0.1f), new Vector3(NarrOut, 0.28f, NarrOut), gh + 0.1f, RdBone);
                RdAbs(dtip + new Vector3(-0.15f, 0f, -0.05f), new Vector3(GlBallR, 0.32f, 0.22f), gh + 0.1f, RdBoneD);
                RdAbs(dtip + new Vector3(0f, 0f, 0.66f), new Vector3(0.07f, 0.6f, 0.07f), gh - 0.55f, RdBone); // osso pendente
            }
            // 4 obeliscos com 3 aneis brilhantes
            for (int mh = 0; mh < 4; mh++)
            {
                // Obelisks sit at 45, 135, 225 and 315 degrees, MemR from the floor centre.
                float mang = (mh * 90f + 45f) * Mathf.Deg2Rad;
                float mx = org.x + Mathf.Cos(mang) * MemR, mz = org.z + 5f + Mathf.Sin(mang) * MemR;
                if (!Keep(mx - org.x, mz - org.z) || gen.IsWater(mx, mz)) continue;
                float gm = Gg(mx, mz);
                Vector3 mbase = new Vector3(mx, 0f, mz);
                float qh = GalHoldY + RdHashF(mh, 9, PFine) * StageH;                      // altura do obelisco
                RdAbs(mbase, new Vector3(KPersp, 0.6f, KPersp), gm - 0.1f, VoxelFactory.Hex("24202c"));   // base
                RdAbs(mbase, new Vector3(1f, qh, 1f), gm + 0.5f, VoxelFactory.Hex("3c3846"));         // fuste
                RdAbs(mbase + new Vector3(0.2f, 0f, -0.15f), new Vector3(0.55f, 0.5f, 0.6f), gm + 0.5f + qh, VoxelFactory.Hex("3c3846")); // topo
                RdAbs(mbase + new Vector3(1.4f, 0f, 0.6f), new Vector3(0.9f, RollTime, 0.9f), gm, VoxelFactory.Hex("3c3846"));          // bloco caido
                for (int k = 0; k < 3; k++)                                                                                              // 3 aneis
                    RdAbs(mbase, new Vector3(1.06f, 0.12f, 1.06f), gm + 1.2f + k * (qh - 1.2f) / 3f, RdGlow(k == 1 ? plasma : glow, 210), true);
                rdPools.Flat(new Vector3(mx, gm, mz), 4f, new Color(glow.r, glow.g, glow.b, 0.18f));     // poca no chao
            }
            rdPools.Flat(new Vector3(org.x, Gg(org.x, org.z - 6f), org.z - 6f), 12f, new Color(glow.r, glow.g, glow.b, 0.14f));

            GameObject pfx = new GameObject("RaidPortalDread"); pfx.transform.SetParent(root, false);
            pfx.transform.position = Vector3.zero; pfx.transform.rotation = Quaternion.identity;
            // The box mesh is only built when at least one box was gathered.
            if (rdPortal.Count > 0) WorldGen.BuildBoxMesh(pfx.transform, "RaidPortalDreadMesh", rdPortal, gen.LitMat, RaidGlowMat(), false, false);
            rdPools.Build(pfx.transform, "RaidPortalPools");
            rdPortal = null; rdPools = null;
            // The portal effect is placed 3.2 up and GalHAz0 along z from org, coloured by mixing
            // the glow and plasma.
            pfx.AddComponent<RaidPortalDread>().Init(org + new Vector3(0f, 3.2f, GalHAz0), Color.Lerp(glow, plasma, NarrIn));
        }

        void BuildIceRaidEntranceUse()
        {
            // Does nothing when the world has no ice raid.
            if (gen == null || !gen.hasIceRaid) return;
            Vector3 p = gen.iceRaidEntrance;
            Color icecol = IceGlowC;
            BuildRaidCrown(p, icecol, TunnelCeil);                       // coroa de pedra em volta da entrada
            Transform portal = new GameObject("IceRaidPortalFx").transform;
            portal.SetParent(root, false); portal.position = p + new Vector3(0f, SvReach, TrSitBack);
            // The two halo sprites, large and faint then smaller and brighter, are only added when
            // PoolMat exists.
            if (PoolMat() != null)
            {
                foreach (var h in new (float sc, float a)[] { (10f, 0.5f), (5.2f, 0.75f) })
                {
                    GameObject g = new GameObject("PortalGlow"); g.transform.SetParent(portal, false);
                    var s = g.AddComponent<SpriteRenderer>(); s.sprite = HaloSprite(); s.sharedMaterial = PoolMat();
                    s.color = new Color(icecol.r, icecol.g, icecol.b, h.a); g.transform.localScale = Vector3.one * h.sc;
                }
            }
            portal.gameObject.AddComponent<RaidPortalFx>().Build(icecol, 1.08f, IceGlowW, false);         // frente+fundo ciano
            GameObject phg = new GameObject("IceRaidPortalLight"); phg.transform.SetParent(root, false);
            phg.AddComponent<IcePortalGlow>().Init(p + new Vector3(0f, RippleSpeed, -2.6f), icecol);
            interactables.Add(new Interactable { pos = p + new Vector3(0f, 0.9f, -0.8f), radius = GalHAx1, prompt = "Entrar: Tumba de Gelo (RAID Nv " + IceRaidLevel + " · para grupos)",
                available = () => !inDungeon,
                use = () => {
                    // Players below the raid level skip the difficulty prompt and enter with
                    // difficulty 0.
                    if (Save.level < IceRaidLevel) { EnterRaid(1, 0); return; }
                    // After a difficulty is picked, the rift runs first. Its callback checks
                    // inDungeon again so that a player who is already inside is not sent in twice.
                    AskInstDiff(RaidKey(1), "Tumba de Gelo", IceRaidLevel, true, d => StartRift(() => { if (!inDungeon) EnterRaid(1, d); }, 3)); } });
        }

        // Gruta de gelo: contorno organico da sala por ruido (a do chefe quase circular)
        bool IceCaveInside(RaidRoom room, int dx, int dz)
        {
            // Normalises the offset by the half-sizes plus 0.5, so an ellipse fitting the room
            // becomes radius 1. For example, dx = hw with dz 0 gives rr = hw/(hw+0.5), which is
            // just under 1.
            float u = dx / (room.hw + 0.5f), v = dz / (room.hh + 0.5f);
            float rr = Mathf.Sqrt(u * u + v * v);
            float ang = Mathf.Atan2(v, u);
            // A per-room seed from the room position, so each cave gets a different outline.
            float sk = room.c.x * 0.37f + room.c.y * 0.11f;
            // Boss rooms use a near-circle of radius 0.97 ± 0.03 with seven small lobes. Other
            // rooms vary from 0.80 to 1.12 with noise sampled on a circle of radius 1.4, so the
            // outline joins up where the angle wraps around.
            float kb = room.boss ? 0.97f + 0.03f * Mathf.Sin(ang * 7f + sk)
                                 : 0.80f + 0.32f * Mathf.PerlinNoise(Mathf.Cos(ang) * 1.4f + sk, Mathf.Sin(ang) * 1.4f + sk * RollTime);
            return rr < kb;
        }

        // Tunel serpenteante: largura 6-10 e desvio lateral por ruido
        int IceTunnelW(int a, int b) { return 6 + Mathf.RoundToInt(Mathf.PerlinNoise(a * 0.045f + 3.1f, b * 0.045f + 7.7f) * 4f); }
        /// <summary>
        /// With noise between 0 and 1, the sideways offset runs from -4 to +4. Its lower frequency
        /// than the width noise gives longer bends than width changes.
        /// </summary>
        int IceTunnelOff(int a, int b) { return Mathf.RoundToInt((Mathf.PerlinNoise(a * 0.03f + 11f, b * 0.03f + 5f) - 0.5f) * 8f); }
    }
}
