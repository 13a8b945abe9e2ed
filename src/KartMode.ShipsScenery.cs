/*
 * Builds the track's set pieces and scenery as voxel boxes placed relative to samples of the main
 * path. Cannons, DragonFire, Pools, RuneRing and Galleon build nothing when called: each adds a
 * delegate to dynMakers, and the geometry and any controller object (KCannons, KDragon, KPools)
 * are made only when that delegate runs. The controllers added to dyns get the arrays and
 * transforms prepared here. BuildDynVisuals makes the start line, light gantry and grid marks,
 * filling lampRed and lampGreen with hidden lamps. BuildScenery scatters props beside the main
 * path and uses TooCloseToTrack to keep them off every stretch of the main path and its branches.
 */
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Exceptions;
using UnityEngine;

namespace SelvaNex
{
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Places n cannon shots across the range a..b, each fired from a ship parked beyond one
        /// edge of the road; the sign of side chooses which edge, along the path's lateral vector.
        /// </summary>
        void Cannons(float a, float b, int n, float side)
        {
            dynMakers.Add(delegate {
            // If the converted end comes before the start, main.len is added so the range wraps
            // through the path's end: s0 = 900, s1 = 100 and len = 1000 give span = 200.
            float s0 = TD2S(a), s1 = TD2S(b), span = s1 - s0; if (span < 0f) span += main.len;
            KCannons c = new KCannons { km = this, path = main, s0 = s0, s1 = s1 };
            c.target = new Vector3[n]; c.muzzle = new Vector3[n]; c.up = new Vector3[n];
            // Every per-cannon array has length n; n = 0 leaves them empty and still adds the
            // controller, and a negative n throws when the arrays are allocated.
            c.phase = new float[n]; c.ball = new Transform[n]; c.mark = new Transform[n]; c.lastCycle = new int[n];
            for (int i = 0; i < n; i++) {
                // Each cannon sits at the centre of one of n equal slices: with span = 200 and n =
                // 4 the offsets are 25, 75, 125 and 175.
                float s = s0 + span * (i + 0.5f) / n;
                Vector3 row0 = PathPoint(main, s, out var fw, out var uu, out var latr);
                float hh0 = main.half[IndexAt(main, s)];
                // The impact point stays within 60% of the half-width at that sample, so it always
                // lands on the road.
                c.target[i] = row0 + latr * Rnd(-hh0 * 0.6f, hh0 * 0.6f);
                c.up[i] = uu; c.phase[i] = i * 1.7f + Rnd(0f, 1f);
                // -99 is the starting value of lastCycle for every cannon, and phase spreads the
                // cannons by 1.7 each plus a Rnd offset.
                c.lastCycle[i] = -99;
                // nave de costado, bem afastada da borda da pista
                Vector3 shipPos = row0 + latr * (side * (hh0 + 34f)) - Vector3.up * 2f;
                Ship(shipPos, Quaternion.LookRotation(fw, Vector3.up), 1f, i);
                // The muzzle is 5 units up and 5 units back toward the road from the ship's
                // position.
                c.muzzle[i] = shipPos + Vector3.up * 5f - latr * side * 5f;
                var bm = new WorldGen.MB();
                OBox(bm, Vector3.zero, Vector3.one * 1.1f, Quaternion.identity, H("1a1a22"), false, true);
                // The ball is two overlapping cubes, the second turned 45 degrees on two axes.
                OBox(bm, Vector3.zero, Vector3.one * 1.1f, Quaternion.Euler(45f, 45f, 0f), H("1a1a22"), false, true);
                c.ball[i] = DynObj("Bala", c.muzzle[i], Quaternion.identity, bm, false);
                // The ball and the target mark both start hidden.
                c.ball[i].gameObject.SetActive(false);
                var bm2 = new WorldGen.MB();
                for (int k = 0; k < ItemKinds; k++) {
                    // The target mark has ItemKinds bars spread evenly around its centre, each
                    // turned 90 degrees from its own spoke, with two crossed bars at the centre.
                    Vector3 dir = Quaternion.Euler(0f, k * 360f / ItemKinds, 0f) * Vector3.forward;
                    OBox(bm2, dir * 3.6f, new Vector3(2.3f, 0.04f, 0.35f), Quaternion.Euler(0f, k * 360f / ItemKinds + 90f, 0f), new Color(1f, 0.25f, 0.2f), true, true);
                }
                OBox(bm2, Vector3.zero, new Vector3(1.2f, 0.04f, 0.3f), Quaternion.Euler(0f, 45f, 0f), new Color(1f, 0.3f, 0.2f), true, true);
                OBox(bm2, Vector3.zero, new Vector3(1.2f, 0.04f, 0.3f), Quaternion.Euler(0f, -45f, 0f), new Color(1f, 0.3f, 0.2f), true, true);
                // The mark is raised 0.1 along the path's up vector and aligned with the road
                // surface.
                c.mark[i] = DynObj("Alvo", c.target[i] + uu * 0.1f, Quaternion.LookRotation(fw, uu), bm2, true);
                c.mark[i].gameObject.SetActive(false);
            }
            dyns.Add(c);
            });
        }

