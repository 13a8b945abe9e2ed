/*
 * Builds the decorative and effect objects for a waterfall site from a WorldGen.FallSite, and
 * handles the player's map waypoint. Each builder reads the site's geometry and adds boxes
 * (position, size, colour, a final bool flag) either to a shared deco list passed in by the caller
 * or, for the mouth, to its own list that is turned into a mesh under a rotated transform. The
 * pond and basin also create WaterFx surfaces, and the mouth adds two particle systems registered
 * through FallAddFx. All randomness comes from the single System.Random passed in, so the same
 * site and seed produce the same layout. The waypoint methods share hasWaypoint, waypoint and
 * waypointSky, and SetWaypoint toggles a mark off by calling ClearWaypoint.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        #region the waterfall (functional)

        private void BuildFallPond(Waterfall w, WorldGen.FallSite s, List<WorldGen.Box> deco, System.Random rng)
        {
            // Turns an angle in radians into a unit vector on the XZ plane, so Dk(0) is (1, 0) and
            // Dk(π/2) is (0, 1).
            Vector2 Dk(float br)
            {
                return new Vector2(Mathf.Cos(br), Mathf.Sin(br));
            }

            Vector2 src = s.src;
            float radius = Mathf.Max(1.5f, s.srcR);
            // When s.dug is set, the pond heights come from the site's stored srcY; otherwise the
            // water sits on the terrain height at the source and the other levels follow from it.
            float waterY = s.dug ? s.srcY : FallG(src);       // the water surface
            float standY = s.dug ? s.srcY - AltarStepRise : waterY + 0.35f;   // the gallery standing level
            float bedY = s.dug ? Mathf.Max(s.srcY - 1.0f, 1.5f) : waterY;   // the pool bed
            // Points from the source to the first upper stream point, falling back to s.dir when
            // the two are within 0.01 of each other. s.upper must hold at least one point,
            // otherwise indexing it throws.
            Vector2 toward = (s.upper[0] - src).sqrMagnitude > 0.0001f ? (s.upper[0] - src).normalized : s.dir.normalized;
            Color rock, rockAlt, moss;
            FallRockCols(src, out rock, out rockAlt, out moss);

            // A flat patch 1.5 radii wide laid just above the bed, under the pebbles placed next.
            WfBox(deco, new Vector3(src.x, bedY + 0.03f, src.y), new Vector3(radius * 1.5f, 0.06f, radius * 1.5f), C(""), false);
            // Nine pebbles scattered inside the pool at 10% to 75% of the radius, with the colour
            // chosen by the parity of i.
            for (int i = 0; i < 9; i++)
            {
                Vector2 pos = src + Dk(WfR(rng, 0f, 6.283f)) * (radius * WfR(rng, 0.1f, 0.75f));
                float size = WfR(rng, 0.15f, 0.35f);
                WfBox(deco, new Vector3(pos.x, bedY + 0.06f + size * AltarStepRise, pos.y), new Vector3(size, size * 0.5f, size * 0.8f), (i & 1) == 0 ? C("") : C(""), false);
            }

            // Rim rocks, leaving the side that faces the stream open.
            int rimCount = Mathf.Clamp(Mathf.RoundToInt(radius * GalHoldY), 10, PObsidian);
            // Each rock gets its own slot around the circle: i plus a jitter, divided by rimCount,
            // gives a fraction of a full turn.
            for (int i = 0; i < rimCount; i++)
            {
                Vector2 dir = Dk((i + WfR(rng, HomeSeaLevel, NarrOut)) / rimCount * Mathf.PI * 2f);
                // A dot product above 0.88 means the rock would lie within about 28 degrees of the
                // stream direction, so that gap in the rim is left empty.
                if (Vector2.Dot(dir, toward) > 0.88f)
                {
                    continue;
                }

                float dist = radius + WfR(rng, 0.05f, 0.6f);
                float width = WfR(rng, 0.6f, 1.4f);
                // Rocks on undug sites are raised by an extra NarrOut.
                float height = WfR(rng, 0.4f, 1f) + (s.dug ? 0f : NarrOut);
                Vector2 pos = src + dir * dist;
                // The rock box starts 0.4 below the water and is height + 0.4 tall, so its top
                // lands at waterY + height; for height 0.7 it spans waterY − 0.4 to waterY + 0.7.
                float baseY = waterY - 0.4f;
                WfBox(deco, new Vector3(pos.x, baseY + (height + 0.4f) * 0.5f, pos.y), new Vector3(width, height + 0.4f, width * WfR(rng, RollTime, 1.2f)), i % 3 == 0 ? rockAlt : rock, false);
                // Every even rock gets a thin moss slab resting on its top.
                if (i % 2 == 0)
                {
                    WfBox(deco, new Vector3(pos.x, waterY + height + 0.05f, pos.y), new Vector3(width * RiftClose, 0.12f, width * 0.75f), moss, false);
                }

                // Every fourth rock, starting at i = 1, gets a smaller cap stone pushed outward
                // along dir by NarrOut.
                if (i % 4 == 1)
                {
                    float cap = width * 0.6f;
                    WfBox(deco, new Vector3(pos.x + dir.x * NarrOut, waterY + height + cap * NarrOut, pos.y + dir.y * NarrOut), new Vector3(cap, cap * 0.6f, cap), rock, false);
                }
            }

            // rng.Next(2) returns 0 or 1, so there are three or four reed clumps.
            int reedClumps = 3 + rng.Next(2);
            for (int i = 0; i < reedClumps; i++)
            {
                Vector2 dir = Dk(WfR(rng, 0f, 6.283f));
                // Clumps that fall within about 37 degrees of the stream direction are flipped to
                // the opposite side, keeping the stream opening clear.
                if (Vector2.Dot(dir, toward) > 0.8f)
                {
                    dir = -dir;
                }

                // Clumps sit near the rim, from 0.2 inside the radius to 0.3 outside, and each
                // holds 4 to 6 reeds.
                FallReeds(deco, rng, src + dir * (radius - 0.2f + WfR(rng, 0f, 0.5f)), standY - NarrOut, 4 + rng.Next(3));
            }

            string[] petals = new string[] { "ffd1e8", "fff1a0", "c9a8ff", "ffffff", "ffb37a" };
            // Seven flowers outside the pool, 1 to 2.4 beyond the rim, each a stem plus a head
            // whose colour is picked at random from petals; both sit on the terrain height at
            // their own spot.
            for (int i = 0; i < 7; i++)
            {
                Vector2 pos = src + Dk(WfR(rng, 0f, 6.283f)) * (radius + WfR(rng, 1f, 2.4f));
                float ground = FallG(pos);
                WfBox(deco, new Vector3(pos.x, ground + 0.18f, pos.y), new Vector3(0.05f, GlBallR, 0.05f), WfA(C(""), 0.42f), false);
                WfBox(deco, new Vector3(pos.x, ground + 0.4f, pos.y), new Vector3(0.2f, 0.12f, 0.2f), WfA(C(petals[rng.Next(petals.Length)]), NarrIn), false);
            }

            // Ten pebbles on the ground just outside the rim, 0.4 to 1.6 beyond it, resting on the
            // terrain height at each spot.
            for (int i = 0; i < 10; i++)
            {
                Vector2 pos = src + Dk(WfR(rng, 0f, 6.283f)) * (radius + WfR(rng, 0.4f, 1.6f));
                float size = WfR(rng, 0.18f, 0.35f);
                WfBox(deco, new Vector3(pos.x, FallG(pos) + size * AltarStepRise, pos.y), new Vector3(size, size * 0.5f, size * 0.8f), (i & 1) == 0 ? C("9aa094") : C("c2bcaa"), false);
            }

            // Two thin pieces at the standing level, placed 20% to 55% of the radius from the
            // centre.
            for (int i = 0; i < 2; i++)
            {
                Vector2 pos = src + Dk(WfR(rng, 0f, 6.283f)) * (radius * WfR(rng, 0.2f, 0.55f));
                WfBox(deco, new Vector3(pos.x, standY + 0.02f, pos.y), new Vector3(RollTime, 0.03f, 0.6f), C(""), false);
            }

            // Lanterns are only added when the source lies in the elf valley. Their halo blobs go
            // into one shared vertex, UV, colour and triangle buffer so all of them end up in a
            // single mesh.
            if (WorldGen.InElfValley(src.x, src.y))
            {
                List<Vector3> verts = new List<Vector3>();
                List<Vector2> uvs = new List<Vector2>();
                List<Color> cols = new List<Color>();
                List<int> tris = new List<int>();
                // Two or three lanterns.
                int lanterns = 2 + rng.Next(2);
                for (int i = 0; i < lanterns; i++)
                {
                    Vector2 dir = Dk(WfR(rng, 0f, 6.283f));
                    // Lanterns whose direction lines up with the stream beyond the RollTime
                    // threshold are mirrored to the far side.
                    if (Vector2.Dot(dir, toward) > RollTime)
                    {
                        dir = -dir;
                    }

                    Vector2 pos = src + dir * (radius + WfR(rng, 0.6f, 1.6f));
                    float ground = FallG(pos);
                    // The stem height decides where the two side arms and the glow sit: the arms
                    // at 35% and 60% of the stem, the glow 0.1 above its top.
                    float stem = WfR(rng, RollTime, NormDmg);
                    WfBox(deco, new Vector3(pos.x, ground + stem * 0.5f, pos.y), new Vector3(0.09f, stem, 0.09f), WfA(C(""), NarrIn), false);
                    WfBox(deco, new Vector3(pos.x + 0.18f, ground + stem * 0.35f, pos.y), new Vector3(0.42f, 0.06f, 0.16f), WfA(C(""), NarrIn), false);
                    WfBox(deco, new Vector3(pos.x - 0.14f, ground + stem * 0.6f, pos.y + 0.05f), new Vector3(GlBallR, 0.06f, 0.14f), WfA(C(""), NarrIn), false);
                    Vector3 glow = new Vector3(pos.x, ground + stem + 0.1f, pos.y);
                    // The glow and its two small hanging pieces are the only lantern boxes passed
                    // true as the last argument.
                    WfBox(deco, glow, new Vector3(NarrOut, 0.32f, NarrOut), WfA(C(""), 0.6f), true);
                    WfBox(deco, glow + new Vector3(0.2f, -0.25f, 0.1f), new Vector3(0.16f, 0.16f, 0.16f), WfA(C(""), 0.6f), true);
                    WfBox(deco, glow + new Vector3(-0.15f, -0.4f, -0.12f), new Vector3(0.14f, 0.14f, 0.14f), WfA(C(""), 0.6f), true);
                    // Two additive blobs per lantern: a tighter, brighter one at the glow and a
                    // wider, fainter one, radius 2.3, slightly below it.
                    EgBlob(verts, uvs, cols, tris, glow, NormDmg, new Color(NarrIn, TrSitHeight, 1f, 0.55f));
                    EgBlob(verts, uvs, cols, tris, glow + Vector3.down * NarrOut, 2.3f, new Color(0.35f, RollTime, 1f, 0.16f));
                }

                // The mesh is built only after the loop, once every lantern's blobs have been
                // appended to the buffers.
                Mesh haloMesh = new Mesh { name = "HaloNascente" };
                haloMesh.SetVertices(verts);
                haloMesh.SetUVs(0, uvs);
                haloMesh.SetColors(cols);
                haloMesh.SetTriangles(tris, 0);
                haloMesh.RecalculateBounds();
                GameObject haloGo = new GameObject("HaloNascente");
                haloGo.transform.SetParent(w.go.transform, false);
                haloGo.AddComponent<MeshFilter>().sharedMesh = haloMesh;
                MeshRenderer haloRenderer = haloGo.AddComponent<MeshRenderer>();
                haloRenderer.sharedMaterial = EgAddMat();
                // The halo casts no shadows, receives none, and ignores light and reflection
                // probes.
                haloRenderer.shadowCastingMode = ShadowCastingMode.Off;
                haloRenderer.receiveShadows = false;
                haloRenderer.lightProbeUsage = LightProbeUsage.Off;
                haloRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
                // The renderer starts disabled. It is stored on w together with haloAt, the source
                // position at water level.
                haloRenderer.enabled = false;
                w.halo = haloRenderer;
                w.haloAt = new Vector3(src.x, waterY, src.y);
            }

            // The spring surface sits at the standing level. Its radius is scaled to 0.98 on dug
            // sites and 1.02 otherwise.
            WaterFx spring = WaterFx.Create(w.go.transform, new Vector3(src.x, standY, src.y), "Nascente");
            spring.Surface(radius * (s.dug ? 0.98f : 1.02f), 0f, new Color(0.08f, GlBallR, 0.5f, 0.42f), new Color(0.55f, 0.92f, 1f, 0.26f), 0f);
            spring.Heavy(0.5f, 0.35f);
            // The stream ribbon follows s.upper, with widths derived from s.width; for width 10
            // the first width is 2.7 and the second 6.
            FallRibbon(w, "RiachoDaNascente", s.upper, s.width * 0.22f + 0.5f, s.width * 0.6f, -0.05f, true, NormDmg, 4.5f, 0.2f, RiftClose, true, false, deco, rng);
        }

        private void BuildFallMouth(Waterfall w, WorldGen.FallSite s, System.Random rng)
        {
            // Falls back to world +Z when the site direction is nearly zero, so LookRotation below
            // always gets a usable vector.
            Vector2 flat = s.dir.sqrMagnitude > 0.0001f ? s.dir.normalized : Vector2.up;
            Vector3 forward = new Vector3(flat.x, 0f, flat.y);
            // Mathf.Clamp would pass NaN through, so NaN is first replaced with 1. halfW stays
            // within 0.6 to 4: srcR 5 gives 4 and srcR 0.3 gives 0.6.
            float halfW = Mathf.Clamp(float.IsNaN(s.srcR) ? 1f : s.srcR, 0.6f, 4f);
            float halfH = Mathf.Clamp(float.IsNaN(s.srcH) ? 1f : s.srcH, 1f, 4f);
            // Every mouth box is in the local space of this transform: x runs across the opening,
            // y up, and +z along the flow direction, with the origin at the source point and
            // height.
            Transform mouth = new GameObject("Fenda").transform;
            mouth.SetParent(w.go.transform, false);
            mouth.position = new Vector3(s.src.x, s.srcY, s.src.y);
            mouth.rotation = Quaternion.LookRotation(forward, Vector3.up);
            List<WorldGen.Box> boxes = new List<WorldGen.Box>();
            Color rock, rockAlt, moss;
            FallRockCols(s.src, out rock, out rockAlt, out moss);
            Color dark = C("");
            Color frame = C("");
            Color lip = C("3d4440");
            Color drip = WfA(moss, 0.4f);
            // When the source lies above the lip, an extra rock mass and ledge are added behind
            // and above the opening further down.
            bool raised = s.srcY > s.lipY;

            // Dark back panel 1.6 behind the opening, with two side frames and a top frame in
            // front of it, then the lip slab and a moss strip below.
            WfBox(boxes, new Vector3(0f, 0f, -1.6f), new Vector3(halfW * 2f, halfH * 2f, RippleSpeed), dark, false);
            WfBox(boxes, new Vector3(-halfW + 0.12f, 0f, NarrIn), new Vector3(0.24f, halfH * 2f, 0.5f), frame, false);
            WfBox(boxes, new Vector3(halfW - 0.12f, 0f, NarrIn), new Vector3(0.24f, halfH * 2f, 0.5f), frame, false);
            WfBox(boxes, new Vector3(0f, halfH - 0.12f, NarrIn), new Vector3(halfW * 2f, 0.24f, 0.5f), frame, false);
            WfBox(boxes, new Vector3(0f, -halfH - NarrIn, 0f), new Vector3(halfW * 2f + 0.6f, NormDmg, 2f), lip, false);
            WfBox(boxes, new Vector3(0f, -halfH + 0.12f, 0.95f), new Vector3(halfW * 2f + 0.4f, 0.1f, 0.12f), moss, false);

            // Rock blocks across the top of the mouth.
            float x0 = -halfW - 1.4f;
            for (int n = 0; x0 < halfW + 1.4f && n < 16; n++)
            {
                float step = WfR(rng, 0.8f, 1.5f);
                float x1 = Mathf.Min(halfW + 1.4f, x0 + step);
                float height = WfR(rng, 0.8f, 1.6f);
                float depth = WfR(rng, 0.8f, 1.4f);
                // With centre z (−3.6 + depth) / 2 and size depth + 3.6, every block runs from z =
                // −3.6 to z = depth, so all backs line up behind the opening.
                Vector3 centre = new Vector3((x0 + x1) * 0.5f, halfH + height * 0.5f, (-3.6f + depth) * 0.5f);
                WfBox(boxes, centre, new Vector3(x1 - x0, height, depth + 3.6f), rng.NextDouble() < 0.5 ? rock : rockAlt, false);
                WfBox(boxes, new Vector3(centre.x, halfH + height + 0.07f, depth * 0.5f - 0.2f), new Vector3(x1 - x0, 0.14f, depth + 0.4f), moss, false);
                // About 60% of blocks get a drip hanging below the top edge at a random x within
                // the block.
                if (rng.NextDouble() < 0.6)
                {
                    float len = WfR(rng, 0.4f, 1.2f);
                    WfBox(boxes, new Vector3(WfR(rng, x0, x1), halfH - len * 0.5f, depth - 0.08f), new Vector3(0.12f, len, 0.12f), drip, false);
                }

                x0 = x1;
            }

            // Rock columns on both sides.
            for (int side = -1; side <= 1; side += 2)
            {
                // Each side column is stacked bottom to top from 0.9 below the opening to its top
                // edge, with the top segment clipped at halfH and at most 16 segments per side.
                // The depth trick matches the top blocks, spanning z −3.6 to depth.
                float y0 = -halfH - 0.9f;
                for (int n = 0; y0 < halfH && n < 16; n++)
                {
                    float y1 = Mathf.Min(halfH, y0 + WfR(rng, 0.9f, StageH));
                    float wide = WfR(rng, 0.9f, 1.6f);
                    float depth = WfR(rng, RollTime, 1.3f);
                    WfBox(boxes, new Vector3(side * (halfW + wide * 0.5f), (y0 + y1) * 0.5f, (-3.6f + depth) * 0.5f), new Vector3(wide, y1 - y0, depth + 3.6f), rng.NextDouble() < 0.5 ? rock : rockAlt, false);
                    if (rng.NextDouble() < 0.5)
                    {
                        WfBox(boxes, new Vector3(side * (halfW + wide * 0.5f), y1 + 0.06f, depth * 0.5f), new Vector3(wide * 0.8f, 0.12f, depth * 0.8f), moss, false);
                    }

                    if (rng.NextDouble() < 0.35)
                    {
                        float len = WfR(rng, NarrOut, 0.9f);
                        WfBox(boxes, new Vector3(side * (halfW + 0.15f), y1 - len * 0.5f, depth - 0.06f), new Vector3(0.1f, len, 0.1f), drip, false);
                    }

                    y0 = y1;
                }
            }

            // Sites marked crack get two or three hangers, others four to seven.
            int hangers = s.crack ? 2 + rng.Next(2) : 4 + rng.Next(4);
            for (int n = 0; n < hangers; n++)
            {
                // The hanger length is capped at 0.4 × halfH when that is below 0.9, so a halfH of
                // 1 gives at most 0.4.
                float len = WfR(rng, NarrOut, Mathf.Min(0.9f, halfH * 0.4f));
                float thick = WfR(rng, 0.14f, 0.28f);
                float x = WfR(rng, -halfW + 0.15f, halfW - 0.15f);
                float z = WfR(rng, 0.35f, 0.75f);
                WfBox(boxes, new Vector3(x, halfH - len * 0.5f, z), new Vector3(thick, len, thick), rockAlt, false);
                // A smaller tip piece sits 0.08 below each hanger's end.
                WfBox(boxes, new Vector3(x, halfH - len - 0.08f, z), new Vector3(thick * NarrIn, 0.16f, thick * NarrIn), rock, false);
            }

            // Six loose boulders, each placed on a randomly chosen side at least 1.2 beyond the
            // opening's edge.
            for (int n = 0; n < 6; n++)
            {
                float size = WfR(rng, 0.6f, 1.3f);
                float x = (rng.NextDouble() < 0.5 ? -1f : 1f) * WfR(rng, halfW + 1.2f, halfW + GainLife);
                WfBox(boxes, new Vector3(x, WfR(rng, -halfH - 1f, halfH + 1.2f), WfR(rng, -0.6f, 0.4f)), new Vector3(size, size * WfR(rng, 0.6f, 1f), size), n % 2 == 0 ? rock : rockAlt, false);
            }

            // Four small pads in front of the face, the first two on the left side and the other
            // two on the right.
            for (int n = 0; n < 4; n++)
            {
                float x = (n < 2 ? -1f : 1f) * WfR(rng, halfW + 0.4f, halfW + 1.4f);
                WfBox(boxes, new Vector3(x, WfR(rng, -halfH, halfH), 1.25f), new Vector3(0.5f, 0.08f, 0.4f), WfA(C(""), 0.38f), false);
            }

            if (raised)
            {
                WfBox(boxes, new Vector3(0f, 0.4f, -2.6f), new Vector3(halfW * 2f + 3f, halfH * 2f + RuneTrigger, 3.2f), rock, false);
                WfBox(boxes, new Vector3(0.4f, halfH + 1.6f, GalHBx1), new Vector3(halfW * 2f + 1.6f, 0.9f, 2.4f), rockAlt, false);
                WfBox(boxes, new Vector3(0.4f, halfH + 2.1f, GalHBx1), new Vector3(halfW * 2f + 1.2f, 0.14f, 2f), moss, false);
            }

            // All collected boxes become one mesh under the mouth transform.
            FallDecoMesh(mouth, "Boca", boxes);

            // Both particle systems start 0.2 above the jet point and are parented to the
            // waterfall object, not the mouth transform, so their rotation is set here.
            Vector3 jetAt = new Vector3(s.jet.x, s.jetY + 0.2f, s.jet.y);
            ParticleSystem mist = FallPs(w.go.transform, "NevoaDaBoca", jetAt, fallMistMat);
            mist.transform.rotation = Quaternion.LookRotation(forward);
            ParticleSystem.MainModule mistMain = mist.main;
            // Slow, large, faintly upward-drifting mist whose size scales with the opening: halfW
            // 2 gives start sizes from 0.6 + 2·NarrOut up to 2.4.
            mistMain.maxParticles = AscMax;
            mistMain.startLifetime = new ParticleSystem.MinMaxCurve(1.6f, GainLife);
            mistMain.startSpeed = new ParticleSystem.MinMaxCurve(0.4f, 1.2f);
            mistMain.startSize = new ParticleSystem.MinMaxCurve(0.6f + halfW * NarrOut, 1.2f + halfW * 0.6f);
            mistMain.startColor = new Color(1f, 1f, 1f, 0.2f);
            mistMain.startRotation = new ParticleSystem.MinMaxCurve(0f, 6.2831855f);
            mistMain.gravityModifier = -0.03f;
            ParticleSystem.ShapeModule mistShape = mist.shape;
            mistShape.shapeType = ParticleSystemShapeType.Box;
            mistShape.scale = new Vector3(halfW * 1.6f, 0.4f, 0.4f);
            ParticleSystem.ColorOverLifetimeModule mistColor = mist.colorOverLifetime;
            mistColor.enabled = true;
            mistColor.color = new ParticleSystem.MinMaxGradient(FallFadeGrad(0f, 0.35f, NarrOut));
            ParticleSystem.SizeOverLifetimeModule mistSize = mist.sizeOverLifetime;
            mistSize.enabled = true;
            // Particles grow over their lifetime from 0.6 to 1.6 times the start size, eased at
            // both ends.
            mistSize.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 0.6f, 1f, 1.6f));
            FallAddFx(w, mist, 4f + halfW * 2f, 340f);

            ParticleSystem spray = FallPs(w.go.transform, "BorrifoDaBoca", jetAt, fallJetMat);
            // The spray is aimed along the flow and tipped downward by AltarStepRise, and falls
            // with full gravity.
            spray.transform.rotation = Quaternion.LookRotation(forward + Vector3.down * AltarStepRise);
            ParticleSystem.MainModule sprayMain = spray.main;
            sprayMain.maxParticles = WaveN;
            sprayMain.startLifetime = new ParticleSystem.MinMaxCurve(0.4f, 0.9f);
            sprayMain.startSpeed = new ParticleSystem.MinMaxCurve(2f, 4.2f);
            sprayMain.startSize = new ParticleSystem.MinMaxCurve(0.06f, 0.16f);
            sprayMain.gravityModifier = 1f;
            sprayMain.startColor = new Color(1f, 1f, 1f, 0.8f);
            ParticleSystem.ShapeModule sprayShape = spray.shape;
            sprayShape.shapeType = ParticleSystemShapeType.Cone;
            sprayShape.angle = 22f;
            sprayShape.radius = halfW * 0.6f;
            ParticleSystem.ColorOverLifetimeModule sprayColor = spray.colorOverLifetime;
            sprayColor.enabled = true;
            sprayColor.color = new ParticleSystem.MinMaxGradient(FallFadeGrad(0.9f, 0.6f, 0.5f));
            ParticleSystemRenderer sprayRenderer = spray.GetComponent<ParticleSystemRenderer>();
            // Stretched rendering draws the droplets as streaks along their velocity.
            sprayRenderer.renderMode = ParticleSystemRenderMode.Stretch;
            sprayRenderer.velocityScale = 0.05f;
            sprayRenderer.lengthScale = 1.5f;
            // The numeric argument grows with the opening, for example 24 when halfW is 2.
            FallAddFx(w, spray, 12f + halfW * 6f, FallFxR);
        }

        private void BuildFallBasin(Waterfall w, WorldGen.FallSite s, float waterY, Vector2 outD, List<WorldGen.Box> deco, System.Random rng)
        {
            Vector2 pool = s.pool;
            float radius = s.poolR;
            // For dug sites the rim and floor heights come from the site; otherwise both are the
            // terrain height at the pool centre, so the floor is flat with the rim.
            float rimY = s.dug ? s.poolY : FallG(pool);
            float floorY = s.dug ? s.poolFloor : rimY;
            Color rock, rockAlt, moss;
            FallRockCols(pool, out rock, out rockAlt, out moss);

            // Rim rocks, leaving the outlet open.
            int rimCount = Mathf.Clamp(Mathf.RoundToInt(radius * 3.2f), 14, IceRaidLevel);
            for (int i = 0; i < rimCount; i++)
            {
                float ang = (float)i / rimCount * Mathf.PI * 2f;
                Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                // Rocks within about 26 degrees of outD are skipped so the outlet stays open.
                if (Vector2.Dot(dir, outD) > 0.9f)
                {
                    continue;
                }

                float dist = radius + 0.2f + WfR(rng, 0f, 0.5f);
                float width = WfR(rng, 0.9f, KPersp);
                float height = WfR(rng, 0.5f, NormDmg) + (s.dug ? 0f : 0.4f);
                Vector2 pos = pool + dir * dist;
                // Dug sites put every rock on the same rim height; otherwise each rock sits on the
                // terrain at its own position.
                float ground = s.dug ? rimY : FallG(pos);
                // As in the pond, each rock runs from ground − 0.4 to ground + height.
                WfBox(deco, new Vector3(pos.x, ground - 0.4f + (height + 0.4f) * 0.5f, pos.y), new Vector3(width, height + 0.4f, width * WfR(rng, RollTime, 1.2f)), i % 3 == 0 ? rockAlt : rock, false);
                if (i % 2 == 0)
                {
                    WfBox(deco, new Vector3(pos.x, ground + height + 0.06f, pos.y), new Vector3(width * 0.8f, 0.12f, width * RollTime), moss, false);
                }
            }

            // Floor rings, darker towards the centre.
            for (int r = 0; r < 3; r++)
            {
                float ringR = radius * (1f - r * 0.28f);
                Color col = r == 0 ? C("") : (r == 1 ? C("15303e") : C("0e2230"));
                WfBox(deco, new Vector3(pool.x, floorY + 0.04f + r * 0.01f, pool.y), new Vector3(ringR * 1.4f, 0.05f, ringR * 1.4f), col, false);
            }

            // Radius 3 gives 5 crystals, radius 10 gives 16, clamped to 14.
            int crystals = Mathf.Clamp(Mathf.RoundToInt(radius * 1.6f), 5, 14);
            for (int i = 0; i < crystals; i++)
            {
                float ang = WfR(rng, 0f, 6.2831855f);
                float dist = WfR(rng, AltarStepRise, 0.6f) * radius;
                // About 35% of crystals use the gold colours. All crystals pass true as the last
                // argument.
                bool gold = rng.NextDouble() < 0.35;
                float height = WfR(rng, 0.35f, 0.8f);
                Vector2 pos = pool + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * dist;
                WfBox(deco, new Vector3(pos.x, floorY + height * 0.5f, pos.y), new Vector3(0.22f, height, 0.22f), gold ? C("ffd060") : C("7fe6ff"), true);
                // Even crystals get a shorter companion beside them.
                if (i % 2 == 0)
                {
                    WfBox(deco, new Vector3(pos.x + 0.2f, floorY + height * NarrOut, pos.y - 0.1f), new Vector3(0.15f, height * 0.6f, 0.15f), gold ? C("ffe9a0") : C(""), true);
                }
            }

            WaterFx water = WaterFx.Create(w.go.transform, new Vector3(pool.x, waterY, pool.y), "Poca");
            water.Surface(radius * (s.dug ? 0.98f : 1f), 0f, new Color(0.06f, 0.32f, 0.55f, 0.55f), new Color(NarrIn, RiftClose, 1f, 0.32f), 0f);
            // Ambient effect over three quarters of the pool radius; the final argument is 6.
            water.Ambient(radius * 0.75f, new Color(RollTime, 0.95f, 1f, 0.5f), 6);
        }

        private void BuildFallRocksInWater(WorldGen.FallSite s, List<WorldGen.Box> deco, System.Random rng)
        {
            // Falls back to +Z when the site direction is nearly zero.
            Vector2 flow = s.dir.sqrMagnitude > 0.0001f ? s.dir.normalized : Vector2.up;
            Color rock, rockAlt, moss;
            FallRockCols(s.pool, out rock, out rockAlt, out moss);
            // Six to nine rocks, spread one per slot around the pool with jitter.
            int count = 6 + rng.Next(4);
            for (int i = 0; i < count; i++)
            {
                float ang = (i + WfR(rng, HomeSeaLevel, NarrOut)) / count * Mathf.PI * 2f;
                Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                // Rocks within about 53 degrees of the upstream direction are skipped, leaving the
                // side the fall comes from clear.
                if (Vector2.Dot(dir, -flow) > 0.6f)
                {
                    continue;
                }

                Vector2 pos = s.pool + dir * (s.poolR * WfR(rng, RiftClose, 1.15f));
                float ground = FallG(pos);
                // Each rock reaches below both its ground and height 1 by 0.5, and rises above
                // both. Ground 0.4 gives a bottom of −0.1 and a top of 1.2 to 1.8; ground 3 gives
                // 0.5 and 3.2 to 3.8.
                float bottom = Mathf.Min(ground, 1f) - 0.5f;
                float top = Mathf.Max(ground, 1f) + WfR(rng, 0.2f, 0.8f);
                float size = WfR(rng, 1f, 2f);
                WfBox(deco, new Vector3(pos.x, (bottom + top) * 0.5f, pos.y), new Vector3(size, top - bottom, size * WfR(rng, RollTime, 1.2f)), i % 2 == 0 ? rock : rockAlt, false);
                // Every third rock gets a moss slab on top.
                if (i % 3 == 0)
                {
                    WfBox(deco, new Vector3(pos.x, top + 0.06f, pos.y), new Vector3(size * RollTime, 0.12f, size * 0.6f), moss, false);
                }
            }
        }

        private void BuildFallMarsh(WorldGen.FallSite s, Vector3 end, List<WorldGen.Box> deco, System.Random rng)
        {
            Vector2 c2 = new Vector2(end.x, end.z);
            // Marsh radius from the stream width, kept within 3 to 6: width 4 gives 3.9, width 0
            // gives 3, width 20 gives 6.
            float R = Mathf.Clamp(s.width * 0.35f + 2.5f, 3f, 6f);
            // Picks a random point in the disc of radius R around c2. The square root spreads
            // points evenly by area instead of crowding the centre, provided the draw in 0 to 1 is
            // uniform.
            Vector2 P()
            {
                float p = WfR(rng, 0f, 6.283f);
                return c2 + new Vector2(Mathf.Cos(p), Mathf.Sin(p)) * (R * Mathf.Sqrt(WfR(rng, 0f, 1f)));
            }

            Color rock, rockAlt, moss;
            FallRockCols(c2, out rock, out rockAlt, out moss);
            string[] mud = new string[] { "3d4a2c", "4a5634", "34402a" };
            // Eight mud patches on the terrain, their colours cycling through the three entries in
            // order.
            for (int i = 0; i < 8; i++)
            {
                Vector2 at = P();
                WfBox(deco, new Vector3(at.x, FallG(at) + 0.04f, at.y), new Vector3(WfR(rng, 1f, 2.4f), 0.06f, WfR(rng, 1f, 2.4f)), C(mud[i % 3]), false);
            }

            for (int i = 0; i < 4; i++)
            {
                Vector2 at = P();
                WfBox(deco, new Vector3(at.x, FallG(at) + 0.08f, at.y), new Vector3(WfR(rng, 0.8f, StageH), 0.04f, WfR(rng, 0.8f, 1.6f)), C(""), false);
            }

            // Four to six reed clumps of three to six reeds each, every one placed at the terrain
            // height of its spot.
            int reedClumps = 4 + rng.Next(3);
            for (int i = 0; i < reedClumps; i++)
            {
                Vector2 at = P();
                FallReeds(deco, rng, at, FallG(at), 3 + rng.Next(4));
            }

            for (int i = 0; i < 4; i++)
            {
                Vector2 at = P();
                float size = WfR(rng, 0.6f, 1f);
                // Four low lumps; the first uses the rock colour, the rest moss.
                WfBox(deco, new Vector3(at.x, FallG(at) + 0.12f, at.y), new Vector3(size, AltarStepRise, size * 0.8f), i == 0 ? rock : moss, false);
            }
        }

        #endregion

        #region waypoint

        /// <summary>
        /// True only when a waypoint exists, it was set on the same sky or ground layer the player
        /// is on now, and the player is not in a dungeon.
        /// </summary>
        private bool WaypointHere
        {
            get
            {
                return hasWaypoint && waypointSky == inSky && !inDungeon;
            }
        }

        private void SetWaypoint(Vector2 xz)
        {
            // Without a player nothing is marked.
            if (player == null)
            {
                return;
            }

            // Marking the same spot again removes the mark.
            if (WaypointHere && new Vector2(waypoint.x - xz.x, waypoint.z - xz.y).magnitude < 8f)
            {
                ClearWaypoint(true);
                return;
            }

            // The height comes from one of three sources: a fixed 170 in the sky, the terrain
            // height but never below 1 when gen exists, or else the player's current height.
            float y = player.transform.position.y;
            if (inSky)
            {
                y = 170f;
            }
            else if (gen != null)
            {
                y = Mathf.Max(gen.Ground(xz.x, xz.y), 1f);
            }

            waypoint = new Vector3(xz.x, y, xz.y);
            hasWaypoint = true;
            // Remembers the layer so WaypointHere can hide the mark after the player changes
            // layer.
            waypointSky = inSky;
            Sfx.Play(Snd.Blink, 0.5f, 1.5f, 0f);
            Toast("Destino marcado", "siga a bandeira dourada  •  botão direito nela de novo tira", WaypointCol);
        }

        private void ClearWaypoint(bool sound = false)
        {
            // Does nothing when no waypoint is set, so the click sound only plays when a mark is
            // actually removed.
            if (!hasWaypoint)
            {
                return;
            }

            // Only the flag is reset; waypoint and waypointSky keep their old values until the
            // next SetWaypoint.
            hasWaypoint = false;
            if (sound)
            {
                Sfx.Play(Snd.Click, 0.5f, 0.9f, 0f);
            }
        }

        #endregion
    }
}
