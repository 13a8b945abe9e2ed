/*
 * Builds the race's decorative scenery, its atmosphere and its vehicle models. Prop drops one
 * biome-specific prop cluster at a point. Backdrop tiles terrain slabs over the track's padded
 * bounds and then adds theme or track extras. Both append moving pieces to decoBob or decoSpin.
 * ApplyAtmosphere, HoldAtmosphere and ResetRegionWeather write theme values into the Background
 * singleton, and LateUpdate overrides Unity's global fog while running. BuildVehicle creates a
 * root→body→tilt pivot chain, fills chassis and additive meshes through a per-vehicle builder, and
 * seats an optional voxel rider under tilt, so leaning tilt moves everything.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using System;

namespace SelvaNex
{
public partial class KartMode : MonoBehaviour, IHallMode
{
/// <summary>
/// The switch uses the raw th, so any th outside 0–3, negatives included, takes the default estelar
/// branch. The clamp only guards the zoneThemes index. For example, th = 7 reads the last theme but
/// builds estelar props.
/// </summary>
void Prop(int th, Vector3 p, float yaw, float sc, float trackY)
{
    // r refers to the same System.Random object as tr, so every Next or NextDouble here advances
    // the sequence that later placements also draw from. Adding or reordering a draw shifts every
    // prop built afterwards.
    System.Random r = tr;
    Quaternion q = Quaternion.Euler(0, yaw, 0);
    var th2 = zoneThemes[Mathf.Clamp(th, 0, zoneThemes.Length - 1)];
    // v is 0–3. Each branch tests it differently, and some values add nothing beyond the branch's
    // base pieces.
    int v = r.Next(4);

    switch (th)
    {
        // ========================================================= prado
        case 0:
        {
            // The island's anchor k is offset vertically from p by Rnd(-14f, 4f). The layers below
            // it are placed progressively lower and narrower to form a hanging underside.
            Vector3 k = p + Vector3.up * Rnd(-14f, 4f);
            float sz = Rnd(5, 10) * sc;
            VBox(k, new Vector3(sz, 1.2f, sz * Rnd(0.8f,1.2f)), q, Jit(H("6fc45a"), 0.06f), false);
            VBox(k - Vector3.up * FallDelay, new Vector3(sz*0.92f, RoadThick, sz*0.88f), q, Jit(H("7fc85c"), 0.06f), false);
            VBox(k - Vector3.up * 3f, new Vector3(sz*0.6f, 2f, sz*ThrowTime), q, Jit(H("a0824a"), 0.06f), false);
            VBox(k - Vector3.up * 4.8f, new Vector3(sz*0.3f, 1.8f, sz*0.3f), q, Jit(H("6a763c"), 0.06f), false);
            // In prado, v == 3 falls through every test and leaves only the stacked island plus
            // the optional cloud.
            if (v == 0)
            {
                // arvore
                VBox(k + Vector3.up * 2f, new Vector3(0.8f, 3.4f, 0.8f), q, H("6b471a"), false);
                VBox(k + Vector3.up * 4.2f, new Vector3(3.6f, 1.6f, 3.6f), q, Jit(H("5aa84a"), 0.06f), false);
                VBox(k + Vector3.up * 5.4f, new Vector3(2.4f, 1.2f, 2.4f), q, Jit(H("6cc05a"), 0.06f), false);
            }
            else if (v == 1)
            {
                // cataoate translucido
                var e = k + q*new Vector3(sz*0.5f,0,0);
                // e sits at the island's edge, half of sz along the rotated x axis. The 18-tall
                // box is centred 9 below e, so it spans from e down to e − 18 and hangs from the
                // rim.
                VBox(e - Vector3.up*9, new Vector3(0.4f,18f,2.2f), q, new Color(0.65f,0.9f,1f), true);
                VBox(e - Vector3.up*9 + q*new Vector3(0.25f,0,0), new Vector3(0.1f,18f,1.2f), q, Color.white, true);
            }
            else if (v == 2)
            {
                // torre-cristal
                VBox(k + Vector3.up*5, new Vector3(2.6f,10,2.6f), q, H("f2eee4"), false);
                VBox(k + Vector3.up*10.6f, new Vector3(3.2f,1.2f,3.2f), q, H("e8c060"), false);
                VBox(k + Vector3.up*11.8f, new Vector3(2f,1.2f,2f), q, H("e8c060"), false);
                VBox(k + Vector3.up*12.8f, new Vector3(0.8f,1f,0.8f), q, H("ffe9a0"), true);
                VBox(k + Vector3.up*6 + q*new Vector3(0,0,1.31f), new Vector3(0.7f,1.2f,0.05f), q, H("7fe6ff"), true);
            }
            // nuvem
            if (r.NextDouble() < 0.4)
            {
                // The cloud is placed 10–24 above p and jittered up to ±10 in the prop's yawed
                // horizontal frame.
                Vector3 n = p + Vector3.up * Rnd(10, 24) + q*new Vector3(Rnd(-10,10),0,Rnd(-10,10));
                var mb = new WorldGen.MB();
                float w = Rnd(5,9);
                OBox(mb, Vector3.zero, new Vector3(w,1.4f,w*0.6f), Quaternion.identity, H("f7f8ff"), false, true);
                OBox(mb, new Vector3(w*0.15f,0.8f,0), new Vector3(w*0.5f,1f,w*0.4f), Quaternion.identity, H("f7f8ff"), false, true);
                // The cloud is built into its own MB and turned into a DynObj so it has a
                // Transform to move. Its rest position n is stored in the Bob entry.
                var t = DynObj("Nuvem", n, q, mb);
                decoBob.Add(new Bob{ t=t, p=n, amp=0.6f, speed=0.5f, phase=Rnd(0,6) });
            }
            break;
        }
        // ========================================================= nebula
        case 1:
        {
            // Nebula props ignore p.y and anchor 2–8 below trackY, so they sit under the track at
            // any p height.
            Vector3 k = new Vector3(p.x, trackY - Rnd(2,8), p.z);
            if (v <= 1)
            {
                // arvore de cristais
                int cr = 3 + r.Next(3);
                for (int j = 0; j < cr; j++)
                {
                    float h = Rnd(3, 9) * sc;
                    // Each crystal's centre is raised by h*0.5, which puts the base of the h-tall
                    // box at k's level before tilt.
                    var kj = k + q * new Vector3(Rnd(-2.5f,2.5f), h*0.5f, Rnd(-2.5f,2.5f));
                    var qq = q * Quaternion.Euler(Rnd(-18,18), Rnd(0,90), Rnd(-18,18));
                    VBox(kj, new Vector3(0.9f,h,0.9f), qq, j%2==0 ? H("B56BFF") : H("37C8FF"), true);
                    // This shares the crystal's position and rotation but is wider and 70% as
                    // tall, wrapping the lower part of each crystal.
                    VBox(kj, new Vector3(1.2f,h*0.7f,1.2f), qq, H("3a2050"), false);
                }
            }
            else if (v == 2)
            {
                // nebulosa
                float h = Rnd(10, 22) * sc;
                // The column is centred at h*0.5, so it rises from k to k + h.
                VBox(k + Vector3.up*h*0.5f, new Vector3(3,h,3), q, Jit(H("2a2034"), 0.06f), false);
                VBox(k + Vector3.up*h*Drift1, new Vector3(2,h*0.3f,2), q*Quaternion.Euler(0,45,0), Jit(H("33283f"), 0.06f), false);
                // At x = 1.55 with 0.1 thickness, the strip's inner face is at 1.5, exactly the
                // half-width of the 3-wide column, so it sits flush on the column face.
                VBox(k + Vector3.up*h*0.6f + q*new Vector3(1.55f,0,0), new Vector3(0.1f, h*0.5f, 0.3f), q, H("FF7A3D"), true);
            }
            else
            {
                // fragmento flutuante
                Vector3 n = p + Vector3.up * Rnd(4, 14);
                var mb = new WorldGen.MB();
                float w = Rnd(2,4);
                OBox(mb, Vector3.zero, new Vector3(w,w*0.6f,w*0.8f), Quaternion.Euler(Rnd(0,30),Rnd(0,90),0), H("2e2238"), false, true);
                // This second box is offset down by 0.4w and hangs under the main rock.
                OBox(mb, new Vector3(0,-w*0.4f,0), new Vector3(w*0.4f,w*0.3f,w*0.4f), Quaternion.identity, H("B56BFF"), true, true);
                var frag = DynObj("Fragmento", n, q, mb);
                decoBob.Add(new Bob{ t=frag, p=n, amp=0.8f, speed=0.7f, phase=Rnd(0,6) });
            }
            break;
        }
        // ========================================================= glacial
        case 2:
        {
            // Glacial props anchor 1–4 below trackY.
            Vector3 k = new Vector3(p.x, trackY - Rnd(1,4), p.z);
            if (v <= 1)
            {
                // pinheiro nevado
                float h = Rnd(6, 11) * sc;
                VBox(k + Vector3.up*1f, new Vector3(0.8f,2f,0.8f), q, H("5a4030"), false);
                // Tier widths shrink as (3.6 − 0.8j)·sc: 3.6, 2.8, 2.0 and 1.2 times sc. Each tier
                // is h*0.2 tall and centred 2 + j·h·0.2 up.
                for (int j=0;j<4;j++)
                {
                    float s = (3.6f - j*0.8f) * sc;
                    VBox(k + Vector3.up*(2f + j*h*0.2f), new Vector3(s,h*0.2f,s), q, Jit(H("2e5a2e"), 0.06f), false);
                    // The snow slab is h*0.11 above the tier centre, just past the tier's
                    // half-height of 0.1h, so it rests on top of it.
                    VBox(k + Vector3.up*(2f + j*h*0.2f + h*0.11f), new Vector3(s*0.8f,0.3f,s*0.8f), q, H("eef4ff"), false); // neve
                }
            }
            else if (v == 2)
            {
                // picos de cristal de gelo
                int ks = 3 + r.Next(3);
                for (int j=0;j<ks;j++)
                {
                    float h = Rnd(3,8)*sc;
                    VBox(k + q*new Vector3(Rnd(-2,2),h*0.5f,Rnd(-2,2)), new Vector3(1,h,1), q*Quaternion.Euler(Rnd(-15,15),Rnd(0,90),Rnd(-15,15)), j%2==0 ? H("bfe8ff") : H("8ad8ff"), j==0);
                }
            }
            else
            {
                // pedra de gelo
                VBox(k + Vector3.up*0.8f, new Vector3(Rnd(4,8), RoadThick, Rnd(4,7)), q, H("aac8df"), false);
                VBox(k + Vector3.up*1.8f, new Vector3(Rnd(2,4), 1, Rnd(2,3)), q, H("e8f0fa"), false);
            }
            break;
        }
        // ========================================================= forja
        case 3:
        {
            // Forja props use a fixed anchor 0.5 below trackY, with no random height.
            Vector3 k = new Vector3(p.x, trackY - 0.5f, p.z);
            if (v == 0)
            {
                // coluna lava
                VBox(k + Vector3.up*6, new Vector3(2.2f,12,2.2f), q, Jit(H("ff5a2a"), 0.06f), false);
                VBox(k + Vector3.up*0.5f, new Vector3(3,1,3), q, Jit(H("4a4540"), 0.06f), false);
                VBox(k + Vector3.up*11.6f, new Vector3(3,0.8f,3), q, Jit(H("4a4540"), 0.06f), false);
            }
            else if (v == 1)
            {
                // torre runica
                VBox(k + Vector3.up*0.6f, new Vector3(1.8f,1.2f,3.6f), q, Jit(H("7a746c"), 0.06f), false);
                VBox(k + Vector3.up*FallDelay, new Vector3(2,0.3f,3.8f), q, Jit(H("8a847a"), 0.06f), false);
                VBox(k + Vector3.up*1.5f, new Vector3(0.6f,0.15f,2), q, H("c9a23a"), false);
            }
            else if (v == 2)
            {
                // stalagmite de magma
                for (int j=0;j<5;j++)
                {
                    // Five stalks are scattered within ±1.2 in the yawed frame. Each stalk spans 0
                    // to h, and the tip, centred at h + 0.12 with height 0.22, starts at h + 0.01.
                    var kj = k + q*new Vector3(Rnd(-1.2f,1.2f),0,Rnd(-1.2f,1.2f));
                    float h = Rnd(0.4f,1.1f);
                    VBox(kj + Vector3.up*h*0.5f, new Vector3(0.22f,h,0.22f), q, H("efe6d0"), false);
                    VBox(kj + Vector3.up*(h+0.12f), new Vector3(0.12f,0.22f,0.12f), q, H("FF5A14"), true);
                }
            }
            else
            {
                // ruinas de pedra: plataforma media e sobrepostas
                for (int j=0;j<6;j++)
                {
                    // Positions go through q, but each plank's rotation is a fresh world yaw, so
                    // plank orientation ignores the prop's yaw.
                    VBox(k + q*new Vector3(Rnd(-1.5f,1.5f),Rnd(0.1f,0.6f),Rnd(-1.5f,1.5f)), new Vector3(Rnd(0.2f,0.4f),0.2f,Rnd(0.8f,1.4f)), Quaternion.Euler(0,Rnd(0,180),0), H("ffe0c0"), false);
                }
                VBox(k + Vector3.up*0.4f, new Vector3(0.7f,0.6f,0.7f), q, H("ff7a2a"), false);
            }
            break;
        }
        // ========================================================= estelar
        default:
        {
            // Estelar props ignore both trackY and p.y and sit at the fixed height Origin.y − 2.6.
            Vector3 k = new Vector3(p.x, Origin.y - 2.6f, p.z);
            if (v == 0)
            {
                // carrossel decorativo: poste + cavalos (parados)
                VBox(k + Vector3.up*2f, new Vector3(0.7f,5,0.7f), q, H("6a4426"), false);
                VBox(k + Vector3.up*2.5f + q*new Vector3(1.4f,0,0), new Vector3(0.7f,6,0.7f), q, H("6a4426"), false);
                VBox(k + Vector3.up*4.4f + q*new Vector3(0.7f,0,0), new Vector3(3,0.4f,2), q, H("ffe7a0"), false);
            }
            else if (v == 1)
            {
                // ilha flutuante
                VBox(k + Vector3.up*1.2f, new Vector3(Rnd(3,6), 3, Rnd(3,6)), q, Jit(H("5a3a28"), 0.06f), false);
                VBox(k + Vector3.up*2.8f, new Vector3(Rnd(2,3), 1.4f, Rnd(2,3)), q, Jit(H("74c45a"), 0.06f), false);
            }
            else if (v == 2)
            {
                // pracinha: banca + barraca
                for (int j=0;j<3;j++)
                {
                    var kj = k + Vector3.up*3.4f + q*new Vector3(j*1.1f,0,0);
                    VBox(kj, new Vector3(1,1.2f,1), q, H("ff9a62"), false);
                    VBox(kj, new Vector3(1.05f,0.12f,1.05f), q, H(""), false);
                }
                VBox(k + Vector3.up*2.3f, new Vector3(4,1,2.4f), q, H("ff5a3a"), false);
            }
            else
            {
                // roda-gigante ao fundo
                if (r.NextDouble() < 0.3)
                {
                    // Six 2-tall boxes are centred at 1, 3, …, 11 and narrow by 0.25 per level,
                    // from 3.4 to 2.15, with colours alternating. The pieces at 13.4 and 14.6 top
                    // the stack.
                    for (int j=0;j<6;j++)
                        VBox(k + Vector3.up*(1f + j*2f), new Vector3(3.4f - j*0.25f, 2, 3.4f - j*0.25f), q, j%2==0 ? H("f4efe2") : H("e04a3a"), false);
                    VBox(k + Vector3.up*13.4f, new Vector3(2,RoadThick,2), q, H("ffe2b0"), true);
                    VBox(k + Vector3.up*14.6f, new Vector3(2.6f,0.8f,2.6f), q, H("4a3a4a"), false);
                }
            }
            break;
        }
    }
}

/// <summary>
/// lo and hi are the axis-aligned bounds of main's first main.n points. If main.n is 0, the bounds
/// stay at MaxValue and MinValue and the tiling and wall loops run no iterations.
/// </summary>
void Backdrop()
{
    Vector3 lo = new Vector3(float.MaxValue,float.MaxValue,float.MaxValue), hi = new Vector3(float.MinValue,float.MinValue,float.MinValue);
    for (int i=0;i<main.n;i++){ lo = Vector3.Min(lo,main.p[i]); hi = Vector3.Max(hi,main.p[i]); }
    // The theme kind chooses both the floor height and the tile style. Kind 4 ignores the track's
    // low point and uses Origin.y.
    int theme = (int)this.theme.kind;
    float baseY;
    switch (theme)
    {
        case 4: baseY = Origin.y - 3f; break;
        // Each floor height is measured from the lowest track point. For example, with lo.y = 10,
        // kind 0 gives −35 and kind 2 gives −12.
        case 2: baseY = lo.y - 22; break;
        case 0: baseY = lo.y - 45; break;
        default: baseY = lo.y - 30; break;
    }
    // The step of 30 equals the tile size, so tiles abut. With lo.x = 0, the first column is
    // centred at −125 and spans −140 to −110.
    for (float x = lo.x - 140f; x < hi.x + 140f; x += 30f)
    for (float z = lo.z - 140f; z < hi.z + 140f; z += 30f)
    {
        // Relevo coeso por bioma (uma cor-base por tema + leve variacao).
        Vector3 kc = new Vector3(x + 15f, baseY, z + 15f);
        switch (theme)
        {
            case 0:
            {
                VBox(kc + Vector3.up*Rnd(-2,2), new Vector3(30,Rnd(2,5),30), Quaternion.identity, Color.Lerp(H("7cc869"),H("dfeaff"),Rnd(0,1)), false);
                break;
            }
            case 1:
            {
                VBox(kc, new Vector3(30,2+Rnd(0,3),30), Quaternion.identity, Jit(H("1a1024"),0.1f), false);
                // This draws on tr directly, so roughly 15% of nebula tiles get an extra glowing
                // streak.
                if (tr.NextDouble() < 0.15)
                    VBox(kc + Vector3.up*RoadThick, new Vector3(Rnd(4,14),0.2f,0.5f), Quaternion.Euler(0,Rnd(0,180),0), H("FF7A3D"), true);
                break;
            }
            case 2:
            {
                VBox(kc, new Vector3(30,2+Rnd(0,2),30), Quaternion.identity, Jit(H("eef4ff"), 0.04f), false);
                break;
            }
            case 3:
            {
                VBox(kc, new Vector3(30,2+Rnd(0,1),30), Quaternion.identity, Jit(H("2a2622"),0.1f), false);
                break;
            }
            default:
            {
                // Kind 4 and any unlisted kind get thin 0.4-tall slabs.
                VBox(kc, new Vector3(30,0.4f,30), Quaternion.identity, Color.Lerp(H("ff7a1a"),H("ffc04a"),Rnd(0,1)), true);
                break;
            }
        }
    }
    // paredes da forja
    if (theme == 3)
    {
        // Walls are 12 wide, stepped by 12 and centred at baseY + 25 with height 50, so they line
        // the padded bounds from baseY up to baseY + 50.
        for (float x=lo.x-140;x<hi.x+140;x+=12)
        {
            VBox(new Vector3(x, baseY+25, lo.z-140), new Vector3(12,50,4), Quaternion.identity, Jit(H("3a3632"),0.08f), false);
            VBox(new Vector3(x, baseY+25, hi.z+140), new Vector3(12,50,4), Quaternion.identity, Jit(H("3a3632"),0.08f), false);
        }
        for (float z=lo.z-140;z<hi.z+140;z+=12)
        {
            VBox(new Vector3(lo.x-140, baseY+25, z), new Vector3(4,50,12), Quaternion.identity, Jit(H("3a3632"),0.08f), false);
            VBox(new Vector3(hi.x+140, baseY+25, z), new Vector3(4,50,12), Quaternion.identity, Jit(H("3a3632"),0.08f), false);
        }
    }
    // no estelar: flutuantes distantes, longe do traçado
    if (theme == 4)
    {
        // There are six placement attempts, and spots within 30 of the track are skipped, so 0–6
        // ships appear. The ±112 range stays inside the 140 padding.
        for (int j=0;j<6;j++)
        {
            Vector3 kj = new Vector3(Rnd(lo.x-112,hi.x+112), Origin.y - 2.5f, Rnd(lo.z-112,hi.z+112));
            if (TooCloseToTrack(kj, 30f)) continue;
            Ship(kj, Quaternion.Euler(0, Rnd(0,360), 0), Rnd(0.8f,1.3f), j);
        }
    }
    // ASTRO-DOME: torres-cidade distantes cobrem o horizonte (escala de filme, silhueta).
    if (trackId == 6)
    {
        Vector3 ctr = (lo + hi) * 0.5f;
        for (int z = 0; z < 48; z++)
        {
            // There are 48 segments at 7.5° each. Each segment stacks four bands at radii 80, 83,
            // 86 and 89 that grow taller outward.
            float a = z * (360f / 48f);
            Quaternion qz = Quaternion.Euler(0, a, 0);
            for (int s = 0; s < 4; s++)
                VBox(ctr + qz * new Vector3(0, 1 + s * RoadThick, 80 + s * 3), new Vector3(10.5f, RoadThick + s * 3.2f, 3), qz,
                     s % 2 == 0 ? H("ffe9ae") : H("c8b898"), false);
            // Every fourth segment, 12 in all, gets an 18-tall tower centred at 9 at radius 93.
            // The lamp at 18.6 with height 1.2 sits directly on its top.
            if (z % 4 == 0)  // torre alta com winglight no topo: pontuacao de leitura de distancia
            {
                VBox(ctr + qz * new Vector3(0, 9, 93), new Vector3(2, 18, 2), qz, H("ffe9ae"), false);
                VBox(ctr + qz * new Vector3(0, 18.6f, 93), new Vector3(RoadThick, 1.2f, RoadThick), qz, H("FF774A"), true);
            }
        }
        VBox(ctr + Vector3.up * 0.5f, new Vector3(30, 2, 30), Quaternion.Euler(0, 45, 0), H("fff2da"), false);   // praca
        VBox(ctr + Vector3.up * RoadThick, new Vector3(26, 0.4f, 26), Quaternion.Euler(0, 45, 0), H("74c45a"), false);
        var mb = new WorldGen.MB();   // cristal signature girando na praca
        OBox(mb, Vector3.zero, new Vector3(4,9,4), Quaternion.Euler(0,0,0), H("ff7a3d"), true, true);
        OBox(mb, Vector3.zero, new Vector3(3,11,3), Quaternion.Euler(0,45,0), H("ff7a3d"), true, true);
        // The two boxes are turned 45° from each other and become one DynObj added to decoSpin,
        // not decoBob.
        var cr = DynObj("Cristal", ctr + Vector3.up * 9, Quaternion.identity, mb);
        decoSpin.Add(cr);
    }
}
void ApplyAtmosphere()
{
    // If no Background instance exists, nothing is applied and the method returns quietly.
    var bg = Background.I; if (bg == null) return;
    bg.SetMood(theme.fog, theme.tint, 0f);
    bg.ForceWeather(false, false);
    bg.timeOfDay = theme.tod;                       // bioma escolhe a fase do dia
    bg.regionSnow = theme.snow;
    // Dust is zeroed because only snow comes from the theme.
    bg.regionDust = 0f;
}
void HoldAtmosphere(Vector3 focus)   // re-aplica a cada frame: SetMood corrotina, time-of-day e venti derivam sozinhos
{
    // Only time of day, centre and forced weather are rewritten here. Mood, snow and dust stay as
    // ApplyAtmosphere left them.
    var bg = Background.I; if (bg == null) return;
    bg.timeOfDay = theme.tod;                      // o "dia" do bioma vigora durante a corrida inteira
    bg.center = focus;
    bg.ForceWeather(false, false);
}
static void ResetRegionWeather()
{
    // Only the region snow and dust are cleared. Time of day and mood are left as the race set
    // them.
    var bg = Background.I; if (bg == null) return;
    bg.regionSnow = 0f; bg.regionDust = 0f;
}
void LateUpdate()
{
    // Nevoa propria da corrida: linear, mais curta na forja.
    if (!running) return;
    // These global RenderSettings are written every frame while running, so they override anything
    // else that sets fog. Nothing here switches fog back once running is false.
    RenderSettings.fog = true;
    RenderSettings.fogMode = FogMode.Linear;
    RenderSettings.fogStartDistance = theme.kind == 3 ? 40 : 80;
    RenderSettings.fogEndDistance = theme.kind == 3 ? 170 : 300;
}

// ===================== helpers de veiculo =====================
static VDef VehicleDef(int i) { return Vehicles[Mathf.Clamp(i,0,Vehicles.Length-1)]; }
/// <summary>
/// An out-of-range paint index such as −1 falls back to the vehicle's body colour. VehicleDef
/// clamps veh, so any vehicle index resolves.
/// </summary>
static Color PaintColor(int i, int veh) { return i >= 0 && i < Paints.Length ? Paints[i] : VehicleDef(veh).body; }

static Transform Piv(Transform parent, Vector3 lp, string name = "p")
{
    // SetParent with false keeps local values, so lp is a position relative to parent.
    var t = new GameObject(name).transform; t.SetParent(parent, false); t.localPosition = lp; return t;
}
static void Mesh(Transform parent, string name, WorldGen.MB mb, bool additive = false)
{
    // Empty builders are skipped, so no empty child objects are created.
    if (mb.v.Count == 0) return;
    EnsureTrackMats();
    // Every mesh gets tLit, and the second material is tAdd for additive parts and tGlow
    // otherwise. EnsureTrackMats runs first so these exist.
    var g = WorldGen.MakeObject(parent, name, mb, new WorldGen.MB(), tLit, additive ? tAdd : tGlow, false);
    if (additive)
    {
        var r = g.GetComponent<MeshRenderer>();
        // aditivos emissivos nao recebem nem projetam sombra
        if (r != null) { r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; r.receiveShadows = false; }
    }
}
/// <summary>
/// Dk scales RGB and forces alpha to 1, and a k above 1 brightens, as Wheel does with 1.3. Lt moves
/// toward white by k.
/// </summary>
static Color Dk(Color c, float k) { return new Color(c.r*k, c.g*k, c.b*k, 1); }
static Color Lt(Color c, float k) { return Color.Lerp(c, Color.white, k); }

VModel BuildVehicle(Transform parent, int veh, Color paint, CharacterLook look, Color seatColor)
{
    EnsureTrackMats();
    var d = VehicleDef(veh);
    var vm = new VModel { moto = d.moto };
    vm.root = Piv(parent, Vector3.zero, "Veiculo");
    vm.body = Piv(vm.root, Vector3.zero, "Corpo");
    vm.tilt = Piv(vm.body, Vector3.zero, "Inclina");
    var mb = new WorldGen.MB();   // chassi (pintura)
    var mbLamp = new WorldGen.MB();   // runas / faróis aditivos
    Vector3 seat;
    // Case 0 and any veh outside 1–7 build KartSpark, while d comes from the clamped VehicleDef.
    // For example, veh = 9 gets the last definition with KartSpark geometry. Each builder returns
    // the seat's local position.
    switch (veh)
    {
        case 1: seat = KartCeleste(vm, mb, mbLamp, paint, d.glow); break;
        case 2: seat = KartDragon(vm, mb, mbLamp, paint, d.glow); break;
        case 3: seat = KartLantern(vm, mb, mbLamp, paint, d.glow); break;
        case 4: seat = MotoBlade(vm, mb, mbLamp, paint, d.glow); break;
        case 5: seat = MotoComet(vm, mb, mbLamp, paint, d.glow); break;
        case 6: seat = MotoViper(vm, mb, mbLamp, paint, d.glow); break;
        case 7: seat = MotoStorm(vm, mb, mbLamp, paint, d.glow); break;
        default: seat = KartSpark(vm, mb, mbLamp, paint, d.glow); break;
    }
    // Both meshes hang under tilt, so the chassis and the additive parts lean together.
    Mesh(vm.tilt, "Chassi", mb);
    Mesh(vm.tilt, "Runas", mbLamp, true);

    // ---------- piloto: mesmo personagem-voxel do quarto, sentado no banco ----------
    if (look != null)
    {
        // Motos use 0.8 and karts 0.78. Larger riders get ×1.08, for example a kart rider at 0.78
        // × 1.08 ≈ 0.842. The pivot drops 0.8·shrink below the seat.
        float shrink = d.moto ? 0.8f : 0.78f;
        if (VoxelFactory.RaceScale(look) > 1.01f) shrink *= 1.08f;   // gorducho encolhe MENOS: preenche o banco
        vm.rider = Piv(vm.tilt, seat - new Vector3(0, 0.8f * shrink, 0), "Piloto");
        vm.rider.localScale = Vector3.one * shrink;
        vm.m = VoxelFactory.BuildCharacter(vm.rider, look, seatColor);
        // PoseRider runs only after vm.m has been built.
        PoseRider(vm, 0, 0, 0);
    }
    // ---------- extras ----------
    BuildExtras(vm, d);
    // Renderers are gathered last, with inactive ones included, so they cover the rider and
    // extras.
    vm.renderers = vm.root.GetComponentsInChildren<Renderer>(true);
    return vm;
}

/// <summary>
/// Each wheel gets its own pivot under tilt, so a caller can spin it separately. The axle is the
/// local x axis.
/// </summary>
static Transform Wheel(VModel vm, Vector3 lp, float r, float w, Color rim, Color hub, bool spikes = false)
{
    var piv = Piv(vm.tilt, lp, "Roda");
    var mb = new WorldGen.MB(); var ra = new WorldGen.MB();
    // Four boxes at 22.5° steps about x combine with a square's 90° symmetry to form a 16-sided
    // tyre profile. Alternate boxes are 1.3× brighter.
    Color tire = new Color(0.12f,0.11f,0.14f);
    // pneu: cilindro em voxel usando orientacao para direita (x = largura)
    for (int i=0;i<4;i++)
        OBox(mb, Vector3.zero, new Vector3(w, r*2, r*Drift1), Quaternion.Euler(i*22.5f,0,0), i%2==0 ? tire : Dk(tire,1.3f), false, true);
    // aro colorido nas duas faces
    float sg = Mathf.Sign(lp.x);
    OBox(ra, new Vector3(sg*(w*0.5f+0.01f),0,0), new Vector3(0.04f, r*1.3f, r*0.45f), Quaternion.identity, rim, true, true);
    OBox(ra, new Vector3(sg*(w*0.5f+0.01f),0,0), new Vector3(0.04f, r*0.45f, r*1.3f), Quaternion.identity, rim, true, true);
    // calota
    OBox(mb, new Vector3(sg*(w*0.5f+0.03f),0,0), new Vector3(0.06f, r*0.5f, r*0.5f), Quaternion.Euler(45,0,0), hub, false, true);
    if (spikes)
    {
        // Six studs sit at 60° steps about the axle, just outside the tread at r·1.02.
        for (int i=0;i<6;i++)
            OBox(mb, Quaternion.Euler(i*60,0,0)*new Vector3(sg*w*0.3f, r*1.02f, 0), new Vector3(0.12f,0.16f,0.12f), Quaternion.Euler(i*60,0,0), new Color(0.8f,0.78f,0.7f), false, true);
    }
    Mesh(piv, "Pneu", mb);
    Mesh(piv, "Aro", ra, true);
    return piv;
}

static Transform HoverRing(VModel vm, Vector3 lp, float r, Color c, Color dark)
{
    var anel = Piv(vm.tilt, lp, "Anel");
    var mb = new WorldGen.MB(); var mbl = new WorldGen.MB();
    // Twelve segments at 30° about x form the ring, and every third one is lightened.
    int n = 12;
    for (int i=0;i<n;i++)
    {
        float a = i*360f/n;
        var q = Quaternion.Euler(a,0,0);
        OBox(mb, q*new Vector3(0, r, 0), new Vector3(0.22f,0.16f, r*0.55f), q, i%3==0 ? Lt(dark,0.2f) : dark, false, true);
        // Even segments get a glowing strip 0.1 inside the ring radius, so the glow sits just
        // inside the dark shell.
        if (i%2==0)
            OBox(mbl, q*new Vector3(0, r-0.1f, 0), new Vector3(0.26f,0.06f, r*0.35f), q, c, true, true);
    }
    // The central bar uses c scaled by 0.7 and is built into the additive Brilho mesh along with
    // the strips.
    OBox(mbl, Vector3.zero, new Vector3(0.1f, r*1.1f,0.1f), Quaternion.identity, c*0.7f, true, true);
    Mesh(anel, "Aro", mb);
    Mesh(anel, "Brilho", mbl, true);
    return anel;
}
}
}