        /// <summary>dragão voando na faixa a..b: corpo escuro, chifres, cauda e asas presas em pivôs.</summary>
        void DragonFire(float a, float b)
        {
            // The dragon model is built once under a root parented to trackRoot; KDragon gets that
            // root as body, the range and span.
            dynMakers.Add(delegate {
            float s0 = TD2S(a), s1 = TD2S(b), span = s1 - s0; if (span < 0f) span += main.len;
            KDragon dr = new KDragon { km = this, path = main, s0 = s0, s1 = s1, span = span };
            var root = new GameObject("DragaoCorrompido").transform; root.SetParent(trackRoot, false);
            var mb = new WorldGen.MB();
            var dragD = H("2a1838"); var dragO = H("3e2452"); var dEye = H("d070ff"); var dlamp = H("ff5af0");
            OBox(mb, new Vector3(0f, 0f,    0f), new Vector3(2.2f, 1.8f, 4.6f), Quaternion.identity,                dragD, false, true);  // barriga/coxas: largura máxima
            OBox(mb, new Vector3(0f, 0.95f, 0f), new Vector3(0.5f, 0.4f, 4.2f), Quaternion.identity,                dEye,  true,  true);  // faixa brilhante do dorso
            OBox(mb, new Vector3(0f, 0.6f,  2.9f), new Vector3(1.3f, 1.2f, 1.8f), Quaternion.Euler(-20f, 0f, 0f),   dragO, false, true);  // peitoral
            OBox(mb, new Vector3(0f, 1.1f,  4.1f), new Vector3(1.4f, 1.1f, 1.7f), Quaternion.identity,             dragD, false, true);  // nuca/pescoço base (largo)
            OBox(mb, new Vector3(0f, 0.75f, 5.1f), new Vector3(1.1f, 0.5f, 1.1f), Quaternion.identity,             dragO, false, true);  // pescoço topo (afina)
            OBox(mb, new Vector3(-0.4f, 1.4f,  4.7f), new Vector3(0.25f, 0.2f, 0.1f), Quaternion.identity,             dlamp, true,  true);  // olho
            OBox(mb, new Vector3( 0.4f, 1.4f,  4.7f), new Vector3(0.25f, 0.2f, 0.1f), Quaternion.identity,             dlamp, true,  true);
            foreach (float sx in new[] { -1f, 1f })
                OBox(mb, new Vector3(sx * 0.5f, 2f,   3.6f), new Vector3(0.25f, 1.1f, 0.25f), Quaternion.Euler(-35f, 0f, sx * 15f), dragD, false, true);  // chifre
            // Five tail segments step 1.1 back, shrink by 0.25 in width and 0.18 in height, sink
            // 0.1 and tilt 8 more degrees each time.
            for (int i = 0; i < 5; i++) OBox(mb, new Vector3(0f, -0.1f * i, -2.8f - i * 1.1f), new Vector3(1.5f - i * 0.25f, 1.2f - i * 0.18f, 1.2f), Quaternion.Euler(8f * i, 0f, 0f), (i % 2 == 0 ? dragD : dragO), false, true);  // cauda (tons alternados)
            OBox(mb, new Vector3(0f, -0.6f, -8.6f), new Vector3(1.2f, 0.12f, 1f), Quaternion.identity, dEye, true, true);  // ferrão
            WorldGen.MakeObject(root, "Corpo", mb, new WorldGen.MB(), tLit, tGlow, false);
            dr.body = root;
            // asas em pivôs próprios, pra poderem bater
            dr.wingL = VoxelPivot(root, new Vector3(-1f, 0.6f, 0.4f));
            dr.wingR = VoxelPivot(root, new Vector3( 1f, 0.6f, 0.4f));
            foreach (var w in new[] { dr.wingL, dr.wingR }) {
                // A wing's side comes from comparing it with wingL, so wingL's segments grow
                // toward negative x and wingR's toward positive x.
                float sgn = (w == dr.wingL) ? -1f : 1f;
                var m2 = new WorldGen.MB();
                for (int i = 0; i < 4; i++) {
                    // Each of the four segments sits 1.5 further out, 0.15 lower, 0.3 further back
                    // and 0.5 shorter than the one before, topped by a thin strip.
                    OBox(m2, new Vector3(sgn * (1.4f + i * 1.5f), 0.1f  - i * 0.15f, -i * 0.3f), new Vector3(1.6f, 0.18f, 3.2f - i * 0.5f), Quaternion.identity, (i % 2 == 0 ? dragO : dragD), false, true);
                    OBox(m2, new Vector3(sgn * (1.4f + i * 1.5f), 0.22f - i * 0.15f, -1.2f - i * 0.3f), new Vector3(1.3f, 0.06f, 0.2f), Quaternion.identity, dEye, true, true);
                }
                WorldGen.MakeObject(w, "Asa", m2, new WorldGen.MB(), tLit, tGlow, false);
            }
            dyns.Add(dr);
            });
        }

