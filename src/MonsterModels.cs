/*
 * Builds four monster models from their MonsterDef colours, plus IceCol, the per-point colour rule
 * that Frostan uses for its ice surfaces. Each builder calls Skeleton on the root and gets a
 * CharacterModel. It then moves some of that model's bone transforms and hangs pieces off them,
 * with offsets relative to each bone. Limb pieces sit at negative y below their pivots. Mirrored
 * pairs come from one loop over both sides, so left and right always match. ColGolem and ColTitan
 * place hard-edged pieces with explicit sizes, while Frostan and Icenus use Sculpt.Part builder
 * callbacks whose shapes ask a colour function per point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static SelvaNex.HiVoxel;

namespace SelvaNex
{
    public static partial class MonsterModels
    {
        // ===== Col-Golem — Colosso Elemental: blindado, grosso, vulcânico =====
        static CharacterModel ColGolem(Transform root, MonsterDef d)
        {
            System.Random rnd = new System.Random(904);
            CharacterModel m = Skeleton(root, 1.26f);
            Color rock = d.color, lit = Color.Lerp(d.color, Color.black, 0.4f), hi = Color.Lerp(d.color, Color.white, 0.2f);
            Color heat = d.fx, charred = C("241408"), glow = Color.Lerp(d.fx, Color.white, 0.35f);
            // Hips spread to ±0.42 so the 0.58-wide thighs below do not overlap at the centre
            // line.
            m.legL.localPosition = new Vector3(-0.42f, 0f, 0f); m.legR.localPosition = new Vector3(0.42f, 0f, 0f);
            foreach (Transform leg in new Transform[] { m.legL, m.legR })
            {
                X(leg, 0, -0.40f, 0, 0.58f, 0.80f, 0.62f, lit);                           // coxa colossal
                Plate(leg, new Vector3(0, -0.92f, 0.03f), new Vector3(0.56f, 0.50f, 0.60f), rock, hi, Vector3.zero);
                X(leg, 0, -1.17f, 0.10f, 0.66f, 0.18f, 0.80f, charred);                    // coturnos rachados
                // Lava vein runs down the front of the leg at z 0.32, just outside the 0.62-deep
                // thigh.
                Vein(leg, new Vector3(0.10f, -0.15f, 0.32f), new Vector3(-0.05f, -0.7f, 0.32f), 0.05f, heat);
            }
            X(m.torso, 0, 0.35f, 0, 1.15f, 0.72f, 0.82f, lit);                             // tronco ventral
            Plate(m.torso, new Vector3(0, 0.98f, 0.05f), new Vector3(1.60f, 0.8f, 1.0f), rock, hi, Vector3.zero);
            // Heat panel at z 0.52; the bars below sit at z 0.57, in front of it, so they read as
            // a grate over the glow.
            X(m.torso, 0, 0.98f, 0.52f, 0.62f, 0.50f, 0.08f, heat, true);                  // peito do coração vulcânico
            // Three vertical bars at x -0.20, 0 and 0.20; the next line adds one horizontal bar
            // across them at the panel's centre height 0.98.
            for (int l = -1; l <= 1; l++) X(m.torso, l * 0.20f, 0.98f, 0.57f, 0.06f, 0.52f, 0.05f, charred);
            X(m.torso, 0, 0.98f, 0.57f, 0.66f, 0.06f, 0.05f, charred);
            for (int s = 0; s < 6; s++)
            {
                // Six veins spaced 60° apart, offset by 0.3 rad so none is exactly horizontal;
                // e.g. s=0 gives th=0.3, running from about (0.31, 1.06) out to (0.69, 1.09).
                float th = s / 6f * Mathf.PI * 2f + 0.3f;
                Vein(m.torso, new Vector3(Mathf.Cos(th) * 0.32f, 0.98f + Mathf.Sin(th) * 0.26f, 0.56f),
                    new Vector3(Mathf.Cos(th) * 0.72f, 0.98f + Mathf.Sin(th) * 0.38f, 0.55f), 0.045f, glow);
            }
            // Five plates at x = -0.64…0.64 in 0.32 steps; odd i sit 0.12 lower and 0.25 taller,
            // and the z tilt fans from -8° to 8°.
            for (int i = 0; i < 5; i++)   // protetores de couraça ventrais
                Plate(m.torso, new Vector3((i - 2) * 0.32f, 0.75f - (i % 2) * 0.12f, -0.52f), new Vector3(0.30f, 1.2f + (i % 2) * 0.25f, 0.12f), lit, hi, new Vector3(8, 0, (i - 2) * 4));

            // sd = -1 and 1 mirror every x offset and z rotation, so one body builds both
            // pauldrons.
            foreach (float sd in new float[]{ -1, 1 })     // OMBREIRAS
            {
                Plate(m.torso, new Vector3(sd * 0.90f, 1.40f, 0f), new Vector3(0.78f, 0.48f, 0.86f), rock, hi, new Vector3(0, 0, sd * -12));
                // Three spikes per pauldron, stepping outward by 0.18 in x and across z at -0.25,
                // 0, 0.25; the middle one (s==1) is 0.80 long against 0.55, and each leans outward
                // by 35°.
                for (int s = 0; s < 3; s++)
                    Cr(m.torso, new Vector3(sd * (0.75f + s * 0.18f), 1.62f, (s - 1) * 0.25f), 0.55f + (s == 1 ? 0.25f : 0f), 0.13f, new Vector3((s - 1) * 15, 0, -sd * 35), null, null);
                // The strap's rotation is set on the returned object's transform; ±40° makes the
                // two straps cross diagonally over the chest.
                X(m.torso, sd * 0.30f, 0.85f, 0.60f, 0.14f, 1.1f, 0.12f, charred).transform.localRotation = Quaternion.Euler(0, 0, sd * 40);
            }

            // CABEÇA blindada: capacete-bruto com máscara rachada e visor de fogo
            m.head.localPosition = new Vector3(0, 1.48f, 0.30f);
            X(m.head, 0, 0.15f, 0, 0.64f, 0.58f, 0.64f, lit);
            Plate(m.head, new Vector3(0, 0.15f, 0.05f), new Vector3(0.6f, 0.50f, 0.6f), rock, hi, Vector3.zero);    // elmo
            X(m.head, 0, 0.20f, 0.34f, 0.46f, 0.07f, 0.03f, heat, true);                                             // visor de fogo
            // espigões da coroa: centrais altos, traseiros menores
            for (int s = 0; s < 5; s++)
            {
                float off = (s - 2) * 0.14f;
                // off runs -0.28…0.28, and lengths come out 0.38, 0.50, 0.68, 0.50, 0.38, tallest
                // in the middle; tilt -off*70 leans the outer spikes up to about ±19.6° away from
                // centre.
                Cr(m.head, new Vector3(off, 0.45f, -0.02f), 0.38f + (s == 2 ? 0.3f : (s % 2 == 1 ? 0.12f : 0f)), 0.10f, new Vector3(0, 0, -off * 70), null, null);
            }

            // BRAÇOS: cada um termina numa MARRETA gigante
            m.armL.localPosition = new Vector3(-1.02f, 1.28f, 0); m.armR.localPosition = new Vector3(1.02f, 1.28f, 0);
            foreach (Transform arm in new Transform[] { m.armL, m.armR })
            {
                X(arm, 0, -0.35f, 0, 0.52f, 0.76f, 0.56f, lit);
                Plate(arm, new Vector3(0, -0.86f, 0), new Vector3(0.6f, 0.44f, 0.64f), rock, hi, Vector3.zero);
                Vein(arm, new Vector3(0, -0.60f, 0.33f), new Vector3(0, -1.0f, 0.33f), 0.045f, heat);              // antebraço rachado-veia de lava

                X(arm, 0, -1.22f, 0.03f, 0.76f, 0.54f, 0.76f, charred);                                            // MARRETA — bloco demolidor
                // Three impact spikes along the hammer's front face, rotated 90° on x so they
                // point forward instead of up.
                for (int s = -1; s <= 1; s++) Cr(arm, new Vector3(s * 0.20f, -1.30f, 0.40f), 0.32f, 0.10f, new Vector3(90, 0, 0), null, null);    // pontas de impacto
            }
            // Hands are moved to y -1.2, the height of the hammer block at -1.22, so anything
            // attached to a hand ends up at the hammer.
            m.handR.localPosition = new Vector3(0, -1.2f, 0); m.handL.localPosition = new Vector3(0, -1.2f, 0);
            return m;
        }

        // ===== Cryostan — Soberano do Gelo: gigante blindado em cristal =====
        static CharacterModel ColTitan(Transform root, MonsterDef d)
        {
            // A fixed seed makes the shard layout below come out the same on every call with the
            // same runtime.
            System.Random rnd = new System.Random(905);
            // Larger scale than the golem's 1.26; the body is laid out along z as a four-legged
            // creature.
            CharacterModel m = Skeleton(root, 1.55f);
            Color glacier = d.color, glacierLit = Color.Lerp(d.color, Color.black, 0.35f), cw = d.color2;
            Color tear = C("ffe8a8"), halo = d.fx, charred = C("0a1622");

            // Torso is 3.0 long in z, so its ends are at ±1.5, and the head and tail offsets below
            // are placed past them.
            X(m.torso, 0, 0, 0, 1.3f, 1.1f, 3.0f, glacier);                                               // torso comprido
            X(m.torso, 0, -0.45f, 0.10f, 1.0f, 0.25f, 2.4f, glacierLit);                                  // encosta dorsal
            // Five dorsal plates from z 1.0 back to -1.2, each 0.04 narrower, from 0.52 down to
            // 0.36.
            for (int t = 0; t < 5; t++)                                                                    // lâmina dorsal de gelo nos caroços
                Plate(m.torso, new Vector3(0, 0.62f, 1.0f - t * 0.55f), new Vector3(0.52f - t * 0.04f, 0.22f, 0.42f), glacierLit, Color.Lerp(halo, Color.white, 0.3f), Vector3.zero);
            // ghost-pós-clivagem: facetas internas de gelo azul espalhadas pelo corpo (vida do cristal)
            var shards = new List<Vector3>();
            for (int s = 0; s < 24; s++)
            {
                // Raw ranges are x ±0.67, y -0.33…0.77 and z ±1.45, roughly the torso's extent.
                Vector3 ps = new Vector3(((float)rnd.NextDouble() - 0.5f) * 1.34f, ((float)rnd.NextDouble() - 0.3f) * 1.1f, ((float)rnd.NextDouble() - 0.5f) * 2.9f);
                // Shards that land low and inside (|x|<0.6, y<0.5) are pushed out to the flank at
                // x ±0.67, keeping their side; e.g. (0.2, 0.1, 0.4) becomes (0.67, 0.1, 0.4). A
                // zero x is sent to the +x side.
                if (Mathf.Abs(ps.x) < 0.6f && ps.y < 0.5f) ps.x = Mathf.Sign(ps.x == 0 ? 1 : ps.x) * 0.67f;
                shards.Add(ps); X(m.torso, ps.x, ps.y, ps.z, 0.08f, 0.08f, 0.08f, charred, true);
            }
            // Pairs are shards (0,1), (3,4), …, (21,22), eight candidates; a crack is only drawn
            // when both lie on the same side, so none cuts through the body.
            for (int s = 0; s + 1 < shards.Count; s += 3)                                                  // micro-rachaduras (só se do mesmo lado)
                if (Mathf.Sign(shards[s].x) == Mathf.Sign(shards[s + 1].x))
                    Vein(m.torso, shards[s], shards[s + 1], 0.025f, Color.Lerp(halo, Color.white, 0.5f));
            for (int s = 0; s < 14; s++)                                                                   // RUNAS DO GELO pontilhadas no casco
            {
                // Fourteen runes on a 0.55-radius ring on the front face (z 1.25); heights
                // alternate 0.9 and 1.4.
                float u = (s / 14f) * Mathf.PI * 2f; float tall = 0.9f + (s % 2) * 0.5f;
                // Rotation u°-90 turns each rune to point outward from the ring's centre; even
                // runes pass charred as the colour override, odd ones pass null.
                Cr(m.torso, new Vector3(Mathf.Cos(u) * 0.55f, 0.25f + Mathf.Sin(u) * 0.55f, 1.25f), tall, 0.18f, new Vector3(0, 0, u * Mathf.Rad2Deg - 90), null, s % 2 == 0 ? charred : (Color?)null);
            }

            // Head at z 1.75, past the torso's front end at 1.5.
            m.head.localPosition = new Vector3(0, 0.4f, 1.75f);
            X(m.head, 0, 0.05f, 0.4f, 0.95f, 0.82f, 0.95f, glacierLit);                                   // crânio de gelo azul-aço encosta
            Plate(m.head, new Vector3(0, 0.12f, 0.6f), new Vector3(0.9f, 0.6f, 0.62f), cw, tear, new Vector3(-6, 0f, 0f));   // focinho de água congelada, caveira pendurada
            X(m.head, 0, -0.18f, 0.98f, 0.6f, 0.45f, 0.5f, cw);                                           // queixo
            X(m.head, 0, -0.38f, 0.95f, 0.52f, 0.1f, 0.42f, VoidDeep);                                    // boca escancarada (interior escuro)
            for (int sd = 0; sd < 2; sd++)                                                                // OLHOS cintilantes
            {
                // sd 0/1 becomes side -1/+1 to mirror eyes, fangs and horns.
                float side = sd == 0 ? -1f : 1f;
                X(m.head, side * 0.24f, 0.18f, 0.92f, 0.2f, 0.09f, 0.04f, halo, true);
                X(m.head, side * 0.14f, -0.45f, 1.1f, 0.06f, 0.16f, 0.06f, Color.white, false);           // presas de gelo
                // Horns lean back by 25° and out by 22°, mirrored per side.
                Cr(m.head, new Vector3(side * 0.38f, 0.5f, 0.2f), 0.8f, 0.12f, new Vector3(-25, 0, -side * 22), null, charred);   // chifre de cristal
            }
            Cr(m.head, new Vector3(0, 0.55f, 0.25f), 1.0f, 0.14f, new Vector3(-15, 0, 0), null, charred);  // coroa de gelo

            // ===== BRAÇOS E PERNAS — placas blindadas sobrepostas + encosta de cristal =====
            m.armL.localPosition = new Vector3(-0.50f, -0.18f, 1.05f); m.armR.localPosition = new Vector3(0.50f, -0.18f, 1.05f);
            m.legL.localPosition = new Vector3(-0.50f, -0.18f, -1.0f); m.legR.localPosition = new Vector3(0.50f, -0.18f, -1.0f);
            // All four limbs share one geometry; the arm bones act as forelegs at z 1.05 and the
            // leg bones as hind legs at z -1.0.
            foreach (Transform lb in new Transform[] { m.armL, m.armR, m.legL, m.legR })
            {
                X(lb, 0, -0.50f, 0f, 0.44f, 1.0f, 0.50f, glacier);                                        // encosta maciça
                Plate(lb, new Vector3(0, -1.05f, 0.05f), new Vector3(0.4f, 0.5f, 0.44f), glacierLit, Color.Lerp(halo, Color.white, 0.3f), Vector3.zero);   // escudo de geleira
                X(lb, 0, -1.28f, 0.14f, 0.52f, 0.18f, 0.62f, glacierLit);                                 // anel do casco
                // Three hoof points across the front of each foot at x -0.15, 0 and 0.15.
                for (int c = -1; c <= 1; c++) X(lb, c * 0.15f, -1.3f, 0.48f, 0.08f, 0.1f, 0.18f, VoidTip);// cascos de ataque
                X(lb, 0.15f, -0.4f, 0.26f, 0.07f, 0.07f, 0.07f, charred, true);                          // joelho-jóia lateral
            }

            // RABO de geleiras
            m.tail = P(m.torso, new Vector3(0, 0.3f, -1.5f), "Tail");
            // Six segments step back 0.45 each, from z -0.3 to -2.55, rise 0.05 per step, shrink,
            // and alternate glacier/glacierLit.
            for (int s = 0; s < 6; s++) X(m.tail, 0, 0.05f * s, -0.3f - s * 0.45f, 0.36f - s * 0.04f, 0.32f - s * 0.03f, 0.5f, s % 2 == 0 ? glacier : glacierLit);
            for (int s = 0; s < 7; s++)   // cristais em leque da base do rabo (pirâmides achatadas)
            {
                // u spans -1.2…1.2 rad over s = 0…6, fanning the crystals in the y-z plane; s=3
                // (u=0) lands at (0, 0.35, -3.55), and s=0 at about (0, -0.35, -2.71).
                float u = (s / 6f - 0.5f) * 2.4f; Vector3 ps = new Vector3(0f, 0.35f + Mathf.Sin(u) * 0.75f, -3.0f - Mathf.Cos(u) * 0.45f + 0.45f);
                // Each crystal is pitched by u so it points away from the fan's centre; only the
                // middle one (s==3) uses VoidTip and the true flag.
                X(m.tail, ps.x, ps.y, ps.z, 0.12f, 0.34f, 0.22f, s == 3 ? VoidTip : VoidCrystal, s == 3).transform.localRotation = Quaternion.Euler(u * Mathf.Rad2Deg, 0, 0);
            }
            return m;
        }

        // ===== variantes elementais: veios da rocha pela palavra (idênticos nos dois lados da rede) =====
        static Color? IceCol(Vector3 p, Color c, Color deep)     // gelo/nevasca
        {
            // The noise value splits points into three bands: above 0.72 they are lightened, below
            // 0.30 they are pulled 35% toward deep, and in between they keep c.
            float n = Sculpt.N(p, 7);
            Color q = n > 0.72f ? Sculpt.Lt(c, 0.35f) : (n < 0.30f ? Color.Lerp(c, deep, 0.35f) : c);
            // A repeating diagonal plane pattern in p; only 6% of each unit period is hit, giving
            // thin veins darkened halfway to deep on top of the band colour. The same p always
            // gives the same colour.
            if (Mathf.Repeat(p.x * 6.1f + p.y * 3.3f - p.z * 4.7f, 1f) < 0.06f) q = Color.Lerp(q, deep, 0.5f);   // rachadura de veio
            // Every path returns a colour; the nullable type only matches the callback signature.
            return q;
        }

        // Frostan: ogro de chifre de gelo — couraça profunda, veios de geada, facas-de-gelo nos ombros e nas costas
        static CharacterModel Frostan(Transform root, MonsterDef d)
        {
            CharacterModel m = Skeleton(root, 0.95f);
            Color ice = d.color, deep = d.color2, lt = Sculpt.Lt(d.color, 0.5f);

            Sculpt.Part(m.torso, K(d, "corpo"), 0.05f, g =>           // tronco blindado posterior
            {
                // Main chest mass at y 0.50; the smaller, slightly darker ellipsoid below forms
                // the belly.
                g.Ellipsoid(new Vector3(0f, 0.50f, 0f), new Vector3(0.46f, 0.42f, 0.32f), p => IceCol(p, ice, deep));
                g.Ellipsoid(new Vector3(0f, 0.12f, 0f), new Vector3(0.32f, 0.26f, 0.24f), p => IceCol(p, Sculpt.Dk(ice, 0.05f), deep));
                foreach (float sd in new float[] { -1f, 1f })
                {
                    g.Ellipsoid(new Vector3(sd * 0.42f, 0.72f, 0f), new Vector3(0.20f, 0.18f, 0.20f), p => IceCol(p, ice, deep));
                    // Two blades per shoulder; colour runs from ice at the base (t=0) to lt at the
                    // tip (t=1).
                    Sculpt.Cone(g, new Vector3(sd * 0.42f, 0.82f, 0f), new Vector3(sd * 0.62f, 1.22f, -0.08f), 0.11f, (p, t) => Col(Color.Lerp(ice, lt, t)));   // lâmina de ombreira
                    Sculpt.Cone(g, new Vector3(sd * 0.30f, 0.80f, -0.10f), new Vector3(sd * 0.36f, 1.12f, -0.22f), 0.07f, (p, t) => Col(Color.Lerp(ice, lt, t)));
                }
                // Four back spikes with bases stepping down by 0.17; tips alternate x ±0.05 for a
                // zig-zag row leaning backward.
                for (int i = 0; i < 4; i++)                          // fileira de chifres-facas nas costas
                    Sculpt.Cone(g, new Vector3(0f, 0.75f - i * 0.17f, -0.24f), new Vector3(i % 2 == 0 ? 0.05f : -0.05f, 0.95f - i * 0.14f, -0.55f + i * 0.02f), 0.08f, (p, t) => Col(Color.Lerp(deep, lt, t)));
            }, ice, 0.02f);
            // Core at z 0.29, near the chest ellipsoid's front surface; the white centre on the
            // next line sits at 0.31, in front of it.
            B(m.torso, new Vector3(0, 0.52f, 0.29f), new Vector3(0.20f, 0.20f, 0.06f), d.fx, true);             // núcleo de geada brilhante
            B(m.torso, new Vector3(0, 0.52f, 0.31f), new Vector3(0.08f, 0.08f, 0.04f), Color.white, true);

            // Head pivot sits above the shoulder spikes' bases at y 1.02.
            m.head.localPosition = new Vector3(0, 1.02f, 0.06f);
            Sculpt.Part(m.head, K(d, "cabeca"), 0.04f, g =>          // focinho de gelo apertado, coroa de chifres
            {
                g.Ellipsoid(new Vector3(0f, 0.12f, 0.02f), new Vector3(0.20f, 0.19f, 0.20f), p => IceCol(p, ice, deep));
                g.Ellipsoid(new Vector3(0f, 0f, 0.12f), new Vector3(0.15f, 0.09f, 0.12f), p => IceCol(p, Sculpt.Dk(ice, 0.08f), deep));   // focinho frontal
                // Five crown blades; bases are 0.08 apart and tips 0.11 apart, so they fan out,
                // and tip height drops 0.06 per step from the centre (0.50, 0.44, 0.38).
                for (int i = -2; i <= 2; i++)                        // coroa de facas apertadas em leque
                    Sculpt.Cone(g, new Vector3(i * 0.08f, 0.26f, -0.02f), new Vector3(i * 0.11f, 0.50f - Mathf.Abs(i) * 0.06f, -0.08f), 0.045f, (p, t) => Col(Color.Lerp(ice, lt, t)));
                foreach (float sd in new float[] { -1f, 1f })        // presas de gelo afiadas descendo
                    Sculpt.Cone(g, new Vector3(sd * 0.06f, -0.04f, 0.2f), new Vector3(sd * 0.06f, -0.12f, 0.22f), 0.02f, (p, t) => Col(lt));
            }, ice, 0.02f);
            foreach (float sd in new float[] { -1f, 1f })           // OLHOS brilhantes
                B(m.head, new Vector3(sd * 0.08f, 0.14f, 0.21f), new Vector3(0.07f, 0.035f, 0.03f), d.fx, true);

            // Shoulders at ±0.56, y 0.72, at the shoulder ellipsoids (±0.42) plus their 0.20
            // radius.
            m.armL.localPosition = new Vector3(-0.56f, 0.72f, 0.02f); m.armR.localPosition = new Vector3(0.56f, 0.72f, 0.02f);
            foreach (Transform arm in new Transform[] { m.armL, m.armR })
            {
                Sculpt.Part(arm, K(d, "braco"), 0.05f, g =>          // braço grosso
                {
                    // Upper arm tapers 0.14→0.11 over 0.45, then the forearm widens 0.13→0.16
                    // toward the fist ellipsoid at y -0.92.
                    g.Limb(Vector3.zero, new Vector3(0, -0.45f, 0.02f), t => Mathf.Lerp(0.14f, 0.11f, t), t => Vector3.zero, (p, t) => IceCol(p, ice, deep));
                    g.Limb(new Vector3(0, -0.45f, 0.02f), new Vector3(0, -0.85f, 0.06f), t => Mathf.Lerp(0.13f, 0.16f, t), t => Vector3.zero, (p, t) => IceCol(p, ice, deep));
                    g.Ellipsoid(new Vector3(0f, -0.92f, 0.08f), new Vector3(0.15f, 0.10f, 0.14f), p => IceCol(p, Sculpt.Dk(ice, 0.06f), deep));
                    // Three claws; bases 0.08 apart, tips 0.12 apart, reaching forward to z 0.42.
                    for (int k = -1; k <= 1; k++)   // garras dos dedos da mão
                        Sculpt.Cone(g, new Vector3(k * 0.08f, -0.96f, 0.14f), new Vector3(k * 0.12f, -1.28f, 0.42f), 0.050f, (p, t) => Col(Color.Lerp(ice, lt, t)));
                }, ice, 0.02f);
                // Glow points at (k*0.12, -1.26, 0.4), right by the claw tips at (k*0.12, -1.28,
                // 0.42).
                for (int k = -1; k <= 1; k++)           // brasa brilhante na ponta das garras
                    B(arm, new Vector3(k * 0.12f, -1.26f, 0.4f), new Vector3(0.04f, 0.06f, 0.06f), d.fx, true);
            }
            // Hands moved to y -0.9, the fist ellipsoid's height.
            m.handR.localPosition = new Vector3(0, -0.9f, 0.08f); m.handL.localPosition = new Vector3(0, -0.9f, 0.08f);

            m.legL.localPosition = new Vector3(-0.22f, 0f, 0f); m.legR.localPosition = new Vector3(0.22f, 0f, 0f);
            foreach (Transform leg in new Transform[] { m.legL, m.legR })
                Sculpt.Part(leg, K(d, "perna"), 0.05f, g => { g.Limb(Vector3.zero, new Vector3(0, -0.78f, 0.04f), t => Mathf.Lerp(0.16f, 0.12f, t), t => Vector3.zero, (p, t) => IceCol(p, ice, deep)); g.Ellipsoid(new Vector3(0f, -0.86f, 0.1f), new Vector3(0.15f, 0.08f, 0.22f), p => IceCol(p, Sculpt.Dk(ice, 0.1f), deep));
                    Sculpt.Cone(g, new Vector3(0f, -0.25f, 0.12f), new Vector3(0f, -0.15f, 0.30f), 0.05f, (p, t) => Col(lt)); }, ice, 0.02f);   // espora de gelo no joelho
            return m;
        }

        // Icenus: gosma de gelo — corpo gelatinoso sem pescoço, veios de nevasca, cunhas de gelo nas costas.
        static CharacterModel Icenus(Transform root, MonsterDef d)
        {
            // The blob flag is set right after Skeleton is called with 0f; limbs are left without
            // geometry.
            CharacterModel m = Skeleton(root, 0f); m.blob = true;
            Color ice = d.color, lt = d.color2, deep = Sculpt.Dk(d.color, 0.35f);

            Sculpt.Part(m.torso, K(d, "corpo"), 0.05f, g =>          // gosma gelatinosa profunda — sem pescoço
            {
                g.Ellipsoid(new Vector3(0f, 0.42f, 0f), new Vector3(0.62f, 0.46f, 0.60f), p =>
                {
                    // Bottom band below y 0.06 is darker; above it, noise over 0.66 lightens
                    // toward lt, and points above y 0.7 are pulled a further 35% toward lt.
                    if (p.y < 0.06f) return Col(Sculpt.Dk(ice, 0.12f));              // base mais escura
                    Color q = Sculpt.N(p, 5) > 0.66f ? Color.Lerp(ice, lt, 0.6f) : ice;
                    if (p.y > 0.7f) q = Color.Lerp(q, lt, 0.35f);
                    return Col(q);
                });
                // Wide flat ellipsoid (0.7 × 0.12) spreads a skirt beyond the 0.62 body radius at
                // the base.
                g.Ellipsoid(new Vector3(0f, 0.12f, 0f), new Vector3(0.7f, 0.12f, 0.68f), p => Col(Color.Lerp(ice, lt, 0.25f)));  // anel de neve na base
                // antena de gelo afinando para cima
                Sculpt.Chain(g, new[] { new Vector3(0, 0.78f, 0.28f), new Vector3(0, 1.12f, 0.45f), new Vector3(0, 1.48f, 0.50f) },
                    new[] { 0.130f, 0.080f, 0.015f }, (p, t) => Col(Color.Lerp(lt, Color.white, t)));
                for (int i = 0; i < 5; i++)                          // cunhas radiantes (raios de gelo) nas costas
                {
                    // a runs -0.9…0.9 in 0.45 steps, spreading five wedges across the back; e.g.
                    // i=0 gives a base near (-0.30, 0.7, -0.28).
                    float a = -0.9f + i * 0.45f;
                    Vector3 r = new Vector3(Mathf.Sin(a) * 0.38f, 0.7f, -0.25f + Mathf.Cos(a) * -0.05f);
                    // Tips lean outward by sin(a)*0.15 and back by 0.18; height is 0.32 at the
                    // centre wedge, dropping 0.05 per step to 0.22 at the edges.
                    Sculpt.Cone(g, r, r + new Vector3(Mathf.Sin(a) * 0.15f, 0.32f - Mathf.Abs(i - 2) * 0.05f, -0.18f), 0.070f, (p, t) => Col(Color.Lerp(deep, lt, t)));
                }
            }, ice, 0.02f);

            // dois OLHOS brilhantes com órbita escura e reflexo
            foreach (float sd in new float[] { -1f, 1f })
            {
                // Socket, eye and highlight stack at z 0.56, 0.585 and 0.59, each a little further
                // forward so the smaller layer shows on top.
                B(m.torso, new Vector3(sd * 0.20f, 0.56f, 0.56f), new Vector3(0.15f, 0.18f, 0.04f), C("10243a"), false);   // órbita azul-escura
                B(m.torso, new Vector3(sd * 0.20f, 0.58f, 0.585f), new Vector3(0.070f, 0.080f, 0.02f), d.fx, true);   // olho
                // Highlight sits 0.03 further out on each side and 0.05 higher than the eye.
                B(m.torso, new Vector3(sd * 0.23f, 0.63f, 0.59f), new Vector3(0.035f, 0.035f, 0.01f), Color.white, true);  // reflexo
            }
            B(m.torso, new Vector3(0, 0.38f, 0.6f), new Vector3(0.20f, 0.05f, 0.03f), C("1a0e22"), false);                // boca larga
            for (int i = 0; i < 6; i++)                              // núcleos brilhantes espalhados pelo corpo
            {
                // 1.05 rad steps give six points close to 60° apart around the body; height cycles
                // 0.30, 0.44, 0.58, and colours alternate fx/white.
                float a = i * 1.05f; B(m.torso, new Vector3(Mathf.Cos(a) * 0.50f, 0.30f + (i % 3) * 0.14f, Mathf.Sin(a) * 0.48f), Vector3.one * 0.06f, i % 2 == 0 ? d.fx : Color.white, true);
            }
            // Orb at (0, 1.46, 0.5), beside the antenna's last point (0, 1.48, 0.50).
            B(m.torso, new Vector3(0, 1.46f, 0.5f), Vector3.one * 0.07f, Color.white, true);              // orbe na ponta da antena

            // Only the head's position is set; no geometry is attached under it in this builder.
            m.head.localPosition = new Vector3(0, 0.62f, 0.20f);      // sem modelo próprio de cabeça — o corpo faz as vezes
            return m;
        }
    }
}
