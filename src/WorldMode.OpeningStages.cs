/*
 * Builds the centrepieces of three shrines: a frozen titan, a bone throne and a serpent idol. Each
 * method takes a palette and a centre point c and lays out boxes and cylinders through OtC, OtB
 * and OtIceB relative to a facing vector, writing into the shared builder otS. Glows, lights and
 * particle motes come after the solid shapes. The throne and the idol also gather boxes in a local
 * list and hand it to OtAnimated, then set spin, bob, pulse and light fields on the returned
 * OpenThemeFx. Floor checks through OtFloor at height otY decide whether chain anchors and corner
 * braziers are placed.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>As peças centrais dos três santuários do Vazio.</summary>
    public partial class WorldMode
    {
        /// <summary>O titã congelado: corpo de gelo dentro de blocos de gelo, correntes presas ao teto, cristais
        /// ao redor e uma luz fria.</summary>
        void OtFrozenTitan(CaveKit.Pal pal, Vector3 c)
        {
            // Every piece of the titan uses this facing, so the whole figure faces back, while the
            // throne faces forward and the idol mixes both.
            Vector3 sf = Vector3.back;
            Color frozen = OtPr("6a86a8");
            Color frozenFade = OtPr("4a5a78");
            Color frozenCt = OtPr("6a7e9e");
            Color frozenLt = OtPr("8aa0c0");
            Color frozenEdge = OtPr("a8b8cc");
            Color blue = OtH("8ff0ff");
            // The solid block is centred 3.5 up, half of its 7-unit height, and is sized to
            // enclose the titan and its ice shell.
            OtSolid(c + Vector3.up * 3.5f, new Vector3(6.6f, 7f, KDrumZ));
            OtC(c, sf, -0.85f, 0f, 0.55f, 0.6f, 0f, 2.8f, frozenFade, false);
            OtC(c, sf, RiftClose, 0.2f, 0.55f, 0.6f, 0f, 2.8f, frozenFade, false);
            OtC(c, sf, -0.85f, 0.05f, 0.62f, 0.68f, 0f, 0.6f, frozenLt, false);
            OtC(c, sf, RiftClose, AltarStepRise, 0.62f, 0.68f, 0f, 0.6f, frozenLt, false);
            OtC(c, sf, 0f, 0f, 1.5f, RiftClose, 2.8f, RippleSpeed, frozenCt, false);
            OtC(c, sf, 0f, 0f, 1.35f, 0.82f, RippleSpeed, 5.8f, frozenFade, false);
            OtC(c, sf, 0f, 0.5f, 0.55f, GlBallR, 4.2f, 4.9f, CaveKit.Mul(blue, 0.55f), true);
            OtC(c, sf, -1.9f, 0f, 0.65f, 0.75f, 5.3f, 6.2f, frozenEdge, false);
            OtC(c, sf, 1.9f, 0f, 0.65f, 0.75f, 5.3f, 6.2f, frozenEdge, false);
            OtC(c, sf, -1.95f, 0.15f, NarrIn, 0.5f, GalHoldY, KDrumZ, frozen, false);
            OtC(c, sf, 1.95f, 0.15f, NarrIn, 0.5f, GalHoldY, KDrumZ, frozen, false);
            OtB(c, sf, -1.9f, 3f, NarrOut, -0.25f, 3.5f, 0.95f, frozen, false);
            OtB(c, sf, AltarStepRise, 3f, NarrOut, 1.9f, 3.5f, 0.95f, frozen, false);
            OtC(c, sf, 0f, 0f, 0.55f, 0.55f, 5.8f, 6.2f, frozen, false);
            OtC(c, sf, 0f, 0f, RollTime, 0.65f, 6.2f, 7.4f, frozen, false);
            OtC(c, sf, 0f, 0f, 0.78f, 0.72f, 7f, 7.6f, frozenLt, false);
            OtB(c, sf, -0.45f, 6.75f, 0.64f, -0.15f, 6.9f, 0.68f, blue, true);
            OtB(c, sf, 0.15f, 6.75f, 0.64f, NarrIn, 6.9f, 0.68f, blue, true);
            OtB(c, sf, -0.5f, 6.2f, 0.6f, 0.5f, TrRibWide, 0.75f, frozenEdge, false);
            // Mirrors three tapering segments, each narrower and higher than the last, on both
            // sides of the head.
            foreach (float side in new[] { -1f, 1f })
            {
                OtC(c, sf, side * 1.0f, 0f, 0.22f, 0.22f, 7.2f, RWallH, frozenLt, false);
                OtC(c, sf, side * 1.25f, 0f, 0.16f, 0.16f, 7.4f, 8.1f, OtPr("dce8f4"), false);
                OtC(c, sf, side * 1.35f, 0f, 0.1f, 0.1f, 8.1f, 8.6f, OtPr("eef6ff"), false);
            }
            OtC(c, sf, 0f, NormDmg, 0.14f, 0.14f, 0.2f, 3.5f, OtPr("5a4a3a"), false);
            OtB(c, sf, -1f, NarrOut, 1f, -0.14f, StageH, 1.2f, frozenLt, false);
            OtB(c, sf, 0.14f, NarrOut, 1f, 1f, StageH, 1.2f, frozenLt, false);
            OtB(c, sf, -1.05f, NarrOut, 0.98f, -0.95f, StageH, 1.22f, CaveKit.Mul(blue, NarrIn), true);
            OtB(c, sf, 0.95f, NarrOut, 0.98f, 1.05f, StageH, 1.22f, CaveKit.Mul(blue, NarrIn), true);
            // The large translucent block spans heights 0.05 to 7.6, the same range as the four
            // corner edges drawn below it.
            OtIceB(c, sf, 0f, 0f, 3.3f, RuneR, 0.05f, 7.6f, new Color(RollTime, 0.88f, 1f, 0.22f));
            OtIceB(c, sf, NarrOut, -0.2f, GainLife, RuneTrigger, 7.6f, 9.2f, new Color(0.78f, 0.92f, 1f, 0.26f));
            OtIceB(c, sf, -2.6f, 1.2f, 0.9f, 0.9f, 0.05f, 4.5f, new Color(0.75f, 0.92f, 1f, 0.2f));
            // Four thin vertical edges sit at the block's corners, ±3.3 across and ±RuneR deep.
            foreach (var q in new[] { new Vector2(-1f, -1f), new Vector2(1f, -1f), new Vector2(-1f, 1f), new Vector2(1f, 1f) })
                OtC(c, sf, q.x * 3.3f, q.y * RuneR, 0.08f, 0.08f, 0.1f, 7.6f, OtPr("e0f4ff"), false);
            OtC(c, sf, 0f, 0f, 3.9f, 3.3f, 0f, NarrOut, OtPr("e8f6ff"), false);
            // Correntes dos cantos do bloco até o teto, só onde há chão embaixo do ponto de fixação.
            float ceil = OtCeil(c);
            Color chain = OtPr("3a4454");
            foreach (var q in new[] { new Vector2(-1f, -1f), new Vector2(1f, -1f), new Vector2(-1f, 1f), new Vector2(1f, 1f) })
            {
                // The chain starts at a corner of the ice block, 7.4 up.
                Vector3 top = c + new Vector3(q.x * 3.2f, 7.4f, q.y * GainLife);
                // Anchors sit 0.2 below the ceiling height returned by OtCeil, spread wider than
                // the block at ±RWallH and ±TrRibWide.
                Vector3 anchor = c + new Vector3(q.x * RWallH, ceil - 0.2f, q.y * TrRibWide);
                // The floor test uses the anchor's x and z at height otY, so a corner above a gap
                // gets no chain at all.
                if (!OtFloor(new Vector3(anchor.x, otY, anchor.z)))
                    continue;
                // The link count is the chain length divided by 0.32, rounded up and clamped to at
                // least 4 and at most WaveN. For example, a length of 3 gives 9.375, which rounds
                // up to 10 links.
                int links = Mathf.Clamp(Mathf.CeilToInt((anchor - top).magnitude / 0.32f), 4, WaveN);
                // Because the loop runs to k == links inclusive, links + 1 boxes are drawn, with
                // the first exactly at top and the last exactly at anchor.
                for (int k = 0; k <= links; k++)
                {
                    Vector3 p = Vector3.Lerp(top, anchor, (float)k / links);
                    // Even links are 0.16 wide in x and 0.06 in z, and odd links swap the two, so
                    // neighbouring links cross like a real chain.
                    bool wide = (k & 1) == 0;
                    float hx = wide ? 0.16f : 0.06f, hz = wide ? 0.06f : 0.16f;
                    otS.Box(otS.deco, new Vector3(p.x - hx, p.y - 0.14f, p.z - hz),
                        new Vector3(p.x + hx, p.y + 0.14f, p.z + hz), chain, false, false);
                }
            }
            // Twelve crystals are spaced evenly around the circle at i/12 of a full turn, each
            // angle nudged by OtF() times NarrOut.
            for (int i = 0; i < 12; i++)
            {
                Vector3 dir = OtDir(i / 12f * 3.1415927f * 2f + OtF() * NarrOut);
                // The radius is GalHAx1 plus OtF() times RuneTrigger, which keeps the crystals in
                // a ring outside the ice block.
                Vector3 at = c + dir * (GalHAx1 + OtF() * RuneTrigger);
                CaveKit.Crystal(otS, at, 1.2f + OtF() * GainLife, AltarStepRise + OtF() * AltarStepRise,
                    pal.crystal, pal.crystalCore, dir.x * AltarStepRise, dir.z * AltarStepRise, OtF());
            }
            OtLight(c + new Vector3(0f, TrRibWide, -4f), OtH("9fe8ff"), 30f, 2.3f, 0.15f, 0.4f);
            otS.Glow(c + new Vector3(0f, 6.85f, -0.9f), CaveKit.A(blue, 0.6f), 1.6f, 0, 0f, 0.2f);
            otS.Glow(c + Vector3.up * 4.5f, CaveKit.A(pal.glowA, 0.2f), 11f, 0, 0f, 0.6f);
            // The mote count is CorruptDonutOuter times the larger of NarrOut and otS.particles,
            // rounded, so NarrOut sets a lower bound when the particle setting is small.
            int motes = Mathf.RoundToInt(CorruptDonutOuter * Mathf.Max(NarrOut, otS.particles));
            for (int i = 0; i < motes; i++)
            {
                // Each mote's distance from c is 1 plus up to 8 times OtF(), and its height is 0.5
                // plus OtF() times GalHalfW.
                Vector3 p = c + OtDir(OtF() * 6.28f) * (1f + OtF() * 8f) + Vector3.up * (0.5f + OtF() * GalHalfW);
                otS.Glow(p, CaveKit.A(Color.white, 0.6f), 0.07f, 1, 1f + OtF() * 2f, OtF());
            }
        }

        /// <summary>O trono de ossos da Fuga: degraus de pedra, espaldar de ossos, crânios, dois candelabros,
        /// velas sobre colunas de ossos e a coroa fantasma girando acima.</summary>
        void OtBoneThrone(CaveKit.Pal pal, Vector3 c)
        {
            // The throne faces forward, so its steps and carpet run toward negative z in local
            // terms.
            Vector3 sf = Vector3.forward;
            Color slab = OtPr("5a5666");
            Color slab2 = OtPr("6e6a7a");
            Color bone = CaveKit.Prop(pal.bone);
            Color boneDark = CaveKit.Prop(CaveKit.Mul(pal.bone, 0.8f));
            Color flame = pal.torch;
            // The two stacked stone discs, from 0 to 0.4 and from 0.4 to 0.8, form the dais. They
            // pass otS.geo as the last argument, while decorative pieces leave it out.
            OtC(c, sf, 0f, 0f, 3.2f, 3.2f, 0f, 0.4f, slab, false, otS.geo);
            OtC(c, sf, 0f, NarrOut, 2.4f, 2.4f, 0.4f, 0.8f, slab2, false, otS.geo);
            OtC(c, sf, 0f, 0f, 3.24f, 3.24f, HouseFloorY, 0.4f, CaveKit.Mul(flame, 0.5f), true);
            OtB(c, sf, -1f, 0f, -3.8f, 1f, 0.2f, -3.2f, slab, false);
            OtB(c, sf, -1f, 0.4f, GalHAz0, 1f, 0.6f, -2.1f, slab2, false);
            // The carpet lies almost flat, between 0.01 and 0.04 high, and runs from -9 up to the
            // first step's front edge at -3.8.
            OtB(c, sf, -0.7f, 0.01f, -9f, RollTime, 0.04f, -3.8f, OtPr("4a1820"), false);
            OtB(c, sf, -0.72f, 0.4f, -2.1f, 0.72f, 0.82f, -1.9f, OtPr("4a1820"), false);
            OtC(c, sf, 0f, 0.8f, 1.05f, RiftClose, 0.8f, KPersp, boneDark, false, otS.geo);
            OtC(c, sf, 0f, 0.8f, NormDmg, 0.9f, 1.62f, 1.74f, bone, false);
            OtB(c, sf, -1.1f, 0.8f, 1.45f, NormDmg, KDrumZ, StageH, boneDark, false);
            // Six bone slats run across the backrest, each 0.15 tall and spaced 0.58 apart, from
            // 1.9 up to 4.95.
            for (int row = 0; row < 6; row++)
                OtB(c, sf, -1.12f, 1.9f + row * 0.58f, 1.4f, 1.12f, 2.05f + row * 0.58f, 1.85f, bone, false);
            foreach (float side in new[] { -1.2f, 1.2f })
            {
                OtC(c, sf, side, 0.6f, 0.18f, RollTime, 0.8f, 2.4f, bone, false);
                OtSkull(c + new Vector3(side, 2.4f, -0.15f), Vector3.back, pal, true);
            }
            for (int i = 0; i < 3; i++)
                OtSkull(c + new Vector3(-0.55f + i * 0.55f, KDrumZ, 1.45f), Vector3.back, pal, i == 1);
            // Despite the name, these seven values are passed in the across slot of OtB and set
            // each candle column's horizontal position.
            float[] seatY = { -1.6f, -1.05f, -0.5f, 0f, 0.5f, 1.05f, 1.6f };
            for (int i = 0; i < seatY.Length; i++)
            {
                // A column's top height peaks in the middle: 6.3 plus (3 - |i - 3|) times 0.55.
                // The ends reach 6.3 and column i = 3 reaches 7.95, which gives an arched outline.
                float railTop = 6.3f + (3 - Mathf.Abs(i - 3)) * 0.55f;
                float y = seatY[i];
                float rise = y * AltarStepRise;
                // Each column is built from five segments between GalHAx1 and railTop. Each
                // segment is 0.03 taller than its share so it overlaps the next one and leaves no
                // gap.
                for (int step = 0; step < 5; step++)
                {
                    float x1 = GalHAx1 + step * (railTop - GalHAx1) / 5f;
                    float x2 = GalHAx1 + (step + 1) * (railTop - GalHAx1) / 5f + 0.03f;
                    // The half-thickness shrinks by 15% per segment, from 0.17 at step 0 to 0.068
                    // at step 4.
                    float half = 0.17f * (1f - step * 0.15f);
                    // The variable z is used as the across offset and drifts by rise spread over
                    // the five steps, so outer columns lean outward in proportion to seatY.
                    float z = y + rise * step / 5f;
                    OtB(c, sf, z - half, x1, 1.55f - half, z + half, x2, 1.55f + half, step % 2 == 0 ? bone : boneDark, false);
                }
                float zEnd = y + rise;
                // The flame box sits on top of the column at its final leaned offset zEnd.
                OtB(c, sf, zEnd - 0.06f, railTop, 1.49f, zEnd + 0.06f, railTop + AltarStepRise, 1.61f, flame, true);
                otS.Glow(c + new Vector3(zEnd, railTop + NarrOut, 1.55f), CaveKit.A(flame, RollTime), 0.8f, 3, 0f, i * 0.17f);
            }
            OtSkullPile(pal, c + new Vector3(-1.9f, 0.8f, 1.6f), 2);
            OtSkullPile(pal, c + new Vector3(1.9f, 0.8f, 1.6f), 2);
            foreach (float cx in new[] { -2.75f, HeroDmg })
                OtCandelabra(pal, c + new Vector3(cx, 0.4f, -2.75f), Vector3.back);
            // The ghost crown is assembled in local coordinates around the origin and is only
            // placed at orbPos by OtAnimated.
            var orb = new System.Collections.Generic.List<WorldGen.Box>();
            for (int i = 0; i < 8; i++)
            {
                float a = i / 8f * 3.1415927f * 2f;
                float ox = Mathf.Cos(a) * 0.55f, oz = Mathf.Sin(a) * 0.55f;
                OtLB(orb, ox, 0f, oz, 0.12f, 0.12f, 0.12f, OtH("c8d8ff"), true);
                // Spikes on the ring alternate in height: even points reach 0.14 and odd points
                // reach 0.24.
                OtLB(orb, ox, AltarStepRise, oz, 0.06f, 0.14f + (i % 2) * 0.1f, 0.06f, OtH("9ab8ff"), true);
            }
            OtLB(orb, 0f, NarrOut, -0.56f, 0.09f, 0.09f, 0.04f, OtH("ffffff"), true);
            Vector3 orbPos = c + new Vector3(0f, 3.1f, 0.55f);
            WorldMode.OpenThemeFx ghost = OtAnimated(orbPos, orb, "GhostCrown");
            Light ghostLight = OtLight(c + new Vector3(0f, 4f, -1f), Color.Lerp(flame, Color.white, 0.2f), 26f, RuneTrigger, 0f, 1f);
            ghost.spin = CorruptDonutOuter;
            ghost.bob = 0.18f;
            ghost.bobSpeed = 1.4f;
            ghost.li = ghostLight;
            // lightBase repeats the fourth argument passed to OtLight above, so both describe the
            // same starting value.
            ghost.lightBase = RuneTrigger;
            ghost.lightAmt = NarrOut;
            ghost.pulseSpeed = 0.9f;
            otS.Glow(orbPos, CaveKit.A(flame, NarrIn), GalHoldY, 0, 0f, 0.4f);
            otS.Glow(c + new Vector3(0f, StageH, 0.8f), CaveKit.A(flame, 0.2f), 6f, 0, 0f, 0.8f);
            // PObsidian here sets how many motes surround the throne.
            for (int i = 0; i < PObsidian; i++)
            {
                Vector3 p = c + OtDir(OtF() * 6.28f) * (1f + OtF() * 6f) + Vector3.up * (0.5f + OtF() * 6f);
                otS.Glow(p, CaveKit.A(OtH("8fb4ff"), 0.5f), 0.12f, 1, 1f + OtF() * 2f, OtF());
            }
        }

        /// <summary>O ídolo da Purificação: lago raso, pedestal de pedra em faixas, a cabeça de serpente com olhos
        /// de lápis, flores, braseiros nos cantos com chão e o orbe de jade girando no alto.</summary>
        void OtSerpentIdol(CaveKit.Pal pal, Vector3 c)
        {
            // The base pieces use forward, while the head, neck and crest pieces use back.
            Vector3 sf = Vector3.forward, back = Vector3.back;
            Color stone = OtPr("6a7a5e");
            Color stoneC = OtPr("54624a");
            Color moss = OtPr("3a9a72");
            Color gold = OtPr("e8c060");
            Color lapis = CaveKit.Mul(pal.glowA, 0.8f);
            // The pool is laid down first, and the two pedestal tiers, from 0 to 0.6 and 0.6 to
            // 1.2, stand inside it.
            CaveKit.Pool(otS, c, 7.4f, 7f, pal, CaveKit.Theme.Jungle, otR, false, 0f);
            otS.Glow(c + Vector3.up * 0.4f, CaveKit.A(pal.waterGlow, 0.18f), FarCell, 0, 0f, 0.2f);
            OtC(c, sf, 0f, 0f, 2.5f, 2.5f, 0f, 0.6f, stoneC, false, otS.geo);
            OtC(c, sf, 0f, 0f, 1.9f, 1.9f, 0.6f, 1.2f, stone, false, otS.geo);
            // The lapis rings are 0.04 wider than their tiers (2.54 against 2.5, 1.94 against
            // 1.9), so they show as trim on the outside.
            OtC(c, sf, 0f, 0f, 2.54f, 2.54f, 0.5f, 0.56f, lapis, true);
            OtC(c, sf, 0f, 0f, 1.94f, 1.94f, NormDmg, 1.16f, lapis, true);
            OtC(c, sf, 0f, 0f, 2.56f, 2.56f, 0.6f, 0.66f, CaveKit.Prop(pal.moss), false);
            // inset starts at KPersp and drops by AltarStepRise after each of the four bands, so
            // the neck narrows as it rises.
            float inset = KPersp;
            for (int i = 0; i < 4; i++)
            {
                // The bands sit at heights 1.2, 1.75, 2.3 and 2.85, are each 0.5 tall, and
                // alternate between stone and moss.
                float yy = 1.2f + i * 0.55f;
                Color band = i % 2 == 0 ? stone : moss;
                OtC(c, back, 0f, -inset + AltarStepRise, inset, AltarStepRise, yy, yy + 0.5f, band, false);
                OtC(c, back, 0f, inset - AltarStepRise, inset, AltarStepRise, yy, yy + 0.5f, band, false);
                OtC(c, back, -inset + AltarStepRise, 0f, AltarStepRise, inset, yy, yy + 0.5f, band, false);
                OtC(c, back, inset - AltarStepRise, 0f, AltarStepRise, inset, yy, yy + 0.5f, band, false);
                OtC(c, back, 0f, -inset + AltarStepRise, NarrOut, 0.27f, yy + 0.18f, yy + NarrOut, lapis, true);
                inset -= AltarStepRise;
            }
            // Five neck discs each shift back another 0.1, bending the neck toward the head.
            for (int i = 0; i < 5; i++)
                OtC(c, back, 0f, 0.1f * i, 0.5f, 0.5f, GalHoldY + i * NarrIn, 3.85f + i * NarrIn, i % 2 == 0 ? stone : moss, false);
            OtB(c, back, -0.9f, SvReach, -0.6f, 0.9f, GalGunY, 0.9f, stone, false);
            OtB(c, back, -0.7f, 5.5f, 0.9f, RollTime, 6.3f, 1.9f, stone, false);
            OtB(c, back, -0.6f, 5.25f, 0.6f, 0.6f, 5.5f, KPersp, stoneC, false);
            OtB(c, back, -0.55f, 6.3f, 1.2f, 0.55f, 6.42f, 1.9f, moss, false);
            OtB(c, back, -0.72f, 6.35f, 0.82f, -0.35f, 6.6f, 0.92f, lapis, true);
            OtB(c, back, 0.35f, 6.35f, 0.82f, 0.72f, 6.6f, 0.92f, lapis, true);
            foreach (float px in new[] { -0.55f, -0.2f, 0.2f, 0.55f })
                OtB(c, back, px - 0.06f, 5.25f, KPersp, px + 0.06f, 5.55f, StageH, gold, false);
            OtB(c, back, -0.85f, GalGunY, -0.2f, -0.5f, 7.2f, AltarStepRise, stone, false);
            OtB(c, back, 0.5f, GalGunY, -0.2f, RiftClose, 7.2f, AltarStepRise, stone, false);
            OtB(c, back, -0.18f, TrRibWide, 0.88f, 0.18f, 6.85f, 0.95f, gold, false);
            OtB(c, back, TrSitBack, 6.58f, 0.95f, 0.1f, 6.76f, 0.98f, lapis, true);
            // Seven crest pieces follow an arc, with t running from -0.96 to 0.96 in steps of
            // 0.32. The middle piece, i = 3, sits at across offset 0 and height 7.9.
            for (int i = 0; i < 7; i++)
            {
                float t = (i - 3) * 0.32f;
                float x = Mathf.Sin(t) * 1.5f;
                float z = 6.4f + Mathf.Cos(t) * 1.5f;
                Color merlon = i % 2 == 0 ? moss : gold;
                OtB(c, back, x - 0.2f, z - 0.5f, -0.75f, x + 0.2f, z + 0.5f, -0.55f, merlon, false);
                OtB(c, back, x - 0.08f, z + NarrOut, -0.78f, x + 0.08f, z + 0.5f, -0.52f, lapis, true);
            }
            Vector3 anelC = c + back * StageH + Vector3.up * 5.3f;
            for (int i = 0; i < 10; i++)
                otS.Glow(anelC + new Vector3((OtF() - 0.5f) * NarrOut, 0f, (OtF() - 0.5f) * NarrOut), CaveKit.A(pal.waterGlow, NarrIn), 0.13f, 2, 5.2f, i / 10f);
            // The glow column rises from 0.6 in steps of RollTime up to below 5.2, so RollTime
            // must stay positive for this loop to end.
            for (float yy = 0.6f; yy < 5.2f; yy += RollTime)
                otS.Glow(c + back * 1.9f + Vector3.up * yy, CaveKit.A(pal.waterGlow, 0.06f), 0.6f, 0, 0f, yy);
            // Nine clumps sit on a ring of radius 3.2 plus OtF() times GalHoldY. Only even i get a
            // blossom, and i = 0, 4 and 8 use the first colour while i = 2 and 6 use the second.
            for (int i = 0; i < 9; i++)
            {
                Vector3 p = c + OtDir(OtF() * 6.28f) * (3.2f + OtF() * GalHoldY);
                float s = 0.35f + OtF() * 0.35f;
                otS.Post(p.x, p.z, s, s, otY + 0.07f, otY + 0.1f, CaveKit.Prop(OtH("3a8a3e")), false);
                if (i % 2 == 0)
                {
                    otS.Post(p.x, p.z, 0.12f, 0.12f, otY + 0.1f, otY + 0.24f, i % 4 == 0 ? OtH("ff9ae0") : OtH("ffe08a"), true);
                    otS.Glow(new Vector3(p.x, otY + 0.35f, p.z), CaveKit.A(i % 4 == 0 ? OtH("ff9ae0") : OtH("ffe08a"), NarrOut), 1.2f, 0, 0f, OtF());
                }
            }
            // A brazier goes at each corner, ±6.2 from c, only where OtFloor finds ground.
            foreach (var q in new[] { new Vector2(-6.2f, -6.2f), new Vector2(6.2f, -6.2f), new Vector2(-6.2f, 6.2f), new Vector2(6.2f, 6.2f) })
            {
                Vector3 wp = c + new Vector3(q.x, 0f, q.y);
                if (OtFloor(wp)) CaveKit.Brazier(otS, wp, pal, OtF());
            }
            // The jade orb is a core cube with three bars crossing it along x, y and z, plus a
            // thin bar that is longer in z.
            var orb = new System.Collections.Generic.List<WorldGen.Box>();
            OtLB(orb, 0f, 0f, 0f, NarrIn, NarrIn, NarrIn, OtH("2aa878"), false);
            OtLB(orb, 0f, 0f, 0f, 0.55f, NarrOut, NarrOut, OtH("6affc8"), true);
            OtLB(orb, 0f, 0f, 0f, NarrOut, 0.55f, NarrOut, OtH("6affc8"), true);
            OtLB(orb, 0f, 0f, 0f, NarrOut, NarrOut, 0.55f, OtH("6affc8"), true);
            OtLB(orb, 0f, 0f, 0f, 0.18f, 0.18f, 0.6f, OtH("e8fff4"), true);
            // The orb hangs 9 units above the pool centre, above the crest of the head.
            Vector3 orbC = c + Vector3.up * 9f;
            WorldMode.OpenThemeFx jadeOrb = OtAnimated(orbC, orb, "JadeOrb");
            Light orbLight = OtLight(orbC, OtH("6affc0"), 30f, 2.3f, 0f, 1f);
            jadeOrb.spin = 50f;
            jadeOrb.bob = AltarStepRise;
            jadeOrb.bobSpeed = 1.2f;
            jadeOrb.pulse = 0.08f;
            jadeOrb.pulseSpeed = StageH;
            jadeOrb.li = orbLight;
            // As on the throne, lightBase repeats the 2.3 passed to OtLight.
            jadeOrb.lightBase = 2.3f;
            jadeOrb.lightAmt = AltarStepRise;
            otS.Glow(orbC, CaveKit.A(pal.glowA, NarrIn), 5f, 0, 0f, NarrOut);
            otS.Glow(orbC, CaveKit.A(OtH("e8fff4"), 0.5f), 1.6f, 0, 0f, RollTime);
            // FounderTitle here sets how many motes drift around the idol. Every third mote, at i
            // = 0, 3, 6 and so on, uses the fixed colour instead of the palette glow.
            for (int i = 0; i < FounderTitle; i++)
            {
                Vector3 p = c + OtDir(OtF() * 6.28f) * (1f + OtF() * 7f) + Vector3.up * (0.4f + OtF() * 7f);
                otS.Glow(p, CaveKit.A(i % 3 == 0 ? OtH("ffe08a") : pal.glowA, 0.65f), 0.07f, 1, 1f + OtF() * 2f, OtF());
            }
        }
    }
}