        /// <summary>pivô de rotação em voxel (ex.: asa do dragão anexada num pivô pra dar a volta em X)</summary>
        Transform VoxelPivot(Transform parent, Vector3 lp)
        {
            // With worldPositionStays false, lp is kept as a position relative to the parent.
            var t = new GameObject("p").transform; t.SetParent(parent, false); t.localPosition = lp; return t;
        }

        /// <summary>poços rasos ao longo da faixa a..b, alternando os lados da via, cada um com uma
        /// bolha flutuando por cima.</summary>
        void Pools(float a, float b, int n)
        {
            // Sets out n shallow pools across a..b, each with a bubble floating above it; KPools
            // gets the position, lateral offset and radius of every pool.
            dynMakers.Add(delegate {
            float s0 = TD2S(a), s1 = TD2S(b), span = s1 - s0; if (span < 0f) span += main.len;
            KPools kp = new KPools { km = this, path = main, s0 = s0, s1 = s1 };
            kp.sAt = new float[n]; kp.lat = new float[n]; kp.rad = new float[n];
            for (int i = 0; i < n; i++) {
                float s = s0 + span * (i + 0.5f) / n;
                Vector3 row0 = PathPoint(main, s, out var fw, out var uu, out var latr);
                float hh = main.half[IndexAt(main, s)];
                // Even indices go to the negative lateral side and odd to the positive, each
                // between 0.3 and 0.6 of the half-width from the centre.
                kp.sAt[i] = s; kp.lat[i] = ((i & 1) == 0 ? -1f : 1f) * hh * Rnd(0.3f, 0.6f);
                kp.rad[i] = Rnd(2f, 2.8f);
                Vector3 pos = row0 + latr * kp.lat[i] + uu * 0.05f;
                Quaternion rot = Quaternion.LookRotation(fw, uu);
                // disco central + discos em volta
                for (int k = 0; k < 7; k++) {
                    // Disc 0 sits at the centre; discs 1 to 6 sit on a circle of radius rad times
                    // ThrowTime at 51 degree steps, from 51 to 306 degrees.
                    Vector3 ang = Quaternion.Euler(0f, k * 51f, 0f) * Vector3.forward * (k == 0 ? 0f : kp.rad[i] * ThrowTime);
                    VBox(pos + rot * ang, new Vector3(kp.rad[i] * 0.9f, 0.06f, kp.rad[i] * 0.9f), rot * Quaternion.Euler(0f, k * 23f, 0f), k == 0 ? H("e070ff") : H("1a1a22"), true);
                }
                var bb = new WorldGen.MB();
                OBox(bb, Vector3.zero, Vector3.one * 0.5f, Quaternion.Euler(45f, 45f, 0f), H("5fb0ff"), true, true);
                var bubT = DynObj("Bolha", pos + uu * 0.3f, rot, bb, true);
                // Each bubble is registered in decoBob with its own phase, i, so neighbouring
                // pools do not bob together.
                decoBob.Add(new Bob { t = bubT, p = pos + uu * 0.3f, amp = 0.25f, speed = 3f, phase = i });
            }
            dyns.Add(kp);
            });
        }

