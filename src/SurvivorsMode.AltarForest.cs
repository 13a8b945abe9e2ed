/*
 * Builds the stage's central altar and scatters the forest props over the map, all as colored
 * boxes. BuildAltar parks the shared boxes list, collects the altar's own boxes into a fresh list,
 * turns them into a mesh named "Altar", and then restores the earlier list. It then hangs the
 * crystal, emblem ring, rune circles, beam and light under an "AltarFx" pivot and hands them to
 * SurvivorsAltarFx. The value of phase picks the palette and decoration at each step: 0, 1 and 3
 * have their own branches, and every other value takes the last one. BuildForest places each prop
 * type through PickSpot, filtered by the Grove noise, and each prop method adds boxes and may add
 * AddCol colliders and blockers entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex {
    public partial class SurvivorsMode : MonoBehaviour {
        /// <summary>
        /// Every position is an offset from o, so the whole altar follows altarPos. The step tops
        /// lie at o.y + 0.5, 1.0 and 1.5, and the later pieces rest on those heights.
        /// </summary>
        private void BuildAltar(Pal p) {
            Vector3 o = altarPos;
            Color stone, darkStone, cyan, glow, emberCore;
            // Each branch fills the same five colors: cyan is the trim and rib color, glow the
            // emissive strips and crystal, and emberCore the rune and seal hearts. Any phase other
            // than 0, 1 or 3 takes the last branch.
            if (phase == 0)      { stone = H("a8b4ce"); darkStone = H("68756a"); cyan = H("9aa890"); glow = H("ffdcb0"); emberCore = H("ff8a3a"); }
            else if (phase == 1) { stone = H("dcc088"); darkStone = H("c9a868"); cyan = H("ffd068"); glow = H("fff0cc"); emberCore = H("ffa040"); }
            // Fracture — paleta ice-blue, embers ciano frios.
            else if (phase == 3) { stone = H("d8dee8"); darkStone = H("a8b8d0"); cyan = H("7ad8ff"); glow = H("9ae8ff"); emberCore = H("9ae8ff"); }
            else                 { stone = H("2c2636"); darkStone = H("211c29"); cyan = H("b030a0");  glow = H("e850c0");  emberCore = H("ff20a0"); }
            // The current list is parked in ruinsBoxes and replaced with an empty one of capacity
            // 500. That new list is the one given to BuildBoxMesh below, and the earlier list is
            // put back right after, so a return placed before that point would leave the earlier
            // list detached.
            List<WorldGen.Box> ruinsBoxes = boxes;
            boxes = new List<WorldGen.Box>(500);

            // Três níveis do degrau: base quadrada, nível de vigias e plataforma do Cristal.
            float[] half = { 7f, 5f, 3f };
            for (int lvl = 0; lvl < 3; lvl++) {
                // Level 0 spans o.y - 1.5 to o.y + 0.5, so its base sinks into the ground. Level 1
                // spans 0.5 to 1.0 and level 2 spans 1.0 to 1.5, with half widths 7, 5 and 3.
                float yb = o.y + lvl * 0.5f - (lvl == 0 ? 1.5f : 0f), yt = o.y + (lvl + 1) * 0.5f, s = half[lvl];
                Add(new Vector3(o.x - s, yb, o.z - s), new Vector3(o.x + s, yt, o.z + s), lvl % 2 == 0 ? stone : darkStone, false, true); // rim
                // Four trim strips, 0.4 wide, cap the top edge of each step. They reach 0.05 past
                // its sides and 0.02 above its top, so they stand out over the step's own box.
                Add(new Vector3(o.x - s - 0.05f, yt - 0.12f, o.z - s - 0.05f), new Vector3(o.x + s + 0.05f, yt + 0.02f, o.z - s + 0.4f), cyan, false, false);
                Add(new Vector3(o.x - s - 0.05f, yt - 0.12f, o.z + s - 0.4f), new Vector3(o.x + s + 0.05f, yt + 0.02f, o.z + s + 0.05f), cyan, false, false);
                Add(new Vector3(o.x - s - 0.05f, yt - 0.12f, o.z - s), new Vector3(o.x - s + 0.4f, yt + 0.02f, o.z + s), cyan, false, false);
                Add(new Vector3(o.x + s - 0.4f, yt - 0.12f, o.z - s), new Vector3(o.x + s + 0.05f, yt + 0.02f, o.z + s), cyan, false, false);
                for (int rp = 0; rp < 3; rp++) { // ribs em três faces do degrau
                    // Ribs go only on the -Z, +X and -X faces, never on +Z. faceAx is the
                    // horizontal axis along the face, so each rib is 4.2 long along it, 0.25 tall
                    // and 0.7 deep. Its center sits at s + 0.35, so it reaches from the face out
                    // to s + 0.7. On level 0 the rib's bottom is pushed 0.6 into the ground.
                    Vector3 face = rp == 0 ? new Vector3(0, 0, -1) : rp == 1 ? new Vector3(1, 0, 0) : new Vector3(-1, 0, 0);
                    Vector3 faceAx = new Vector3(Mathf.Abs(face.z), 0, Mathf.Abs(face.x));
                    Vector3 c = o + face * (s + 0.35f) + Vector3.up * (lvl * 0.5f + 0.125f);
                    Vector3 sz = faceAx * 4.2f + new Vector3(Mathf.Abs(face.x), 0, Mathf.Abs(face.z)) * 0.7f + Vector3.up * 0.25f;
                    Add(c - sz * 0.5f - Vector3.up * (lvl == 0 ? 0.6f : 0f), c + sz * 0.5f, cyan, false, true);
                }
            }
            // Core column.
            AddS(o + new Vector3(0, 1.95f, 0), new Vector3(2.4f, 0.9f, 2.4f), darkStone);
            // The darkStone block above spans o.y + 1.5 to 2.4, so it sits on the top step, and
            // this cap covers 2.4 to 2.7. The four glow strips sit at ±1.22, just outside the
            // block's 1.2 half width, and the last strip lies on the cap.
            AddS(o + new Vector3(0, 2.55f, 0), new Vector3(1.9f, 0.3f, 1.9f), cyan);
            AddC(o + new Vector3(0, 1.95f, 1.22f), new Vector3(1.4f, 0.12f, 0.04f), glow, true);
            AddC(o + new Vector3(0, 1.95f, -1.22f), new Vector3(1.4f, 0.12f, 0.04f), glow, true);
            AddC(o + new Vector3(1.22f, 1.95f, 0), new Vector3(0.04f, 0.12f, 1.4f), glow, true);
            AddC(o + new Vector3(-1.22f, 1.95f, 0), new Vector3(0.04f, 0.12f, 1.4f), glow, true);
            AddC(o + new Vector3(0, 2.72f, 0), new Vector3(0.8f, 0.04f, 0.8f), glow, true);

            // Bit 0 of m picks the X side and m < 2 picks the Z side, giving the four corners at
            // ±5.95. That is past the middle step's half width of 5 and inside the bottom step's
            // 7, so each pillar stands on the bottom step at o.y + 0.5.
            for (int m = 0; m < 4; m++) { // Vigias nas 4 diagonais
                Vector3 ofs = o + new Vector3((m & 1) == 0 ? -5.95f : 5.95f, 0.5f, m < 2 ? -5.95f : 5.95f);
                // The plinth takes the first 0.7, so the shaft runs from 0.7 to 0.7 + fut above
                // ofs, and the abacus, capital and ember stack on that top.
                float fut = phase == 1 ? 6.5f : 6f;         // altura do fuste
                AddS(ofs + Vector3.up * 0.35f, new Vector3(1.5f, 0.7f, 1.5f), darkStone, false);   // plinto
                AddS(ofs + Vector3.up * (0.7f + fut * 0.5f), new Vector3(1f, fut, 1f), stone, false); // fuste
                for (int rg = 0; rg < 3; rg++) { // 3 anéis de ranhura
                    // The grooves sit at 1.6, 3.2 and 4.8 above ofs, each made of strips 0.01
                    // outside the four faces of the 1-wide shaft.
                    float hh = 1.6f + rg * 1.6f;
                    AddC(ofs + new Vector3(0, hh, 0.51f), new Vector3(0.16f, 0.7f, 0.04f), glow, true);
                    AddC(ofs + new Vector3(0, hh, -0.51f), new Vector3(0.16f, 0.7f, 0.04f), glow, true);
                    AddC(ofs + new Vector3(0.51f, hh, 0), new Vector3(0.04f, 0.7f, 0.16f), glow, true);
                    AddC(ofs + new Vector3(-0.51f, hh, 0), new Vector3(0.04f, 0.7f, 0.16f), glow, true);
                }
                AddC(ofs + Vector3.up * (0.7f + fut + 0.15f), new Vector3(1.25f, 0.3f, 1.25f), cyan, false);  // abaco
                AddC(ofs + Vector3.up * (0.7f + fut + 0.45f), new Vector3(0.8f, 0.3f, 0.8f), darkStone, false); // capitel
                AddC(ofs + Vector3.up * (0.7f + fut + 0.85f), new Vector3(0.42f, 0.5f, 0.42f), glow, true); // pingo ignea
                if (phase == 0) {
                    // Quatro galhos na base do fuste.
                    for (int rbr = 0; rbr < 4; rbr++) {
                        // bs and bd turn rbr 0..3 into the directions +X, -X, +Z and -Z. Each root
                        // box is centered 0.85 out and is 1.25 long along its direction by 0.35
                        // across.
                        float bs = rbr == 0 ? 1 : rbr == 1 ? -1 : 0, bd = rbr == 2 ? 1 : rbr == 3 ? -1 : 0;
                        Vector3 bAx = new Vector3(bs, 0, bd);
                        AddC(ofs + bAx * 0.85f + Vector3.up * 0.3f,
                            new Vector3(Mathf.Abs(bAx.x) * 0.9f + 0.35f, 0.5f, Mathf.Abs(bAx.z) * 0.9f + 0.35f), Jit(p.trunkD, 0.05f));
                    }
                    // Two vines hug the +X and -Z faces, 0.52 out against the shaft's 0.5 half
                    // width. PadReach and BagCorruptScale serve directly as sizes here.
                    AddC(ofs + new Vector3(0.52f, 3.2f, 0.2f), new Vector3(0.08f, 3.6f, 0.22f), Jit(p.leaf1, 0.08f));
                    AddC(ofs + new Vector3(-0.2f, 2.4f, -0.52f), new Vector3(0.22f, PadReach, 0.08f), Jit(p.leaf0, 0.08f));
                    AddC(ofs + Vector3.up * (0.7f + fut + 0.32f), new Vector3(BagCorruptScale, 0.08f, BagCorruptScale), Jit(p.leaf0, 0.06f));
                } else if (phase == 1) {
                    // Phase 1 adds a band partway up the shaft and, above the ember, an upright
                    // disc facing Z with a glowing inner disc at the same height.
                    AddC(ofs + Vector3.up * 3.6f, new Vector3(1.08f, 0.18f, 1.08f), cyan, false);
                    AddC(ofs + Vector3.up * (0.7f + fut + 1.5f), new Vector3(1.1f, 1.1f, 0.12f), cyan, false); // disco do anel
                    AddC(ofs + Vector3.up * (0.7f + fut + 1.5f), new Vector3(0.6f, 0.6f, 0.16f), glow, true);
                } else if (phase == 3) {
                    AltarIceTrim(ofs, fut, glow);
                } else {
                    // Rachaduras subindo pelo fuste e uma fenda de brasa.
                    for (int rk = 0; rk < 4; rk++) {
                        // The cracks use the same four-direction mapping as the roots and climb
                        // 0.9 per crack from 2.4. Each is centered 0.75 out and extends about 0.37
                        // each way along its direction, so it spans roughly 0.38 to 1.12 and
                        // crosses the shaft face at 0.5.
                        float cdx = rk == 0 ? 1 : rk == 1 ? -1 : 0, cdz = rk == 2 ? 1 : rk == 3 ? -1 : 0;
                        Vector3 cAx = new Vector3(cdx, 0, cdz);
                        AddC(ofs + cAx * 0.75f + Vector3.up * (2.4f + rk * 0.9f),
                             new Vector3(Mathf.Abs(cAx.x) * 0.6f + 0.14f, 0.14f, Mathf.Abs(cAx.z) * 0.6f + 0.14f),
                             H("160c18"));
                    }
                    // A thin glowing vein sits on the +X face, just outside the shaft.
                    AddC(ofs + new Vector3(0.505f, 4.2f, 0.25f), new Vector3(0.03f, 2.2f, 0.06f), glow, true); // veio de brasa
                }
            }

            // ── Quatro runas nos cantos da plataforma ────────────────────────────────────
            Vector3 cr0 = Vector3.zero;
            Vector3[] pp = new Vector3[4];
            for (int k = 0; k < 4; k++) {
                // The runes use the same corner mapping as the pillars, at ±4. A height of 1 is
                // the top of the middle step, whose half width of 5 contains ±4, so they stand on
                // it.
                Vector3 pos = o + new Vector3((k & 1) == 0 ? -4f : 4f, 1f, k < 2 ? -4f : 4f);
                // Each rune center, 1.25 above its base, goes into pp, which Setup receives below.
                cr0 = pos + Vector3.up * 1.25f;              // centro da runa
                pp[k] = cr0;
                // Phases 1 and 3 have their own rock color, and all other phases share the last
                // one.
                Color rockK = phase == 1 ? H("5060a0") : phase == 3 ? H("4a5466") : H("4a5368");
                AddS(pos + Vector3.up * 0.45f, new Vector3(0.45f, 0.9f, 0.45f), rockK, false);
                AddC(pos + Vector3.up * 0.98f, new Vector3(1f, 0.22f, 1f), rockK, false);        // base
                AddC(pos + Vector3.up * 1.12f, new Vector3(0.8f, 0.12f, 0.8f), Shade(rockK, 0.6f), false); // topo
                AddC(pos + Vector3.up * 1.28f, new Vector3(0.62f, 0.32f, 0.62f), emberCore, true); // coração
                // The tip cube blends emberCore 45 percent toward white, so it reads brighter than
                // the heart below it.
                AddC(pos + Vector3.up * 1.58f, new Vector3(0.32f, 0.36f, 0.32f), Color.Lerp(emberCore, Color.white, 0.45f), true);
            }
            // Fase 0: seis ramas em volta da coluna.
            if (phase == 0) {
                for (int f = 0; f < 6; f++) {
                    // The six branches sit at 60-degree steps offset by 0.4 rad, 2.1 out, just
                    // past the core column's 1.2 half width. The boxes are axis aligned, so each
                    // size grows with \|d\| on that axis. For example, f = 0 gives d ≈ (0.92, 0,
                    // 0.39) and a size of about 1.82 by 0.97.
                    float fa = f * Mathf.PI / 3f + 0.4f;
                    Vector3 d = new Vector3(Mathf.Cos(fa), 0, Mathf.Sin(fa));
                    AddC(o + d * 2.1f + Vector3.up * 1.58f,
                         new Vector3(Mathf.Abs(d.x) * 1.6f + 0.35f, 0.18f, Mathf.Abs(d.z) * 1.6f + 0.35f), Jit(p.trunk, 0.05f)); // ramas
                }
            }

            // Selos em 8 peanhas num círculo de raio 13 em volta do altar.
            for (int s = 0; s < 8; s++) {
                // The seals sit at 22.5 + 45k degrees, so none lies on an axis or a diagonal. The
                // radius of 13 keeps them outside the altar's 7.5 blocker, and each seal gets its
                // own 0.5 entry.
                float sa = s * Mathf.PI / 4f + Mathf.PI / 8f;
                Vector3 sd = o + new Vector3(Mathf.Cos(sa) * 13f, 0, Mathf.Sin(sa) * 13f);
                AddS(sd + Vector3.up * 0.6f, new Vector3(0.5f, 1.2f, 0.5f), darkStone, false);
                AddC(sd + Vector3.up * 1.35f, new Vector3(0.7f, 0.3f, 0.7f), cyan, false);
                AddC(sd + Vector3.up * 1.62f, new Vector3(0.34f, 0.24f, 0.34f), emberCore, true);        // fogo do selo
                blockers.Add(new Vector4(sd.x, sd.z, 0.5f, 0));
            }

            // ── Malha do altar ───────────────────────────────────────────────────────────
            WorldGen.BuildBoxMesh(mapRoot, "Altar", boxes, sLit, sGlow, true, false);
            boxes = ruinsBoxes;          // the rest of the world's boxes go back where they belong
            // The 7.5 circle covers the bottom step's half width of 7 plus a margin. The step is
            // square, though, so its corners, about 9.9 from the center, lie outside the circle.
            blockers.Add(new Vector4(o.x, o.z, 7.5f, 0));         // colisão do degrau

            // ── FX ───────────────────────────────────────────────────────────────────────
            Transform alt = VoxelFactory.Pivot(mapRoot, o, "AltarFx");
            // The Cristal and Emblema pivots and the point light all sit 4.2 above the altar base,
            // so the gem, its ring and its light share one center.
            Transform crystal = VoxelFactory.Pivot(alt, new Vector3(0, 4.2f, 0), "Cristal");
            // In phase 2, two spikes are nudged 0.15 below and above the center, and the upper one
            // is flipped 180 degrees about X. BossIntroDur gives both their horizontal scale.
            if (phase == 2) {
                // Duas agulhas de obsidiana, uma para baixo e outra para cima.
                VoidSpike(crystal, new Vector3(0, -0.15f, 0), Quaternion.identity, new Vector3(BossIntroDur, 1.9f, BossIntroDur));
                VoidSpike(crystal, new Vector3(0, 0.15f, 0), Quaternion.Euler(180f, 0, 0), new Vector3(BossIntroDur, 1.3f, BossIntroDur));
            } else {
                // Gema losango rodada 45 graus.
                var gCenter = Vector3.zero;
                // Three cubes turned 45 degrees about Y form the gem body and its tips 0.95 above
                // and below, tinted lighter and darker. The inner core cube stays unrotated and is
                // blended 70 percent toward white.
                VoxelFactory.Cube(crystal, gCenter, new Vector3(0.8f, 1.5f, 0.8f), glow, true, false, false, "v").transform.localRotation = Quaternion.Euler(0, 45, 0);
                VoxelFactory.Cube(crystal, gCenter + new Vector3(0, 0.95f, 0), new Vector3(0.45f, 0.5f, 0.45f), Color.Lerp(glow, Color.white, 0.35f), true, false, false, "v").transform.localRotation = Quaternion.Euler(0, 45, 0);
                VoxelFactory.Cube(crystal, gCenter + new Vector3(0, -0.95f, 0), new Vector3(0.45f, 0.5f, 0.45f), Shade(glow, 0.75f), true, false, false, "v").transform.localRotation = Quaternion.Euler(0, 45, 0);
                VoxelFactory.Cube(crystal, gCenter, new Vector3(0.36f, 1f, 0.36f), Color.Lerp(glow, Color.white, 0.7f), true, false, false, "v");
            }

            // Emblema em anel em volta da gema.
            Transform rb = VoxelFactory.Pivot(alt, new Vector3(0, 4.2f, 0), "Emblema");
            {
                // The ring has 12 pieces in phases 1 and 3 and 8 otherwise, spaced evenly on a
                // radius of 1.7.
                int n = phase == 1 || phase == 3 ? 12 : 8;
                for (int i = 0; i < n; i++) {
                    float an = i * Mathf.PI * 2 / n; Vector3 q = new Vector3(Mathf.Cos(an) * 1.7f, 0, Mathf.Sin(an) * 1.7f);
                    // Each leaf is lifted by sin(2·an)·0.25, so the ring waves up and down twice
                    // per turn. Colors alternate between leaf1 and glow by index.
                    if (phase == 0) {
                        VoxelFactory.Cube(rb, q + Vector3.up * Mathf.Sin(an * 2) * 0.25f, new Vector3(0.26f, 0.12f, 0.18f), i % 2 == 0 ? p.leaf1 : glow, true, false, false, "v").transform.localRotation = Quaternion.Euler(20f, -an * Mathf.Rad2Deg, 30f);
                    } else if (phase == 1) {
                        // Using (q.x, q.z) as local X and Y stands the ring upright in the XY
                        // plane. Every third gem is lightened toward white.
                        VoxelFactory.Cube(rb, new Vector3(q.x, q.z, 0), new Vector3(0.24f, 0.24f, 0.1f), i % 3 == 0 ? Color.Lerp(glow, Color.white, 0.4f) : cyan, true, false, false, "v").transform.localRotation = Quaternion.Euler(0, 0, 45);
                    } else if (phase == 3) {
                        // The shards are turned by -an to follow the ring, tilted 45 degrees, and
                        // alternate between white and glow.
                        VoxelFactory.Cube(rb, q, new Vector3(0.12f, 0.44f, 0.12f), i % 2 == 0 ? Color.white : glow, true, false, false, "v").transform.localRotation = Quaternion.Euler(0, -an * Mathf.Rad2Deg, 45f);
                    } else {
                        // Phase 2 and any unlisted phase use void spikes, with PulseDelay as their
                        // horizontal scale.
                        VoidSpike(rb, q, Quaternion.Euler(25f, -an * Mathf.Rad2Deg, -20f), new Vector3(PulseDelay, 0.75f, PulseDelay));
                    }
                }
            }

            // The upper circle sits 1.53 above the base, just over the top step at 1.5, and takes
            // ChestReach and 9. The lower circle sits at 0.04 and takes 11.5 and -4. The shared
            // meshes of both go to Setup.
            Transform ch = RuneCircle.Create(alt, o + Vector3.up * 1.53f, ChestReach, glow, 9f);
            // Base ring of the lattice, rotating the other way.
            Transform cb = RuneCircle.Create(alt, o + Vector3.up * 0.04f, 11.5f, glow, -4f);
            // Energy column of the Cristal.
            var beamCo = ShrineBeam.Create(alt, o + Vector3.up * 2.7f, true, 160f, glow, 1.15f);

            // The Cristal's point light: vertex-lit, no shadows, starts disabled.
            var altarLightGo = new GameObject("LuzAltar");
            // Passing false to SetParent makes the local position set next relative to alt.
            altarLightGo.transform.SetParent(alt, false);
            altarLightGo.transform.localPosition = new Vector3(0, 4.2f, 0);
            var altarLight = altarLightGo.AddComponent<Light>();
            altarLight.type = LightType.Point;
            altarLight.range = 16f; altarLight.color = glow; altarLight.intensity = 1.4f;
            altarLight.shadows = LightShadows.None;
            altarLight.renderMode = LightRenderMode.ForceVertex;
            // The light is left disabled here, and its reference is handed to Setup below.
            altarLight.enabled = false;

            // One component owns the Cristal's decorative behavior.
            alt.gameObject.AddComponent<SurvivorsAltarFx>().Setup(
                crystal, rb, new[] { ch.GetComponent<MeshFilter>().sharedMesh, cb.GetComponent<MeshFilter>().sharedMesh },
                beamCo, altarLight, glow, emberCore, pp, phase);
        }
        /// <summary>
        /// Builds a child with CorruptVfx.SpikeMesh and CorruptVfx.CrystalMat that neither casts
        /// nor receives shadows. Because it is parented with false, localPos, localRot and scale
        /// are taken relative to parent.
        /// </summary>
        private static GameObject VoidSpike(Transform parent, Vector3 localPos, Quaternion localRot, Vector3 scale) {
            var go = new GameObject("CristalDoVazio"); // forma de CorruptVfx.SpikeMesh
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos; go.transform.localRotation = localRot; go.transform.localScale = scale;
            go.AddComponent<MeshFilter>().sharedMesh = CorruptVfx.SpikeMesh;
            var r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = CorruptVfx.CrystalMat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; r.receiveShadows = false;
            return go;
        }

        // ── Floresta ───────────────────────────────────────────────────────────────────────
        private float Grove(float x, float z) { // ruído que agrupa os bosques em manchas
            // A frequency of 0.018 makes the patches tens of units wide. bOz shifts the x input
            // and bOx the z input, so changing those fields moves the pattern. The callers compare
            // the result against 0.36, 0.46 and 0.5.
            return Mathf.PerlinNoise(x * 0.018f + bOz * 0.37f, z * 0.018f + bOx * 0.41f);
        }

        private void BuildForest(Pal p) {
            // Árvores gigantes só onde o ruído de bosque é alto.
            for (int i = 0, kept = 0; i < AK(1800) && kept < AK(58); i++) {
                // Up to AK(1800) tries are made, and the loop stops once AK(58) trees are kept. A
                // tree counts only when PickSpot succeeds and Grove is at least 0.46, so on a map
                // with little high noise the try cap ends the loop first.
                float r = R(2.2f, 3.6f);
                Vector3 pos;
                if (PickSpot(r * 1.4f, 1f, 8f, out pos)) {
                    if (Grove(pos.x, pos.z) < 0.46f) continue;
                    GiantTree(pos, r, p);
                    kept++;
                }
            }
            for (int i = 0; i < AK(380); i++) {
                Vector3 pos;
                if (PickSpot(1f, 0.5f, 2f, out pos)) {
                    // Fora dos bosques só uma em cada quatro tentativas vinga.
                    if (Grove(pos.x, pos.z) < 0.36f && i % 4 != 0) continue;
                    if (i % 3 == 0) SmallTree(pos, p); else Bush(pos, p);
                }
            }
            // Tocos caídos.
            for (int i = 0; i < AK(16); i++) {
                Vector3 pos;
                // CamDistMin is passed as PickSpot's first argument here.
                if (PickSpot(CamDistMin, 0.5f, 3f, out pos)) FallenLog(pos, p);
            }
            // Anéis de cogumelo.
            for (int i = 0, kept = 0; i < AK(60) && kept < AK(8); i++) {
                Vector3 pos;
                if (PickSpot(3.5f, 0.5f, 2f, out pos)) {
                    // This filter is the reverse of the giant-tree one, so up to AK(8) rings land
                    // only where Grove is 0.5 or less.
                    if (Grove(pos.x, pos.z) > 0.5f) continue; // na campina aberta, não no bosque
                    MushroomRing(pos, p);
                    kept++;
                }
            }
            // Bolsões de ruína.
            for (int i = 0, kept = 0; i < AK(40) && kept < AK(3); i++) {
                Vector3 pos;
                // Every successful PickSpot counts toward the AK(3) cap, with no Grove filter.
                // Stage level 2 gets leaf1 as the moss color.
                if (PickSpot(9f, 1f, 6f, out pos)) {
                    RuinPocket(pos, H("702018"), stageLevel == 2 ? p.leaf1 : p.leaf0);
                    kept++;
                }
            }

            // Pedras em volta de cada lagoa.
            foreach (Vector3 wc in pools) {
                for (int j = 0; j < 5; j++) {
                    // Each pools entry holds the pool center in x and y and a radius in z. Each
                    // rock is placed at that radius plus R(3f, 6f) from the center, in direction
                    // a.
                    float a = R(0f, Mathf.PI * 2), d = wc.z + R(3f, 6f);
                    float x = wc.x + Mathf.Cos(a) * d, z = wc.y + Mathf.Sin(a) * d;
                    // FlatSpot gates each rock and supplies its ground height gy. A spot that
                    // fails is skipped without a retry, so a pool can end up with fewer than five
                    // rocks.
                    float gy; if (!FlatSpot(x, z, 0.8f, 0.5f, out gy)) continue;
                    Rock(new Vector3(x, gy, z), R(0.7f, 1.4f), p.rock, p.leaf0);
                }
            }

            // Pedras soltas pelo mapa.
            for (int i = 0; i < AK(90); i++) {
                Vector3 pos;
                // The top color is leaf0 on stage level 0, and the rock color scaled by 0.85
                // otherwise.
                if (PickSpot(1.4f, 1f, 2f, out pos)) Rock(pos, R(1.2f, 2.6f), p.rock, stageLevel == 0 ? p.leaf0 : p.rock * 0.85f);
            }
            // Arcos em ruína.
            for (int i = 0; i < AK(18); i++) {
                Vector3 pos;
                if (PickSpot(4f, 0.5f, 4f, out pos)) RuinArch(pos, H("704860"), stageLevel == 2 ? p.leaf1 : p.leaf0);
            }
        }

        private void GiantTree(Vector3 b, float r, Pal p) {
            float h = R(PulseMax, 38f);   // altura do tronco
            // Tronco: seções decrescentes.
            const int segs = 6;
            for (int s = 0; s < segs; s++) {
                // The six trunk sections are each h/6 tall, except the first, which starts at -1.5
                // to bury the base. Widths taper from 2r to 2r·lerp(1, 0.62, 5/6): with r = 3,
                // that is 6 at the base and about 4.1 on the last section. The extra 0.02 on each
                // height makes neighboring sections overlap slightly.
                float y0 = s == 0 ? -1.5f : h * s / segs;   // primeira seção enterra na grama
                float y1 = h * (s + 1) / segs;
                float w = r * 2 * Mathf.Lerp(1f, 0.62f, s / (float)segs);
                AddC(b + new Vector3(0, (y0 + y1) * 0.5f, 0), new Vector3(w, y1 - y0 + 0.02f, w), Jit(s % 2 == 0 ? p.trunk : p.trunkD, 0.05f));
                // Reforços nas laterais do tronco.
                AddC(b + new Vector3(w * 0.5f, (y0 + y1) * 0.5f, R(-w, w) * 0.3f), new Vector3(0.3f, y1 - y0, w * 0.3f), p.trunkD);
                AddC(b + new Vector3(R(-w, w) * 0.3f, (y0 + y1) * 0.5f, -w * 0.5f), new Vector3(w * 0.3f, y1 - y0, 0.3f), p.trunkD);
            }
            // Galhos.
            int nb = 6;
            for (int g = 0; g < nb; g++) {
                // The branch boxes are axis aligned and stretched by len·\|d.x\| and len·\|d.z\|.
                // A branch near an axis comes out long and narrow, and one near a diagonal comes
                // out squarer.
                float a = g * Mathf.PI * 2 / nb + R(-0.3f, 0.3f);
                Vector3 d = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                float len = r * R(1.2f, 1.9f);
                AddC(b + d * (r * 1f + len * 0.4f) + new Vector3(0, 0.4f, 0), new Vector3(Mathf.Abs(d.x) * len + 0.9f, 1.6f, Mathf.Abs(d.z) * len + 0.9f), Jit(p.trunkD, 0.05f));
                AddC(b + d * (r * 1f + len * 0.1f) + new Vector3(0, 1.8f, 0), new Vector3(Mathf.Abs(d.x) * len * 0.5f + 1, 1.4f, Mathf.Abs(d.z) * len * 0.5f + 1), Jit(p.trunk, 0.05f));
            }
            // Quatro galhos altos com folhagem na ponta.
            for (int fnd = 0; fnd < 4; fnd++) {
                float fa = fnd * Mathf.PI * 0.5f + R(-0.4f, 0.4f);
                Vector3 fd = new Vector3(Mathf.Cos(fa), 0, Mathf.Sin(fa));
                float fh = h * R(0.7f, 0.92f);
                // Each high limb is centered 2.5 beyond the trunk radius, with 6 added along its
                // direction. Its foliage cluster sits 6 out and 2.4 above fh, near the limb's far
                // end.
                AddC(b + fd * (r * 1f + 2.5f) + Vector3.up * fh, new Vector3(Mathf.Abs(fd.x) * 6f + 0.9f, 0.9f, Mathf.Abs(fd.z) * 6f + 0.9f), p.trunkD);
                AddC(b + fd * (r * 1f + 6f) + Vector3.up * (fh + 2.4f), new Vector3(R(7f, 10f), R(3.5f, 5f), R(7f, 10f)), Jit(p.leaf0, 0.08f));
            }
            // Copa em duas camadas.
            AddC(b + Vector3.up * (h + 2.5f), new Vector3(r * 2 + R(10f, 14f), R(5f, 7f), r * 2 + R(10f, 14f)), Jit(p.leaf0, 0.06f));
            // The second canopy layer sits 4 above the first and is narrower and flatter.
            AddC(b + Vector3.up * (h + 6.5f), new Vector3(r * 2 + R(6f, 9f), R(3f, 4f), r * 2 + R(6f, 9f)), Jit(p.leaf1, 0.06f));
            // Frutos brilhando em volta do tronco.
            for (int n = 0; n < 5; n++)
                AddC(b + new Vector3(R(-r, r) * 1.05f, R(1f, 6f), R(-r, r) * 1.05f), Vector3.one * 0.18f, p.accent, true);

            // The collider spans y -1 to 25 around b whatever h is, and is 2r wide, the trunk's
            // base width. The blocker uses a radius factor of 1.5r.
            AddCol(b + Vector3.up * 12, new Vector3(r * 2, 26f, r * 2));
            blockers.Add(new Vector4(b.x, b.z, r * 1.5f, 0));
        }

        private void SmallTree(Vector3 b, Pal p) {
            // The trunk box runs from 0.3 below b to 0.3 above h, meeting the leaf boxes at h +
            // 0.6 and h + 2. Its collider covers only the lowest 3 units.
            float h = R(4f, 7f);
            AddC(b + Vector3.up * (h * 0.5f - 0.3f), new Vector3(0.6f, h + 0.6f, 0.6f), Jit(p.trunk, 0.06f));
            AddC(b + Vector3.up * (h + 0.6f), new Vector3(R(2.6f, 3.6f), R(2f, 2.8f), R(2.6f, 3.6f)), Jit(p.leaf1, 0.1f));
            AddC(b + Vector3.up * (h + 2f), new Vector3(R(1.6f, 2.2f), 1.2f, R(1.6f, 2.2f)), Jit(p.leaf0, 0.1f));
            AddCol(b + Vector3.up * 1.5f, new Vector3(0.6f, 3f, 0.6f));
            blockers.Add(new Vector4(b.x, b.z, 0.6f, 0));
        }

        private void Bush(Vector3 b, Pal p) {
            float s = R(0.8f, 1.6f);
            // A bush adds neither an AddCol nor a blockers entry. The accent berry appears only
            // when mr.NextDouble() is below 0.4.
            AddC(b + Vector3.up * s * 0.35f, new Vector3(s * 1.4f, s * 0.9f, s * 1.2f), Jit(p.leaf0, 0.1f));
            AddC(b + new Vector3(s * 0.3f, s * 0.8f, 0), new Vector3(s * 0.8f, s * 0.5f, s * 0.8f), Jit(p.leaf1, 0.1f));
            if (mr.NextDouble() < 0.4) AddC(b + new Vector3(-s * 0.3f, s * 0.85f, s * 0.2f), Vector3.one * 0.18f, p.accent, true);
        }

        private void Rock(Vector3 b, float s, Color c, Color top) {
            // The base box sinks 0.25 below b, the middle tier is tinted by c * FluidMove, and a
            // thin slab of top caps it at 1.03s.
            AddC(b + Vector3.up * (s * 0.35f - 0.25f), new Vector3(s * 1.5f, s * 0.7f + 0.5f, s * 1.2f), Jit(c, 0.08f));
            AddC(b + new Vector3(s * 0.15f, s * 0.8f, 0), new Vector3(s, s * 0.4f, s * 0.8f), Jit(c * FluidMove, 0.08f));
            AddC(b + new Vector3(s * 0.15f, s * 1.03f, 0), new Vector3(s * 0.8f, 0.08f, s * 0.6f), top);
            AddCol(b + Vector3.up * s * 0.5f, new Vector3(s * 1.4f, s, s * 1.1f));
            blockers.Add(new Vector4(b.x, b.z, s * 0.8f, 0));
        }

        // Arco de 2 colunas, uma inteira e outra quebrada, às vezes com a trave por cima.
        private void RuinArch(Vector3 b, Color stone, Color moss) {
            // When alongZ is true the pillars sit on the X axis, so the gap between them runs
            // along Z, matching the N-S note. When it is false they sit on Z.
            bool alongZ = mr.NextDouble() < 0.5; // corredor N-S ou L-O
            Vector3 ra = alongZ ? Vector3.right : Vector3.forward;
            float ra_span = R(PadReach, 4.2f);
            float rah = R(3.5f, 6f);
            for (int side = -1; side <= 1; side += 2) {
                Vector3 pb = b + ra * (ra_span * side);
                // The side -1 pillar keeps the full height rah, while side +1 is cut to rah times
                // R(0.35f, 0.9f). Each pillar box extends 0.4 below ground, and its collider
                // covers ground to ph.
                float ph = side < 0 ? rah : rah * R(0.35f, 0.9f); // um lado intacto, outro cabisbaixo
                AddC(pb + Vector3.up * (ph * 0.5f - 0.4f), new Vector3(1.3f, ph + 0.8f, 1.3f), Jit(stone, 0.06f)); // enterrada na grama
                AddC(pb + Vector3.up * (ph + 0.1f), new Vector3(1.45f, 0.22f, 1.45f), Jit(moss, 0.08f), false); // capitel
                AddCol(pb + Vector3.up * ph * 0.5f, new Vector3(1.3f, ph, 1.3f));
                blockers.Add(new Vector4(pb.x, pb.z, 1f, 0));
            }
            // The lintel's center is shifted 0.35·span toward the intact pillar, and its length is
            // 1.4·span. It therefore spans -1.05 to +0.35 span, lying over the intact capital and
            // stopping short of the broken pillar at +span.
            if (mr.NextDouble() < 0.65) // a trave que um dia ligou os dois
                AddC(b - ra * (ra_span * 0.35f) + Vector3.up * (rah + 0.35f), alongZ ? new Vector3(ra_span * 1.4f, 0.7f, 1.3f) : new Vector3(1.3f, 0.7f, ra_span * 1.4f), Jit(stone * 0.95f, 0.05f), false);
            // The rubble uses x within ±ra_span and z within ±1.8 in world axes, whatever alongZ
            // is.
            for (int k = 0; k < 3; k++) // entulho embaixo do arco
                AddC(b + new Vector3(R(-ra_span, ra_span), 0.2f, R(-1.8f, 1.8f)), new Vector3(R(0.6f, 1.2f), 0.6f, R(0.6f, 1.2f)), Jit(stone * 0.9f, 0.08f));
        }
    }
}
