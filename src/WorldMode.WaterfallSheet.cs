/*
 * Builds the scene object for one generated fall site from `WorldGen.FallSite`. Stream sites get
 * only a terrain-draped ribbon along the lower path. Other sites get a simulated ballistic jet
 * that becomes a five-column water sheet, plus jet, mist, spray, splash and shimmer particle
 * systems placed around the computed impact point, a foam disc, basin or water rocks, and an
 * outflow brook. `FallRibbon` turns a 2D polyline into a three-column ribbon mesh and scatters
 * rock boxes into the shared `deco` list, which is merged into one "Pedras" mesh just before
 * `FallFinish`. One seeded `System.Random` runs through every helper, so the scatter result
 * depends on the order of the calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Returns the filled `Waterfall` and also stores its root object in `fallBuilding`. Stream
        /// sites return early after the ribbon; the rest of the method only runs for real drops.
        /// </summary>
        private Waterfall BuildFall(WorldGen.FallSite s)
        {
            // Runs before any material field such as `fallMat`, `fallJetMat`, `fallFoamMat`,
            // `fallMistMat` or `fallSparkMat` is read below.
            FallMaterials();
            Waterfall fall = new Waterfall { site = s };
            // A near-zero site direction falls back to `Vector2.up`. `fwd` is that direction on
            // the XZ plane, and `side` is `fwd` turned 90 degrees, used to spread mesh columns
            // across the flow.
            Vector2 dir = s.dir.sqrMagnitude > 0.0001f ? s.dir.normalized : Vector2.up;
            Vector3 fwd = new Vector3(dir.x, 0f, dir.y);
            Vector3 side = new Vector3(-dir.y, 0f, dir.x);
            Vector2 top = s.top;
            // Phase seed wrapped into [0, 97). For top (100, 200): 13.7 + 14.2 = 27.9.
            fall.seed = Mathf.Repeat(s.top.x * 0.137f + s.top.y * 0.071f, 97f);
            // Glow is full inside the elf valley and `NarrOut` elsewhere; the same test is
            // evaluated again for the `elf` flag.
            fall.glow = WorldGen.InElfValley(s.top.x, s.top.y) ? 1f : NarrOut;
            fall.elf = WorldGen.InElfValley(s.top.x, s.top.y);
            fall.go = new GameObject(s.stream ? "Corredeira" : "Cachoeira");
            fallBuilding = fall.go;
            // Parented without keeping world position, and `basePos` is read only after parenting
            // so it reflects the placement under `root`.
            fall.go.transform.SetParent(root, false);
            fall.basePos = fall.go.transform.position;
            List<WorldGen.Box> deco = new List<WorldGen.Box>();
            // Deterministic per site, so the rocks are identical on every rebuild. For top (10,
            // 20): 70*31 + 260 = 2430.
            System.Random rand = new System.Random(Mathf.RoundToInt(s.top.x * 7f) * 31 + Mathf.RoundToInt(s.top.y * 13f));

            // A pond is only built for style 0 with an upper path of at least two points; every
            // other case gets a mouth.
            if (s.style == 0 && s.upper != null && s.upper.Length >= 2)
                BuildFallPond(fall, s, deco, rand);
            else
                BuildFallMouth(fall, s, rand);

            // Corredeira: só a fita do riacho, sem queda
            if (s.stream)
            {
                fall.vol = NarrIn;
                Vector3[] path = null;
                if (s.lower != null && s.lower.Length >= 2)
                    path = FallRibbon(fall, "Corredeira", s.lower, s.width * GlBallR, s.width * 0.22f + 0.5f, 0f, false, GalHoldY, GainLife, 1f, 0.75f, false, !s.reachesWater, deco, rand);
                // With no usable lower path, a single point just above the lip keeps `path`
                // non-empty so the middle-index reads below stay valid.
                if (path == null)
                    path = new[] { new Vector3(top.x, s.lipY + 0.1f, top.y) };
                fall.path = path;
                // The middle sample stands in for both bottom and impact; a 7-point path uses
                // index 3.
                fall.bottom = path[path.Length / 2];
                fall.impact = fall.bottom;
                // Needs at least two points so the last one is a real ribbon end and not the
                // fallback lip point.
                if (!s.reachesWater && path.Length >= 2)
                    BuildFallMarsh(s, path[path.Length - 1], deco, rand);
                FallDecoMesh(fall.go.transform, "Pedras", deco);
                FallFinish(fall);
                return fall;
            }

            // Style 1 is a spout: it starts with an upward kick, has a narrower start width and
            // uses different jet speeds.
            bool spout = s.style == 1;
            // Pools lying in existing water sit at a fixed 1.15. Dug pools sit `NarrOut` below
            // `poolY`; the rest sit `NarrIn` above it.
            float waterY = s.poolInWater ? 1.15f : s.dug ? s.poolY - NarrOut : s.poolY + NarrIn;
            Vector3 poolCenter = new Vector3(s.pool.x, waterY, s.pool.y);
            // Capture radius for the jet. Pools in water use 90% of the pool radius, but never
            // less than 2.5; others use the pool radius widened by `NarrOut`.
            float poolIn = s.poolInWater ? Mathf.Max(2.5f, s.poolR * 0.9f) : s.poolR + NarrOut;

            // A point counts as in the pool inside the capture radius, or, for pools in water,
            // anywhere the stamped terrain is below 1.
            bool InPool(Vector2 p)
            {
                return (p - s.pool).sqrMagnitude < poolIn * poolIn || s.poolInWater && gen.StampedHeight(p.x, p.y) < 1f;
            }

            // Height the falling water must stay above. On land it is the terrain, floored at 1,
            // plus 0.6; in the pool it is just above the water surface.
            float ContactY(Vector2 p)
            {
                if (!InPool(p))
                    return Mathf.Max(gen.StampedHeight(p.x, p.y), 1f) + 0.6f;
                return waterY + 0.05f;
            }

            // Trajetória balística do jato
            List<Vector3> pts = new List<Vector3>();
            // `pts`, `times` and `flows` grow in lockstep; each sheet row reads the same index
            // from all three.
            List<float> times = new List<float>();
            List<float> flows = new List<float>();
            Vector2 jet = s.jet;
            float jetY = s.jetY;
            // Floors the jet speed at 2, which also keeps the negative lead-in times below finite
            // and small.
            float jetV = Mathf.Max(2f, s.jetV);
            if (spout)
            {
                // The lead-in point sits 1.2 behind the lip at a negative time (-1.2/`jetV`), so
                // the sheet starts upstream of the jet point.
                Vector2 back = jet - dir * 1.2f;
                pts.Add(new Vector3(back.x, jetY + 0.05f, back.y));
                times.Add(-1.2f / jetV);
                flows.Add(NarrOut);
            }
            else
            {
                Vector2 back = jet - dir * 1.4f;
                // The non-spout lead-in follows the ground 0.12 above `FallG`, but never drops
                // more than `AltarStepRise` below the jet height. Its flow is 0, so the sheet
                // starts with no flow there.
                pts.Add(new Vector3(back.x, Mathf.Max(FallG(back) + 0.12f, jetY - AltarStepRise), back.y));
                times.Add(-1.4f / jetV);
                flows.Add(0f);
            }
            // The lip itself is time 0 with flow 0.6; every later sample has a positive time.
            pts.Add(new Vector3(jet.x, jetY, jet.y));
            times.Add(0f);
            flows.Add(0.6f);

            float y = jetY;
            float speed = jetV;
            // Only spouts leave the lip with upward velocity; plain falls start level.
            float vy = spout ? 0.6f : 0f;
            float dist = 0f;
            float time = 0f;
            bool landed = false;
            fall.impact = Vector3.zero;
            // Fixed 0.06 time step, capped at 1400 steps (84 time units). Subtracting 0.588 each
            // step equals a gravity of 9.8, the same value used for the particle lifetime below.
            for (int step = 0; step < 1400; step++)
            {
                vy -= 0.588f;
                dist += speed * 0.06f;
                y += vy * 0.06f;
                time += 0.06f;
                Vector2 at = jet + dir * dist;
                float contact = ContactY(at);
                bool sliding = false;
                // Below the contact surface there are two cases. Entering the pool adds a hit
                // point at water level and ends the trace. Touching ground turns the jet into a
                // slide along the surface.
                if (y < contact)
                {
                    if (InPool(at))
                    {
                        Vector3 hit = new Vector3(at.x, waterY, at.y);
                        pts.Add(hit);
                        times.Add(time);
                        flows.Add(1f);
                        // If the water already landed on ground earlier, the first ground impact
                        // is kept rather than replaced by the pool entry.
                        if (landed)
                            break;
                        landed = true;
                        fall.impact = hit;
                        break;
                    }
                    if (!landed)
                    {
                        landed = true;
                        // The first ground contact is recorded 0.4 below the contact height, which
                        // is near the terrain surface.
                        fall.impact = new Vector3(at.x, contact - 0.4f, at.y);
                    }
                    // While sliding, the water is snapped to the surface and its fall speed is
                    // capped at 6. Horizontal speed loses 2% per step but never drops below 3.
                    y = contact;
                    vy = Mathf.Max(vy, -6f);
                    speed = Mathf.Max(3f, speed * 0.98f);
                    sliding = true;
                    // Looks 3 units ahead. If the ground falls less than about 2.025 over that
                    // distance, the slope is treated as flat and the trace ends. For contact 10
                    // and ahead 8.5 the difference is 1.5, so it stops; for ahead 7 the difference
                    // is 3, so it keeps sliding.
                    float ahead = ContactY(jet + dir * (dist + 3f));
                    if (contact - ahead < 2.0249999f)
                    {
                        pts.Add(new Vector3(at.x, y, at.y));
                        times.Add(time);
                        flows.Add(0.5f);
                        break;
                    }
                }
                Vector3 cur = new Vector3(at.x, y, at.y);
                Vector3 delta = cur - pts[pts.Count - 1];
                // A new point is only added after moving more than 2.2 units (the square root of
                // 4.84) from the last one, which keeps the row count low on long drops.
                if (delta.sqrMagnitude > 4.84f)
                {
                    pts.Add(cur);
                    times.Add(time);
                    flows.Add(sliding ? 0.5f : 1f);
                }
                // A floor at `NormDmg` stops the trace if the water never meets ground or pool.
                if (y < NormDmg)
                    break;
            }
            // If nothing was hit, the impact is simply the last kept sample.
            if (!landed)
                fall.impact = pts[pts.Count - 1];
            fall.bottom = poolCenter;
            // Height fallen, floored at 2. For jetY 30 and impact 12 the drop is 18. It drives
            // particle lifetime and `power`.
            float drop = Mathf.Max(2f, jetY - fall.impact.y);
            fall.path = pts.ToArray();

            // Malha da lâmina d'água
            int count = pts.Count;
            // Floored at 0.5 so `progress` never divides by a tiny duration.
            float totalTime = Mathf.Max(0.5f, times[count - 1]);
            List<Vector3> verts = new List<Vector3>(count * 5);
            List<Vector2> uv0 = new List<Vector2>(count * 5);
            List<Vector4> uv1 = new List<Vector4>(count * 5);
            List<Color> cols = new List<Color>(count * 5);
            // Each row has 5 vertices. Between two rows there are 4 quads of 6 indices each.
            List<int> tris = new List<int>((count - 1) * 4 * 6);
            float bulge = Mathf.Clamp(s.width * 0.08f, AltarStepRise, 0.9f);
            float halfW = s.width * 0.62f;
            // A spout starts at its source radius scaled by `RiftClose`, clamped between 0.5 and
            // the full half-width; plain falls start at full width.
            float halfStart = spout ? Mathf.Min(halfW, Mathf.Max(0.5f, s.srcR * RiftClose)) : halfW;
            for (int row = 0; row < count; row++)
            {
                float tm = times[row];
                float progress = Mathf.Clamp01(tm / totalTime);
                // Width widens from the start value over the first 0.9 time units toward `halfW`,
                // which itself grows up to 40% with progress. At tm 0.45 the blend is halfway.
                float half = Mathf.Lerp(halfStart, halfW * (1f + progress * 0.4f), Mathf.Clamp01(tm / 0.9f));
                // Forward arch that peaks at tm 0.45 and is zero at the lip and from tm 0.9
                // onward, since sin(π) is 0. It is scaled by (1 - across²), so only the center
                // bulges out and the edges stay put.
                float bow = tm > 0f ? bulge * Mathf.Sin(Mathf.Clamp01(tm / 0.9f) * 3.1415927f) : 0f;
                // Fades in over the first rows and out over the last three. Row 0 and the last row
                // are fully transparent; with 10 rows, row 8 gets 1/3 and row 1 gets 2/3.
                float alpha = Mathf.Clamp01((count - 1 - row) / 3f) * Mathf.Clamp01(row / 1.5f);
                for (int col = 0; col < 5; col++)
                {
                    // Five columns: `u` runs 0 to 1 and `across` runs -1 to 1, so the middle
                    // column (col 2) is the sheet's center line.
                    float u = col / 4f;
                    float across = (u - 0.5f) * 2f;
                    verts.Add(pts[row] + side * (across * half) + fwd * (bow * (1f - across * across)));
                    uv0.Add(new Vector2(u, tm));
                    // The second UV set carries progress, width/9 and the row's flow value; the
                    // fourth channel is unused here and set to 0.
                    uv1.Add(new Vector4(progress, s.width / 9f, flows[row], 0f));
                    cols.Add(new Color(1f, 1f, 1f, alpha));
                }
                if (row < count - 1)
                {
                    for (int col = 0; col < 4; col++)
                    {
                        // `i1` is the same column one row further, so each quad joins rows `row`
                        // and `row+1` with two triangles of matching winding.
                        int i0 = row * 5 + col;
                        int i1 = i0 + 5;
                        tris.Add(i0);
                        tris.Add(i1);
                        tris.Add(i0 + 1);
                        tris.Add(i0 + 1);
                        tris.Add(i1);
                        tris.Add(i1 + 1);
                    }
                }
            }
            Mesh sheet = new Mesh { name = "cachoeira" };
            sheet.SetVertices(verts);
            sheet.SetUVs(0, uv0);
            sheet.SetUVs(1, uv1);
            sheet.SetColors(cols);
            sheet.SetTriangles(tris, 0);
            sheet.RecalculateNormals();
            sheet.RecalculateBounds();
            // The front and back sheets share one mesh. The back copy is pushed `RollTime` behind
            // along -fwd and 0.15 down to give the sheet depth.
            fall.front = FallSheet(fall.go.transform, "Agua", sheet, Vector3.zero);
            fall.back = FallSheet(fall.go.transform, "AguaFundo", sheet, -fwd * RollTime + Vector3.down * 0.15f);

            // Jato
            ParticleSystem jetPs = FallPs(fall.go.transform, "Jato", new Vector3(jet.x, jetY + 0.1f, jet.y), fallJetMat);
            jetPs.transform.rotation = Quaternion.LookRotation(fwd);
            ParticleSystem.MainModule jetMain = jetPs.main;
            // Free-fall time for the drop: sqrt(2*drop/9.8). A 19.6 drop takes 2. Lifetimes range
            // from `RollTime` times that up to the full time, capped at 4.
            float fallTime = Mathf.Sqrt(2f * drop / 9.8f);
            jetMain.startLifetime = new ParticleSystem.MinMaxCurve(Mathf.Min(fallTime, 4f) * RollTime, Mathf.Min(fallTime, 4f));
            jetMain.startSpeed = spout ? new ParticleSystem.MinMaxCurve(GalHAx1, 6.6f) : new ParticleSystem.MinMaxCurve(3.8f, SvReach);
            jetMain.startSize = new ParticleSystem.MinMaxCurve(0.18f, 0.42f);
            jetMain.gravityModifier = 1f;
            jetMain.maxParticles = EgMaxFruits;
            jetMain.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 1f, 1f, 0.75f));
            ParticleSystem.ShapeModule jetShape = jetPs.shape;
            jetShape.shapeType = ParticleSystemShapeType.Box;
            // Emitter box roughly as wide as the sheet at the lip (1.85 times the starting
            // half-width).
            jetShape.scale = new Vector3(halfStart * 1.85f, NarrOut, 0.4f);
            jetShape.randomDirectionAmount = 0.06f;
            ParticleSystem.ColorOverLifetimeModule jetColor = jetPs.colorOverLifetime;
            jetColor.enabled = true;
            jetColor.color = new ParticleSystem.MinMaxGradient(FallFadeGrad(0.8f, 0.6f, 0.75f));
            ParticleSystemRenderer jetRenderer = jetPs.GetComponent<ParticleSystemRenderer>();
            jetRenderer.renderMode = ParticleSystemRenderMode.Stretch;
            jetRenderer.velocityScale = 0.06f;
            jetRenderer.lengthScale = 2f;
            // The second argument scales with width, clamped between `SvmFogCell` and
            // `TravSpawnMin`.
            FallAddFx(fall, jetPs, Mathf.Clamp(s.width * 8f, SvmFogCell, TravSpawnMin), FallFxR);
            fall.spray = jetPs;

            Vector2 outDir;
            // Outflow direction: the fall direction when there is no lower path, otherwise from
            // the pool center toward the second lower point.
            if (s.lower == null || s.lower.Length < 2)
            {
                outDir = dir;
            }
            else
            {
                Vector2 toLower = s.lower[1] - s.pool;
                outDir = toLower.normalized;
            }
            // Pools in existing water get scattered rocks; land pools get a basin built around the
            // water level and outflow direction.
            if (s.poolInWater)
                BuildFallRocksInWater(s, deco, rand);
            else
                BuildFallBasin(fall, s, waterY, outDir, deco, rand);

            // Espuma
            GameObject foam = new GameObject("Espuma");
            foam.transform.SetParent(fall.go.transform, false);
            // For pools in water the foam sits at the impact point on the water surface and grows
            // with width; otherwise it is centered on the pool with the pool's radius as scale.
            Vector3 foamPos = s.poolInWater ? new Vector3(fall.impact.x, waterY, fall.impact.z) : poolCenter;
            foam.transform.position = foamPos + Vector3.up * 0.05f;
            float foamSize = s.poolInWater ? s.width * 1.6f + 5f : s.poolR;
            foam.transform.localScale = new Vector3(foamSize, 1f, foamSize);
            foam.AddComponent<MeshFilter>().sharedMesh = FallDisc();
            MeshRenderer foamRenderer = foam.AddComponent<MeshRenderer>();
            foamRenderer.sharedMaterial = fallFoamMat;
            foamRenderer.shadowCastingMode = ShadowCastingMode.Off;
            foamRenderer.receiveShadows = false;
            fall.foam = foam.transform;
            fall.foamR = foamRenderer;

            // A ground impact recorded below the water level is lifted to the surface, so every
            // splash effect starts at or above the water.
            Vector3 splashAt = fall.impact.y < waterY ? new Vector3(fall.impact.x, waterY, fall.impact.z) : fall.impact;
            // Strength of the fall in [0, 1]: a 30-unit drop gives 0.5 and anything from 60 up
            // gives 1. It enlarges mist, spray and splash speeds and sizes, and emission.
            float power = Mathf.Clamp01(drop / 60f);

            // Névoa
            ParticleSystem mist = FallPs(fall.go.transform, "Nevoa", splashAt + Vector3.up * 0.5f, fallMistMat);
            ParticleSystem.MainModule mistMain = mist.main;
            mistMain.maxParticles = CorruptActiveCap;
            mistMain.startLifetime = new ParticleSystem.MinMaxCurve(2.4f, 4f);
            mistMain.startSpeed = new ParticleSystem.MinMaxCurve(1.2f, 3.2f + power * 2f);
            mistMain.startSize = new ParticleSystem.MinMaxCurve(s.width * 0.5f + 2f, s.width * 0.9f + 4f + power * 3f);
            mistMain.startColor = new Color(1f, 1f, 1f, 0.24f);
            mistMain.startRotation = new ParticleSystem.MinMaxCurve(0f, 6.2831855f);
            mistMain.gravityModifier = -0.05f;
            ParticleSystem.ShapeModule mistShape = mist.shape;
            mistShape.shapeType = ParticleSystemShapeType.Hemisphere;
            mistShape.radius = s.width * 0.5f + 1f;
            ParticleSystem.RotationOverLifetimeModule mistRot = mist.rotationOverLifetime;
            mistRot.enabled = true;
            mistRot.z = new ParticleSystem.MinMaxCurve(-0.4f, 0.4f);
            ParticleSystem.ColorOverLifetimeModule mistColor = mist.colorOverLifetime;
            mistColor.enabled = true;
            mistColor.color = new ParticleSystem.MinMaxGradient(FallFadeGrad(0f, NarrOut, AltarStepRise));
            ParticleSystem.SizeOverLifetimeModule mistSize = mist.sizeOverLifetime;
            mistSize.enabled = true;
            mistSize.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 0.6f, 1f, KPersp));
            ParticleSystem.VelocityOverLifetimeModule mistVel = mist.velocityOverLifetime;
            mistVel.enabled = true;
            // World-space drift carries mist downstream along `fwd` at 0.6 and upward by
            // `AltarStepRise`.
            mistVel.space = ParticleSystemSimulationSpace.World;
            mistVel.x = new ParticleSystem.MinMaxCurve(fwd.x * 0.6f);
            mistVel.y = new ParticleSystem.MinMaxCurve(AltarStepRise);
            mistVel.z = new ParticleSystem.MinMaxCurve(fwd.z * 0.6f);
            // Emission grows from 12 to 22 with `power`; the range argument is 340.
            FallAddFx(fall, mist, 12f + power * 10f, 340f);
            fall.mist = mist;

            // Borrifos
            ParticleSystem spray = FallPs(fall.go.transform, "Borrifos", splashAt + Vector3.up * 0.2f, fallJetMat);
            ParticleSystem.MainModule sprayMain = spray.main;
            sprayMain.maxParticles = 220;
            sprayMain.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 1.3f);
            sprayMain.startSpeed = new ParticleSystem.MinMaxCurve(2.5f, TrRibWide + power * 3f);
            sprayMain.startSize = new ParticleSystem.MinMaxCurve(NarrOut, 0.9f);
            sprayMain.gravityModifier = NormDmg;
            sprayMain.startColor = new Color(1f, 1f, 1f, 0.75f);
            ParticleSystem.ShapeModule sprayShape = spray.shape;
            sprayShape.shapeType = ParticleSystemShapeType.Hemisphere;
            sprayShape.radius = s.width * NarrIn + 0.8f;
            ParticleSystem.ColorOverLifetimeModule sprayColor = spray.colorOverLifetime;
            sprayColor.enabled = true;
            sprayColor.color = new ParticleSystem.MinMaxGradient(FallFadeGrad(RiftClose, 0.5f, 0.6f));
            ParticleSystem.SizeOverLifetimeModule spraySize = spray.sizeOverLifetime;
            spraySize.enabled = true;
            spraySize.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, RollTime, 1f, 1.5f));
            // Spray emission scales with width, clamped between 26 and `TravSpawnMin`.
            FallAddFx(fall, spray, Mathf.Clamp(s.width * 9f, 26f, TravSpawnMin), FallFxR);
            fall.foamPs = spray;

            // Respingos
            ParticleSystem splash = FallPs(fall.go.transform, "Respingos", splashAt + Vector3.up * NarrOut, fallJetMat);
            ParticleSystem.MainModule splashMain = splash.main;
            splashMain.maxParticles = 160;
            splashMain.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, NormDmg);
            splashMain.startSpeed = new ParticleSystem.MinMaxCurve(4f, 8f + power * 5f);
            splashMain.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.22f);
            splashMain.gravityModifier = 1.4f;
            splashMain.startColor = new Color(1f, 1f, 1f, RiftClose);
            ParticleSystem.ShapeModule splashShape = splash.shape;
            splashShape.shapeType = ParticleSystemShapeType.Cone;
            splashShape.angle = LairRSafe;
            splashShape.radius = s.width * 0.4f + 0.5f;
            // Rotated -90 degrees around X so the cone opens upward from the splash point.
            splash.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
            ParticleSystem.EmissionModule splashEmission = splash.emission;
            // Burst size scales with width and the particle quality setting; the setting counts as
            // at least 0.35. For width 6 at scale 1: 9 particles. The result is clamped between 4
            // and `AscMax`.
            int burstCount = Mathf.Clamp(Mathf.RoundToInt(s.width * 1.5f * Mathf.Max(0.35f, GfxPrefs.ParticleScale)), 4, AscMax);
            // Emits between half and all of `burstCount` at time 0, with cycle count 0 and a 0.35
            // interval, so it keeps repeating. Each burst fires with probability `RollTime`.
            ParticleSystem.Burst burst = new ParticleSystem.Burst(0f, (short)(burstCount / 2), (short)burstCount, 0, 0.35f);
            burst.probability = RollTime;
            splashEmission.SetBursts(new[] { burst });
            ParticleSystem.ColorOverLifetimeModule splashColor = splash.colorOverLifetime;
            splashColor.enabled = true;
            splashColor.color = new ParticleSystem.MinMaxGradient(FallFadeGrad(0.9f, 0.6f, 0.5f));
            ParticleSystemRenderer splashRenderer = splash.GetComponent<ParticleSystemRenderer>();
            splashRenderer.renderMode = ParticleSystemRenderMode.Stretch;
            splashRenderer.velocityScale = 0.05f;
            splashRenderer.lengthScale = 1.6f;
            FallAddFx(fall, splash, Mathf.Clamp(s.width * 4f, 10f, 50f), FallFxR);
            fall.splash = splash;

            // Brilho colorido na névoa
            ParticleSystem shimmer = FallPs(fall.go.transform, "BrilhoNevoa", splashAt + Vector3.up * 1.2f, fallSparkMat);
            ParticleSystem.MainModule shimmerMain = shimmer.main;
            shimmerMain.maxParticles = 50;
            shimmerMain.startLifetime = new ParticleSystem.MinMaxCurve(1.6f, 2.8f);
            shimmerMain.startSpeed = new ParticleSystem.MinMaxCurve(0.4f, 1.4f);
            shimmerMain.startSize = new ParticleSystem.MinMaxCurve(0.18f, 0.42f);
            shimmerMain.gravityModifier = -0.02f;
            shimmerMain.startColor = Color.white;
            ParticleSystem.ShapeModule shimmerShape = shimmer.shape;
            shimmerShape.shapeType = ParticleSystemShapeType.Sphere;
            shimmerShape.radius = s.width * 0.6f + 2f;
            ParticleSystem.ColorOverLifetimeModule shimmerColor = shimmer.colorOverLifetime;
            shimmerColor.enabled = true;
            Gradient rainbow = new Gradient();
            // Five hue keys across the lifetime. Alpha is 0 at both ends, peaks at 0.5 and then
            // eases to 0.35, so the shimmer appears and disappears softly.
            rainbow.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(1f, 0.55f, 0.55f), 0f),
                    new GradientColorKey(new Color(1f, 0.95f, 0.5f), AltarStepRise),
                    new GradientColorKey(new Color(0.55f, 1f, 0.6f), 0.5f),
                    new GradientColorKey(new Color(0.5f, RiftClose, 1f), 0.75f),
                    new GradientColorKey(new Color(0.8f, 0.6f, 1f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(0.5f, NarrOut),
                    new GradientAlphaKey(0.35f, RollTime),
                    new GradientAlphaKey(0f, 1f)
                });
            shimmerColor.color = new ParticleSystem.MinMaxGradient(rainbow);
            FallAddFx(fall, shimmer, 6f + power * 8f, 200f);
            fall.rainbow = shimmer;

            // Riacho que sai do lago
            if (!s.poolInWater && s.lower != null && s.lower.Length >= 2)
            {
                Vector3[] brook = FallRibbon(fall, "RiachoDoLago", s.lower, s.width * NarrOut + 0.6f, s.width * 0.2f + 0.5f, 1.2f, false, 2.4f, StageH, 0.55f, 0.35f, true, !s.reachesWater, deco, rand);
                if (brook != null && !s.reachesWater)
                    BuildFallMarsh(s, brook[brook.Length - 1], deco, rand);
            }
            // Every rock box collected by the pond or mouth, basin or water rocks, ribbons and
            // marsh is merged into a single child mesh here.
            FallDecoMesh(fall.go.transform, "Pedras", deco);
            FallFinish(fall);
            return fall;
        }

        /// <summary>
        /// Creates a child holding the given mesh with `fallMat`. Shadows, light probes and
        /// reflection probes are turned off, and the renderer is returned so callers can keep it.
        /// </summary>
        private Renderer FallSheet(Transform parent, string name, Mesh m, Vector3 offset)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = offset;
            go.AddComponent<MeshFilter>().sharedMesh = m;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = fallMat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            mr.lightProbeUsage = LightProbeUsage.Off;
            mr.reflectionProbeUsage = ReflectionProbeUsage.Off;
            return mr;
        }

        /// <summary>
        /// Returns the terrain-draped center points, or null for fewer than two input points. On
        /// success it adds the new renderer to `w.streams` and appends bank and bed rocks to
        /// `deco`, drawing from `rng`.
        /// </summary>
        private Vector3[] FallRibbon(Waterfall w, string name, Vector2[] pts, float halfA, float halfB, float tau0, bool anchorEnd, float vA, float vB, float rockA, float rockB, bool fadeIn, bool fadeOut, List<WorldGen.Box> deco, System.Random rng)
        {
            int count = pts.Length;
            if (count < 2)
                return null;
            Vector3[] centers = new Vector3[count];
            Vector3[] sides = new Vector3[count];
            float[] halves = new float[count];
            float[] times = new float[count];
            Vector2 fallback = w.site.dir.sqrMagnitude > 0.0001f ? w.site.dir.normalized : Vector2.up;
            for (int i = 0; i < count; i++)
            {
                Vector2 p = pts[i];
                // Central difference inside the path, one-sided at both ends. A degenerate tangent
                // falls back to the site direction.
                Vector2 tangent = pts[Mathf.Min(i + 1, count - 1)] - pts[Mathf.Max(i - 1, 0)];
                tangent = tangent.sqrMagnitude > 0.0001f ? tangent.normalized : fallback;
                Vector2 normal = new Vector2(-tangent.y, tangent.x);
                float u = (float)i / (float)(count - 1);
                // Half-width blends from `halfA` to `halfB` along the path, never below 0.35.
                float half = Mathf.Max(0.35f, Mathf.Lerp(halfA, halfB, u));
                // With fade-out the last three points widen: index count-3 by a factor of
                // 1+`NarrIn`, up to 1+3*`NarrIn` at the final point.
                if (fadeOut && i >= count - 3)
                    half *= 1f + (i - (count - 4)) * NarrIn;
                float ground = FallG(p);
                // The height is the highest of the center, both banks at 80% of the half-width and
                // a point 0.9 behind, so the ribbon stays on top of the surrounding terrain.
                ground = Mathf.Max(ground, Mathf.Max(FallG(p + normal * half * 0.8f), FallG(p - normal * half * 0.8f)));
                ground = Mathf.Max(ground, FallG(p - tangent * 0.9f));
                centers[i] = new Vector3(p.x, ground + 0.1f, p.y);
                sides[i] = new Vector3(normal.x, 0f, normal.y);
                halves[i] = half;
                // Accumulated travel time: segment length divided by a speed blended from `vA` to
                // `vB`, with the speed floored at 0.5.
                if (i > 0)
                    times[i] = times[i - 1] + Vector3.Distance(centers[i], centers[i - 1]) / Mathf.Max(0.5f, Mathf.Lerp(vA, vB, u));
            }
            // With `anchorEnd` the last point gets time `tau0`; otherwise the first point does.
            float timeOffset = anchorEnd ? tau0 - times[count - 1] : tau0;

            List<Vector3> verts = new List<Vector3>(count * 3);
            List<Vector2> uv0 = new List<Vector2>(count * 3);
            List<Vector4> uv1 = new List<Vector4>(count * 3);
            List<Color> cols = new List<Color>(count * 3);
            List<int> tris = new List<int>((count - 1) * 2 * 6);
            for (int row = 0; row < count; row++)
            {
                float u = (float)row / (float)(count - 1);
                float alpha = 1f;
                if (fadeIn)
                    alpha *= Mathf.Clamp01(row / 1.5f);
                if (fadeOut)
                    alpha *= Mathf.Clamp01((count - 1 - row) / 2.5f);
                float rockiness = Mathf.Lerp(rockA, rockB, u);
                for (int col = 0; col < 3; col++)
                {
                    float v = col / 2f;
                    float across = (v - 0.5f) * 2f;
                    // The center column is raised 0.04 so the ribbon has a slight crown.
                    verts.Add(centers[row] + sides[row] * (across * halves[row]) + Vector3.up * (col == 1 ? 0.04f : 0f));
                    uv0.Add(new Vector2(v, times[row] + timeOffset));
                    // Same width/9 slot as the waterfall sheet, with rockiness in the fourth
                    // channel; progress and flow stay 0 for ribbons.
                    uv1.Add(new Vector4(0f, halves[row] * 2f / 9f, 0f, rockiness));
                    cols.Add(new Color(1f, 1f, 1f, alpha));
                }
                if (row < count - 1)
                {
                    for (int col = 0; col < 2; col++)
                    {
                        int i0 = row * 3 + col;
                        int i1 = i0 + 3;
                        tris.Add(i0);
                        tris.Add(i1);
                        tris.Add(i0 + 1);
                        tris.Add(i0 + 1);
                        tris.Add(i1);
                        tris.Add(i1 + 1);
                    }
                }
            }
            Mesh mesh = new Mesh { name = "riacho" };
            mesh.SetVertices(verts);
            mesh.SetUVs(0, uv0);
            mesh.SetUVs(1, uv1);
            mesh.SetColors(cols);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            w.streams.Add(FallSheet(w.go.transform, name, mesh, Vector3.zero));

            // Pedras nas margens e no leito
            Color colDark, colLight, colMoss;
            // Rock colors come from the first point only and are reused along the whole ribbon.
            FallRockCols(pts[0], out colDark, out colLight, out colMoss);
            // Only interior points get rocks. Each has a 55% chance of a bank rock on a random
            // side, placed just beyond the half-width and sitting 0.2 into the ground, with a 40%
            // chance of a moss cap on top.
            for (int i = 1; i < count - 1; i++)
            {
                if (rng.NextDouble() < 0.55)
                {
                    float sign = rng.NextDouble() < 0.5 ? -1f : 1f;
                    float size = WfR(rng, 0.35f, RiftClose);
                    Vector3 at = centers[i] + sides[i] * (sign * (halves[i] + size * 0.4f + WfR(rng, 0f, 0.4f)));
                    float ground = FallG(new Vector2(at.x, at.z));
                    float height = size * WfR(rng, 0.5f, 0.9f) + NarrOut;
                    WfBox(deco, new Vector3(at.x, ground - 0.2f + height * 0.5f, at.z), new Vector3(size, height, size * WfR(rng, RollTime, NormDmg)), rng.NextDouble() < 0.5 ? colDark : colLight, false);
                    if (rng.NextDouble() < 0.4)
                        WfBox(deco, new Vector3(at.x, ground - 0.2f + height + 0.05f, at.z), new Vector3(size * 0.8f, 0.1f, size * RollTime), colMoss, false);
                }
                // Bed rocks only appear where the blended rockiness exceeds 0.5, at a 30% chance,
                // placed within the middle half of the width.
                if (Mathf.Lerp(rockA, rockB, (float)i / (float)(count - 1)) > 0.5f && rng.NextDouble() < 0.3)
                {
                    Vector3 bed = centers[i] + sides[i] * (WfR(rng, -0.5f, 0.5f) * halves[i]);
                    float size = WfR(rng, NarrOut, 0.55f);
                    WfBox(deco, new Vector3(bed.x, bed.y + 0.07f - NarrOut, bed.z), new Vector3(size, 0.6f, size), colLight, false);
                }
            }
            // Callers use these centers as the stream path and take the last one as the marsh
            // position.
            return centers;
        }
    }
}