        /// <summary>anel rúnico em pé por cima da via, com dois pilares ao longo da pista.</summary>
        void RuneRing(float at, float R, float side)
        {
            // The ring is centred R above the path point and moved by side along the lateral
            // vector, so here side is a distance, not just a sign.
            dynMakers.Add(delegate {
            float s = TD2S(at);
            Vector3 row0 = PathPoint(main, s, out var fwd, out _, out var latr);
            Vector3 tgt = row0 + Vector3.up * R + latr * side;
            Quaternion rot = Quaternion.LookRotation(Flat(fwd).normalized, Vector3.up);
            var mb = new WorldGen.MB();
            // 32 segments at 11.25 degrees make a full circle around the local x axis, so the ring
            // stands in the vertical plane that contains the flattened direction of travel.
            for (int k = 0; k < 32; k++) {
                float ang = k * 11.25f;
                Vector3 ringDir = Quaternion.Euler(ang, 0f, 0f) * Vector3.up;
                // Every fourth block uses the glow colour and the rest the rail colour; rune
                // strips sit on even blocks, 0.8 further out.
                OBox(mb, ringDir * (R + 4f), new Vector3(1.4f, 1.2f, 5f), Quaternion.Euler(ang, 0f, 0f), (k % 4 == 0) ? theme.glow : theme.rail, false, true);
                if (k % 2 == 0) OBox(mb, ringDir * (R + 4.8f), new Vector3(0.3f, 0.3f, 3f), Quaternion.Euler(ang, 0f, 0f), theme.rune, true, true);
            }
            DynObj("AnelRunico", tgt, rot, mb, false);
            foreach (float sx in new[] { -1f, 1f })
                VBox(tgt + fwd * (sx * (R + 6f)) - Vector3.up * (R * 0.5f + 2f), new Vector3(2f, R + 4f, 2f), Quaternion.LookRotation(fwd), theme.rail, false);
            });
        }

        /// <summary>Nave-galeão voxel longa: casco em camadas, amurada dourada, pares de mastros
        /// com velas e gurupés na proa.</summary>
        void Galleon(float a, float b)
        {
            dynMakers.Add(delegate {
            // The galleon spans the straight line between the path points at a and b, is 14 longer
            // than that distance, and is turned to face the flattened start-to-end direction.
            float s0 = TD2S(a), s1 = TD2S(b);
            Vector3 start = PathPoint(main, s0, out var f0, out var u0, out var l0);
            Vector3 end = PathPoint(main, s1, out var f1, out var u1, out var l1);
            Vector3 mid = (start + end) * 0.5f;
            float hull = Vector3.Distance(start, end) + 14f;
            Vector3 fwd = Flat(end - start); Quaternion rot = Quaternion.LookRotation(fwd.normalized, Vector3.up);
            Color wood = H("3a2230"), woodDark = H("2a1a28"), gold = H("e8c060"), cloth = H("f4ecd8");
            // Five hull layers go down in steps of 1.1, each 2.6 narrower and 3 shorter than the
            // one above.
            for (int i = 0; i < 5; i++)
                VBox(mid + rot * new Vector3(0f, -1.2f - i * 1.1f, 0f),
                    new Vector3(24f - i * 2.6f, 1.1f, hull - i * 3f), rot, (i % 2 == 0) ? wood : woodDark, false);
            // A block below the hull at its front end, 6.8 down.
            VBox(mid + rot * new Vector3(0f, -6.8f, hull * 0.5f + 1f), new Vector3(6f, 3f, 4f), rot, woodDark, false);
            foreach (float s in new[] { -1f, 1f })
            {
                VBox(mid + rot * new Vector3(s * 12.4f, 0.6f, 0f), new Vector3(0.8f, 1.4f, hull), rot, woodDark, false);
                VBox(mid + rot * new Vector3(s * 12.4f, 1.4f, 0f), new Vector3(0.9f, 0.2f, hull), rot, gold, true);
                // Side blocks every 6 units cover the middle 80% of the hull on both sides.
                for (float z = -hull * 0.4f; z < hull * 0.4f; z += 6f)
                    VBox(mid + rot * new Vector3(s * 12.9f, -1.8f, z), new Vector3(0.6f, 0.9f, 1.2f), rot, H(""), false);
            }
            // Two mast positions times two sides give four masts, each 18 tall and centred at 9,
            // so its base is at deck level.
            foreach (float z in new[] { -hull * 0.28f, hull * 0.22f })
                foreach (float s in new[] { -1f, 1f })
                {
                    VBox(mid + rot * new Vector3(s * 11f, 9f, z), new Vector3(1f, 18f, 1f), rot, woodDark, false);
                    for (int k = 0; k < 3; k++)
                        VBox(mid + rot * new Vector3(s * 11f, 6f + k * 4.5f, z + 0.8f), new Vector3(7f - k * 1.4f, 3.8f, 0.3f), rot,
                            (k == 1) ? H("e04a3a") : cloth, false);
                }
            VBox(mid + rot * new Vector3(0f, 2f, hull * 0.5f + 3f), new Vector3(1f, 1f, 6f), rot * Quaternion.Euler(-20f, 0f, 0f), woodDark, false);
            });
        }

        /// <summary>NAVE voxel: deck em camadas de tons alternados, proa, gurupés, dois mastros com
        /// velas e bandeira, peças nas bordas e uma lâmina clara por baixo.</summary>
        void Ship(Vector3 c, Quaternion rot, float scale, int seed)
        {
            // Builds a ship centred on c; seed's parity picks the flag colour, and Cannons passes
            // the cannon index here.
            Color wood = H(""), woodL = H(""), cloth = H("f4ecd8"), flag = seed % 2 == 0 ? H("") : H("c03a30");
            // DECK: 4 camadas de 1.1 de altura, cada uma mais larga e longa que a de baixo
            float lenD = 26f * scale; float widD = 9f * scale;
            // Layer 0 is the smallest and layer 3 the full size: at scale 1 they run from 4.8 by
            // 17 up to 9 by 26.
            for (int i = 0; i < 4; i++) VBox(c + rot * new Vector3(0f, i * 1.1f, 0f), new Vector3(widD - (3 - i) * 1.4f, 1.1f, lenD - (3 - i) * 3f), rot, i % 2 == 0 ? wood : woodL, false);
            // popa elevada + gurupés
            VBox(c + rot * new Vector3(0f, 4.6f, -lenD * 0.42f), new Vector3(widD, 2.4f, 4f), rot, woodL, false);
            VBox(c + rot * new Vector3(0f, 2.2f, lenD * ThrowTime), new Vector3(0.6f, 0.6f, 6f), rot * Quaternion.Euler(-18f, 0f, 0f), woodL, false);
            // mastros com três velas cada + bandeira no topo
            for (int i = 0; i < 2; i++) {
                // At scale 1 the two masts stand at -3.12 and 5.72 along the length; each is 16
                // tall, running from 3 to 19, with the flag at 19.4.
                float sx = i == 0 ? -lenD * 0.12f : lenD * 0.22f;
                VBox(c + rot * new Vector3(0f, 11f, sx), new Vector3(0.8f, 16f, 0.8f), rot, woodL, false);
                for (int k = 0; k < 3; k++) VBox(c + rot * new Vector3(0f, 7f + k * 3.8f, sx + 0.6f), new Vector3(widD * 0.9f - k * 1.4f, 3.2f, 0.3f), rot, cloth, false);
                VBox(c + rot * new Vector3(0.9f, 19.4f, sx), new Vector3(1.8f, 1f, 0.1f), rot, flag, false);
            }
            // peças nas bordas
            for (int i = 0; i < 4; i++)
                foreach (float s in new[] { -1f, 1f })
                    VBox(c + rot * new Vector3(s * (widD * 0.5f + 0.1f), 2.6f, -lenD * 0.3f + i * lenD * 0.2f), new Vector3(0.6f, 0.7f, 1.4f), rot, H(""), false);
            // The light plate is offset along world up, not by rot, and is 3 wider and 4 longer
            // than the deck.
            VBox(c + Vector3.up * 0.2f, new Vector3(widD + 3f, 0.1f, lenD + 4f), rot, new Color(0.85f, 0.95f, 1f), true);
        }

        // ------------------------------------------------------------ voxel visuals
        /// <summary>faixa de largada xadrez, pórtico com semáforo de 3 luzes (vermelha/verde,
        /// escondidas até a contagem) e marcas do grid de 8 vagas.</summary>
        void BuildDynVisuals()
        {
            // Everything here is placed from the path's first sample, aligned with its forward and
            // up vectors, and uses the half-width there.
            Vector3 row0 = PathPoint(main, 0f, out var f0, out var u0, out var l0);
            Quaternion rot = Quaternion.LookRotation(f0, u0);
            float hh = main.half[0];
            // faixa de largada: duas linhas xadrez branco/preto na largura da via
            int raceBlocks=Mathf.RoundToInt(hh*2f);
            for(int k=0;k<raceBlocks;k++)
                for(int line=0;line<2;line++)
                    VBox(row0 + rot * new Vector3(-hh + 0.5f + k,0.03f,line*0.6f-0.3f),
                        new Vector3(1f,0.05f,0.6f), rot, ((k+line)&1)==0?Color.white:new Color(0.1f,0.1f,0.14f), false);
            float rh = 8f;
            // The two gantry posts stand 4.4 beyond each edge, 8 tall and centred at 4, with glow
            // strips at heights 1, 2.5, 4, 5.5 and 7.
            foreach (float s in new[] { -1f, 1f }) {
                Vector3 pos = row0 + rot * new Vector3(s * (hh + 4.4f), rh * 0.5f, 0f);
                VBox(pos, new Vector3(1.4f, rh, 1.4f), rot, theme.rail, false);
                for (float y = 1f; y < rh; y += 1.5f) VBox(row0 + rot * new Vector3(s * (hh + 4.4f), y, -0.72f), new Vector3(0.7f, 0.35f, 0.06f), rot, theme.glow, true);
                VBox(row0 + rot * new Vector3(s * (hh + 4.4f), rh + 0.8f, 0f), new Vector3(2f, 1.6f, 2f), rot * Quaternion.Euler(0f, 45f, 0f), theme.rune, true);
            }
            VBox(row0 + rot * new Vector3(0f, rh + 0.6f, 0f), new Vector3(hh * 2f + 10f, 1.8f, 1f), rot, new Color(0.18f, 0.16f, 0.3f), false);
            // banner com faixa alternando branco e a cor de destaque do tema
            for (int k = 0; k < Mathf.RoundToInt(hh * 2f + 8f); k++)
                VBox(row0 + rot * new Vector3(-hh - 4f + 0.5f + k, rh + 0.6f, -0.52f), new Vector3(0.5f, 0.5f, 0.06f), rot, (k & 1) == 0 ? Color.white : theme.accent, true);
            for (int i = 0; i < 3; i++) {
                // Three lights are spaced 2.2 apart across the road centre, 1.1 below the crossbar
                // height.
                Vector3 sp = row0 + rot * new Vector3((i - 1) * 2.2f, rh - 1.1f, -0.9f);
                VBox(sp + rot * new Vector3(0, 0.95f, 0.2f), new Vector3(0.25f, 0.9f, 0.25f), rot, new Color(0.15f, 0.14f, 0.2f), false);
                VBox(sp + rot * new Vector3(0, 0f, 0.15f), new Vector3(RoadThick, RoadThick, 0.5f), rot, new Color(0.1f, 0.1f, 0.14f), false);
                VBox(sp + rot * new Vector3(0, 0f, -0.12f), new Vector3(1.05f, 1.05f, 0.08f), rot, new Color(0.22f, 0.2f, 0.26f), false);
                var lr = new WorldGen.MB(); OBox(lr, Vector3.zero, new Vector3(1f, 1f, 0.1f), Quaternion.identity, new Color(1f, 0.25f, 0.2f), true, true);
                OBox(lr, new Vector3(0, 0, -0.04f), new Vector3(1.9f, 1.9f, 0.02f), Quaternion.identity, new Color(1f, 0.2f, 0.15f) * 0.35f, true, true);
                lampRed[i] = DynObj("LuzVermelha", sp + rot * new Vector3(0, 0, -0.2f), rot, lr, true);
                var lg = new WorldGen.MB(); OBox(lg, Vector3.zero, new Vector3(1f, 1f, 0.1f), Quaternion.identity, new Color(0.35f, 1f, 0.45f), true, true);
                OBox(lg, new Vector3(0, 0, -0.04f), new Vector3(1.9f, 1.9f, 0.02f), Quaternion.identity, new Color(0.3f, 1f, 0.4f) * 0.35f, true, true);
                // Each light has a red and a green version; the green sits 0.01 further forward so
                // the two never share a plane.
                lampGreen[i] = DynObj("LuzVerde", sp + rot * new Vector3(0, 0, -0.21f), rot, lg, true);
                // Both start hidden, and lampRed and lampGreen need at least three slots.
                lampRed[i].gameObject.SetActive(false); lampGreen[i].gameObject.SetActive(false);
            }
            // grid: uma marca branca à frente de cada uma das 8 vagas
            for (int i = 0; i < 8; i++) {
                GridSpot(i, out var gp, out var gr);
                // Each grid mark is moved forward from its slot by RoadThick along the slot's own
                // rotation.
                VBox(gp + gr * Vector3.up * 0.03f + gr * Vector3.forward * RoadThick, new Vector3(2.6f, 0.04f, 0.25f), gr, new Color(1f, 1f, 1f), false);
            }
        }

        // -------------------------------------------------------- CENÁRIO
        void BuildScenery()
        {
            // decoração beirando a pista, espaçada ao longo da rota, dos dois lados
            int step = main.n;
            float minSp = 7f, nextRot = 0f;
            for (int i = 0; i < step; i++) {
                // An index is skipped while main.d[i] is below nextRot; once one is used, nextRot
                // moves to main.d[i] plus 7 times a Rnd factor from 0.7 to 1.4.
                if (main.d[i] < nextRot) continue; nextRot = main.d[i] + minSp * Rnd(0.7f, 1.4f);
                int th = main.th[i]; Vector3 row = main.p[i], u = main.r[i];
                foreach (float s in new[] { -1f, 1f })
                {
                    // Each side is skipped on its own when tr.NextDouble() is below 0.35, so a
                    // sample may get props on both sides, one or none.
                    if (tr.NextDouble() < 0.35) continue;
                    // The prop goes past the half-width, past max(0.9, main.sh[i]) and a further 6
                    // to 26 units, along the flattened main.r[i] times the side sign.
                    float o = main.half[i] + Mathf.Max(0.9f, main.sh[i]) + Rnd(6f, 26f);
                    Vector3 p = row + Flat(u).normalized * (s * o);
                    if (TooCloseToTrack(p, 7f)) continue; // sem decoração em cima de outro trecho da rota
                    // The prop gets the path point's height, not the height of the offset point.
                    Prop(th, p, Rnd(0f, 360f), Rnd(0.8f, 1.4f), main.p[i].y);
                }
            }
            Backdrop();
        }

        /// <summary>true se p fica perto de algum trecho da rota (principal ou ramos), na mesma
        /// faixa de altura. 'clear' = folga além da borda.</summary>
        bool TooCloseToTrack(Vector3 p, float clear)
        {
            // Only every second sample is checked; distance is measured in the horizontal plane,
            // and the point counts only if it is also within 14 units vertically.
            for (int i = 0; i < main.n; i += 2) { var v = p - main.p[i]; float thr = main.half[i] + UnityEngine.Mathf.Max(0.9f, main.sh[i]) + clear;
                // With half = 5, sh = 0.5 and clear = 7 the threshold is 12.9: a point 10 away and
                // 3 higher returns true, but the same point 20 higher does not.
                if (UnityEngine.Mathf.Abs(v.y) < 14f && v.x*v.x+v.z*v.z < thr*thr) return true; }
            // Branch samples use a fixed 1 in place of the main path's max(0.9, sh) term.
            foreach (var bo in branches) for (int i = 0; i < bo.n; i += 2) { var v = p - bo.p[i]; float thr = bo.half[i] + 1f + clear;
                if (UnityEngine.Mathf.Abs(v.y) < 14f && v.x*v.x+v.z*v.z < thr*thr) return true; }
            return false;
        }
    }
}
