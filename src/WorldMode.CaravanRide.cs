/*
 * Builds and plays the caravan ride. BuildRidePath fills ridePath with ground points that end at
 * the destination and caches their flat length in ridePathLen. RideMove, a coroutine that runs
 * each frame, eases a distance along that path through RidePathAt, smooths height, pitch, heading
 * and camera, and drives rideCart, the wheel and leg pivots in rideWheels and rideOxLegs (the kind
 * BigWagon collects), the seated player and the walkers spawned by RideWalker. RideClearPath
 * supplies a straight fallback path when no road start is found. ArrivalSwap, ClearRide and
 * FinishArrival tear the ride down, place the player and save opening progress. Gamepad dialog
 * selection and an open-panel flag close the file.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---------- CARAVANA ----------
        // Trilha da caravana: parte do destino, segue a estrada para fora e no fim é
        // invertida, de modo que termina em `end`.
        void BuildRidePath(Vector3 end, Vector3 outward)
        {
            ridePath.Clear();
            // 1. acha o ponto de estrada livre mais perto do destino (preferindo o lado de fora)
            //    e segue por ela passo a passo, escolhendo o vizinho mais à frente e mais no
            //    meio da estrada, sem degraus altos.
            List<Vector3> approach = new List<Vector3>();
            Vector3 cur = end;
            bool found = false;
            float bestSeg = float.MaxValue;
            // Searches rings of radius 2, 4, … up to IceRaidLevel. The `!found` test only stops
            // the outer loop, so every angle of the first ring with a hit is still scored and the
            // best of that ring wins.
            for (int r = 2; r <= IceRaidLevel && !found; r += 2)
            {
                for (int a = 0; a < 24; a++)
                {
                    // The angle is the fraction a/SvmFogCell of a full turn, with a running over
                    // 24 samples.
                    float ang = a / (float)SvmFogCell * Mathf.PI * 2f;
                    Vector3 c = end + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * r;
                    if (!gen.IsRoadAt(c.x, c.z) || !RideFree(RideGround(c), 2f)) continue;
                    // Lower is better: squared distance minus twice the outward component. With a
                    // unit `outward` and r = 2, a point straight outward scores 4 − 4 = 0, while
                    // the opposite point scores 4 + 4 = 8.
                    float s = (c - end).sqrMagnitude - Vector3.Dot(Combat.Flat(c - end), outward) * 2f;
                    if (s < bestSeg) { bestSeg = s; cur = c; found = true; }
                }
            }
            if (found)
            {
                Vector3 fwd = cur;
                // `inward` starts as the flat direction from WorldGen.TreeCircle to the road
                // start. When the two points nearly coincide, the normalize would be unstable, so
                // `outward` is used instead.
                Vector3 inward = Combat.Flat((fwd - WorldGen.TreeCircle));
                inward = inward.sqrMagnitude > 0.01f ? inward.normalized : outward;
                approach.Add(RideGround(fwd));
                float curY = RideGround(fwd).y;
                float s0 = 0f;
                // The road is walked in 2 m steps, capped both by IceRaidLevel steps and by s0 <
                // 56, which is at most 28 steps.
                for (int k = 0; k < IceRaidLevel && s0 < 56f; s0 += 2f, k++)
                {
                    Vector3 best = Vector3.zero; float bestV = -99f;
                    // Eleven candidate headings are tried, from −50° to +50° around the current
                    // heading in 10° steps.
                    for (int t = -5; t <= 5; t++)
                    {
                        Vector3 cand = Quaternion.Euler(0f, t * 10f, 0f) * inward;
                        Vector3 nx = RideGround(fwd + cand * 2f);
                        // A candidate is dropped if it is off the road, rises or falls more than
                        // 0.9 against the current height, or is not free for a 2 m radius.
                        if (!gen.IsRoadAt(nx.x, nx.z) || Mathf.Abs(nx.y - curY) > 0.9f || !RideFree(nx, 2f)) continue;
                        Vector3 perp = Vector3.Cross(Vector3.up, cand);
                        // `w` counts road cells at 1, 2 and 3 m on both sides across the
                        // candidate, so 0–6, and is higher near the middle of a wide road.
                        int w = 0;
                        for (int k2 = 1; k2 <= 3; k2++)
                        {
                            if (gen.IsRoadAt(nx.x + perp.x * k2, nx.z + perp.z * k2)) w++;
                            if (gen.IsRoadAt(nx.x - perp.x * k2, nx.z - perp.z * k2)) w++;
                        }
                        // Keeping the current heading weighs 2, heading outward weighs 0.8, and
                        // road width is weighted by AltarStepRise.
                        float v = Vector3.Dot(cand, inward) * 2f + Vector3.Dot(cand, outward) * 0.8f + w * AltarStepRise;
                        if (v > bestV) { bestV = v; best = cand; }
                    }
                    // When no heading passed the filter, bestV is still the −99 seed and the walk
                    // stops at the last accepted point.
                    if (bestV < -50f) break;
                    // The chosen heading becomes the reference for the next step, so turns
                    // accumulate gradually at up to 50° per step.
                    inward = best; fwd = RideGround(fwd + inward * 2f); curY = fwd.y;
                    approach.Add(fwd);
                }
            }
            // Fewer than 9 points (under about 16 m of road) counts as no usable road, and the
            // straight clear-direction path replaces it.
            if (approach.Count < 9)
            {
            approach.Clear();
            float dist = RideClearPath(end, outward, out Vector3 bd);
            // sem estrada: do destino para fora, na direção mais livre; a ordem é invertida
            // para ficar como a de cima.
            for (float k = dist; k > 0.5f; k -= 2f)
                approach.Add(RideGround(end + bd * k));
            // Points were added far to near, so this reverse puts them near to far like the road
            // walk. The shared reverse below then turns both far to near.
            approach.Reverse();
            }
            // After this, approach runs from the outer end toward the destination, so appending
            // `end` makes it the last point.
            approach.Reverse();

            ridePath.AddRange(approach);
            ridePath.Add(RideGround(end));
            // suaviza (2 passes) e reassenta no chão
            for (int pass = 0; pass < 2; pass++)
                for (int i = 1; i < ridePath.Count - 1; i++)
                    ridePath[i] = RideGround((ridePath[i - 1] + ridePath[i] * 2f + ridePath[i + 1]) * AltarStepRise);

            // The flat length is what RideMove multiplies its eased 0–1 progress by before calling
            // RidePathAt.
            ridePathLen = 0f;
            for (int i = 1; i < ridePath.Count; i++) ridePathLen += Combat.Flat(ridePath[i] - ridePath[i - 1]).magnitude;
        }

        // ponto da trilha a `s` metros do início (no chão) e a direção do trecho
        Vector3 RidePathAt(float s, out Vector3 dir)
        {
            dir = rideDir;
            // Segment lengths are subtracted from s until it falls inside one. With segments of 3
            // and 4 m, s = 5 leaves 2 in the second segment and gives its midpoint.
            for (int i = 1; i < ridePath.Count; i++)
            {
                Vector3 a = ridePath[i - 1], b = ridePath[i];
                float len = Combat.Flat(b - a).magnitude;
                // Zero-length segments are skipped, which keeps the division for `dir` defined.
                if (len < 0.001f) continue;
                // The last segment always answers, and Clamp01 pins any s past the total length
                // (or below zero) to an endpoint.
                if (s <= len || i == ridePath.Count - 1)
                {
                    dir = Combat.Flat(b - a) / len;
                    return RideGround(Vector3.Lerp(a, b, Mathf.Clamp01(s / len)));
                }
                s -= len;
            }
            // Reached only when no segment had length. An empty path falls back to rideTo, and
            // `dir` then stays rideDir.
            return ridePath.Count > 0 ? ridePath[ridePath.Count - 1] : rideTo;
        }

        // carroça grande coberta, sobre 4 rodas, puxada por dois bois.
        static Transform BigWagon(Transform parent, Vector3 worldPos, List<Transform> wheels, List<Transform> legs)
        {
            // Every part is a child of `g`, so moving or rotating g carries the whole wagon, the
            // wheel pivots and the oxen with it.
            Transform g = new GameObject("CarrocaGrandeDaCaravana").transform; g.SetParent(parent, false); g.position = worldPos;
            Color wood = OC("7a5432"), iron = OC("47382a"), plank = OC("9a7048"), cloth = OC("b8a07a"), canvas = OC("c8b896"), spoke = OC("5a3e24");
            VoxelFactory.Cube(g, new Vector3(0f, 1.15f, 0f), new Vector3(GainLife, 0.22f, 5.2f), wood);
            // ripas de ferro na base + laterais e traseira + corrimãos
            for (int k = 0; k < 5; k++) VoxelFactory.Cube(g, new Vector3(0f, 1.27f, -2.2f + k * NormDmg), new Vector3(2.62f, 0.03f, 0.06f), iron);
            VoxelFactory.Cube(g, new Vector3(-1.28f, 1.6f, 0f), new Vector3(0.12f, RollTime, 5.2f), iron);
            VoxelFactory.Cube(g, new Vector3(1.28f, 1.6f, 0f), new Vector3(0.12f, RollTime, 5.2f), iron);
            VoxelFactory.Cube(g, new Vector3(0f, 1.6f, -2.58f), new Vector3(GainLife, RollTime, 0.12f), iron);   // traseira
            VoxelFactory.Cube(g, new Vector3(-1.3f, 1.9f, 0f), new Vector3(0.14f, 0.1f, 5.3f), plank);        // corrimão
            VoxelFactory.Cube(g, new Vector3(1.3f, 1.9f, 0f), new Vector3(0.14f, 0.1f, 5.3f), plank);
            // COBERTURA em arco: 5 arcos de lona, cada um com 9 placas alternando as cores
            for (int t = 0; t < 5; t++)
            {
                // Five canvas hoops are spaced 0.95 m apart along the wagon, starting from
                // GalHBx1.
                float zb = GalHBx1 + t * 0.95f;
                for (int s = -4; s <= 4; s++) // placas do arco
                {
                    // Plate angles run from −1.25 to +1.25 rad. The plates sit on a circle of
                    // radius 1.35 centred at height 2.05 and are rolled by −a so they follow the
                    // curve. The (t + s) parity alternates the two cloth colours in a checker
                    // pattern.
                    float a = s / 4f * 1.25f;
                    Vector3 pos = new Vector3(Mathf.Sin(a) * 1.35f, 2.05f + Mathf.Cos(a) * 1.35f, zb);
                    Vector3 sz = new Vector3(0.48f, 0.42f, 0.98f);
                    VoxelFactory.Cube(g, pos, sz, (t + s) % 2 == 0 ? cloth : canvas).transform.localRotation = Quaternion.Euler(0f, 0f, -a * Mathf.Rad2Deg);
                }
                VoxelFactory.Cube(g, new Vector3(0f, 3.45f, zb - 0.46f), new Vector3(1.9f, 0.08f, 0.08f), iron);  // barra do arco
            }
            VoxelFactory.Cube(g, new Vector3(0f, RuneTrigger, GalHAz0), new Vector3(2.3f, 1.6f, 0.06f), canvas);   // lona de trás
            VoxelFactory.Cube(g, new Vector3(0f, 1.95f, 2.15f), new Vector3(RuneTrigger, 0.16f, 0.6f), plank);
            VoxelFactory.Cube(g, new Vector3(0f, 2.25f, 1.85f), new Vector3(RuneTrigger, 0.5f, 0.1f), iron);
            VoxelFactory.Cube(g, new Vector3(0f, 1.45f, HeroDmg), new Vector3(RuneTrigger, 0.1f, 0.5f), wood);
            VoxelFactory.Cube(g, new Vector3(-0.6f, 1.75f, 1.2f), new Vector3(0.8f, RollTime, 0.8f), OC("8a857a"));   // mercadoria
            VoxelFactory.Cube(g, new Vector3(0.6f, HeroCount, 1.3f), new Vector3(RollTime, 0.5f, 0.6f), OC("b8a07a"));
            // caixas e poste na lateral
            VoxelFactory.Cube(g, new Vector3(1.48f, 1.4f, -1.2f), new Vector3(0.35f, RollTime, RollTime), OC("47382a"));
            VoxelFactory.Cube(g, new Vector3(1.48f, 1.4f, -1.2f), new Vector3(0.37f, 0.08f, 0.72f), spoke);
            VoxelFactory.Cube(g, new Vector3(-1.48f, 1.5f, 0.6f), new Vector3(0.2f, 0.5f, 0.9f), OC("6a5236"));   // lateral da madeira
            VoxelFactory.Cube(g, new Vector3(1.15f, 2.85f, RuneTrigger), new Vector3(0.06f, RollTime, 0.06f), iron);
            VoxelFactory.Cube(g, new Vector3(1.15f, 2.45f, 2.3f), new Vector3(0.22f, NarrOut, 0.22f), OC("7a5432"), true);
            // EIXOS: barras transversais por baixo da carroça ligando as rodas
            VoxelFactory.Cube(g, new Vector3(0f, 0.75f, 1.6f), new Vector3(2.9f, 0.14f, 0.14f), spoke);   // eixo dianteiro
            VoxelFactory.Cube(g, new Vector3(0f, RiftClose, -1.6f), new Vector3(2.9f, 0.14f, 0.14f), spoke);
            // quatro rodas de madeira (pivot gira no eixo X) — roda realista: aros, raios e cubo
            foreach (Vector4 w in new[] { new Vector4(-1.45f, 0.75f, 1.6f, 1.4f), new Vector4(1.45f, 0.75f, 1.6f, 1.4f), new Vector4(-1.45f, RiftClose, -1.6f, KPersp), new Vector4(1.45f, RiftClose, -1.6f, KPersp) })
            {
                // Each wheel is a pivot at its hub, so RideMove can spin it around local X without
                // moving its centre. w.w carries the diameter.
                Transform wh = VoxelFactory.Pivot(g, new Vector3(w.x, w.y, w.z), "Roda");
                float d = w.w;                                   // diâmetro da roda
                VoxelFactory.Cube(wh, Vector3.zero, new Vector3(0.14f, d, 0.16f), iron);       // aro vertical
                VoxelFactory.Cube(wh, Vector3.zero, new Vector3(0.14f, 0.16f, d), iron);       // aro horizontal
                VoxelFactory.Cube(wh, Vector3.zero, new Vector3(0.14f, d * 0.95f, 0.14f), iron).transform.localRotation = Quaternion.Euler(45f, 0f, 0f);
                VoxelFactory.Cube(wh, Vector3.zero, new Vector3(0.14f, d * 0.95f, 0.14f), iron).transform.localRotation = Quaternion.Euler(-45f, 0f, 0f);
                for (int k = 0; k < 8; k++)                       // 8 raios de madeira ligando ao cubo
                {
                    float ang = k / 8f * Mathf.PI * 2f;
                    VoxelFactory.Cube(wh, new Vector3(0f, Mathf.Sin(ang) * d * 0.5f, Mathf.Cos(ang) * d * 0.5f),
                        new Vector3(0.16f, 0.18f, d * 0.42f), wood).transform.localRotation = Quaternion.Euler(-ang * Mathf.Rad2Deg, 0f, 0f);
                }
                VoxelFactory.Cube(wh, Vector3.zero, new Vector3(0.2f, 0.26f, 0.26f), spoke);     // cubo central
                // The lists are optional. With null, the wagon is built with no animated wheels
                // collected.
                wheels?.Add(wh);
            }
            // timão e canga
            VoxelFactory.Cube(g, new Vector3(0f, 0.95f, 4.1f), new Vector3(0.14f, 0.14f, 2.8f), iron);
            VoxelFactory.Cube(g, new Vector3(0f, 1.55f, 5.3f), new Vector3(2.4f, 0.14f, 0.18f), wood);
            // DOIS BOIS, um de cada lado da canga (claro e escuro), pernas em pivô para a passada
            for (int side = -1; side <= 1; side += 2)
            {
                // The oxen are pivots at x = ±0.75. Side −1 gets the lighter hide, and the darker
                // patches are lerped toward black by AltarStepRise.
                Transform cow = VoxelFactory.Pivot(g, new Vector3(side * 0.75f, 0f, SvReach), "Boi");
                Color hide = side < 0 ? OC("b38a5a") : OC("8a6a44"), dark = Color.Lerp(hide, Color.black, AltarStepRise);
                VoxelFactory.Cube(cow, new Vector3(0f, 1.25f, 0f), new Vector3(1f, 0.95f, 2f), hide);
                VoxelFactory.Cube(cow, new Vector3(0f, 1.55f, 0.6f), new Vector3(1.04f, 0.5f, 0.6f), dark);
                VoxelFactory.Cube(cow, new Vector3(0f, 1.35f, 1.25f), new Vector3(0.6f, 0.6f, 0.6f), hide);
                VoxelFactory.Cube(cow, new Vector3(0f, 1.2f, 1.55f), new Vector3(0.44f, 0.32f, 0.2f), OC("3a2a1a"));
                VoxelFactory.Cube(cow, new Vector3(-0.42f, KPersp, 1.2f), new Vector3(NarrOut, 0.1f, 0.1f), OC("e8ddc6"));
                VoxelFactory.Cube(cow, new Vector3(0.42f, KPersp, 1.2f), new Vector3(NarrOut, 0.1f, 0.1f), OC("e8ddc6"));
                VoxelFactory.Cube(cow, new Vector3(0f, 1.55f, -1.05f), new Vector3(0.1f, 0.6f, 0.1f), dark);
                foreach (Vector3 lp in new[] { new Vector3(-0.32f, 0.8f, 0.7f), new Vector3(0.32f, 0.8f, 0.7f), new Vector3(-0.32f, 0.8f, -0.7f), new Vector3(0.32f, 0.8f, -0.7f) })
                {
                    // The leg pivot sits at the hip and the leg cube hangs 0.4 m below it, so
                    // rotating the pivot swings the leg from the top.
                    Transform leg = VoxelFactory.Pivot(cow, lp, "Perna");
                    VoxelFactory.Cube(leg, new Vector3(0f, -0.4f, 0f), new Vector3(0.24f, 0.8f, 0.24f), dark);
                    legs?.Add(leg);
                }
            }
            g.localScale = Vector3.one * 1f;
            return g;
        }

        float RideClearPath(Vector3 end, Vector3 pref, out Vector3 dirOut)
        {
            // If no direction scores above the −1 seed, the preferred direction is returned
            // unchanged.
            dirOut = pref;
            float bestS = -1f;
            const int dirs = 24;
            for (int d = 0; d < dirs; d++)
            {
                float ang = (d / SvmFogCell) * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                float s = 0f;
                float prevH = end.y;
                // Each direction is probed from 3 to 50 m in 1.5 m steps. The probe stops at the
                // first height jump over 0.9 m against the previous probe, or at the first solid
                // collider.
                for (float k = 3f; k <= 50f; k += 1.5f)
                {
                    Vector3 pt = RideGround(end + dir * k);
                    if (Mathf.Abs(pt.y - prevH) > 0.9f) break;
                    prevH = pt.y;
                    bool blocked = false;
                    foreach (Collider c in Physics.OverlapSphere(pt + Vector3.up * 1.6f, 1.9f))
                    {
                        // Triggers and CharacterControllers (moving characters) do not block. Any
                        // other collider in the 1.9 m sphere at chest height does.
                        if (c == null || c is CharacterController || c.isTrigger) continue;
                        blocked = true; break;
                    }
                    if (blocked) break;
                    s = k;
                }
                // Clear length plus a pull toward `pref`. With a unit `pref`, 30 m along it scores
                // 36 and beats 33 m at a right angle, which scores 33.
                float score = s + Vector3.Dot(dir, pref) * 6.0f;
                if (score > bestS) { bestS = score; dirOut = dir; }
            }
            float sFinal = 0f;
            // The chosen direction is measured again for the returned distance. This pass checks
            // colliders only, not height steps.
            for (float k = 3f; k <= 50f; k += 1.5f)
            {
                Vector3 pt = RideGround(end + dirOut * k);
                bool blocked = false;
                foreach (Collider c in Physics.OverlapSphere(pt + Vector3.up * 1.6f, 1.9f))
                {
                    if (c == null || c is CharacterController || c.isTrigger) continue;
                    blocked = true; break;
                }
                if (blocked) break;
                sFinal = k;
            }
            // Two metres of margin are kept from the obstacle, with the result clamped to between
            // FarCell and 46.
            return Mathf.Clamp(sFinal - 2f, FarCell, 46f);
        }

        // esconde os caminhantes que ficam entre a câmera e a jogadora
        void RideHideBlockers()
        {
            if (!CameraRig.Override || player == null) return;
            // The segment runs from the override camera position to the player's chest, 0.9 m
            // above the feet.
            Vector3 a = CameraRig.OvPos, seg = (player.transform.position + Vector3.up * 0.9f) - a;
            foreach (Fighter w in rideWalkers)
            {
                if (w == null || w.model == null) continue;
                Vector3 p = w.transform.position + Vector3.up * 0.9f;
                // `t` is the walker's clamped projection onto that segment, from 0 at the camera
                // to 1 at the player.
                float t = Mathf.Clamp01(Vector3.Dot(p - a, seg) / Mathf.Max(0.01f, seg.sqrMagnitude));
                // Vertical distance is halved, so walkers a little above or below the sight line
                // still count as close to it.
                Vector3 off = p - (a + seg * t); off.y *= 0.5f;
                float dist = off.magnitude;
                // A walker is hidden if it stands near the line before 95% of the way to the
                // player, or within 3 m of the camera.
                bool hide = (t < 0.95f && dist < 1.5f) || (p - a).magnitude < 3f;
                // SetActive is called only when visibility actually changes.
                if (w.model.root.gameObject.activeSelf == hide) w.model.root.gameObject.SetActive(!hide);
            }
        }

        void RideWalker(string name, CharacterLook look, Vector3 at)
        {
            GameObject go = new GameObject("Caravana_" + name);
            go.transform.SetParent(root, true);
            go.transform.position = RideGround(at) + Vector3.up * 0.15f;
            Fighter f = go.AddComponent<Fighter>();
            // Walkers are driven by an OpBrain whose goal and facing RideMove rewrites every
            // frame.
            OpBrain b = new OpBrain { speed = 0.55f, stop = 0.5f };
            f.Init(name, 0, new Color(0.55f, RiftClose, 1f), look, 0, b, false, false);
            Transform ring = f.transform.Find("TeamRing"); if (ring != null) ring.gameObject.SetActive(false);
            // minHp is set to maxHp and the weapon is hidden. The walker is registered both as a
            // fighter and as a ride walker, and its index in rideWalkers later picks its RideSlot.
            f.minHp = f.maxHp; f.facing = rideDir; OpHideWeapon(f, true);
            fighters.Add(f); rideWalkers.Add(f);
        }

        Vector3 RideSlot(int i, Vector3 cart)
        {
            // 0 à frente, 1 ao lado, 2..4 em linha atrás da carroça
            switch (i)
            {
                case 0: return cart + rideDir * 6.4f - RideSide * 2.0f;
                case 1: return cart - RideSide * 2.8f - rideDir * 0.6f;
                default:
                    // Slots 2, 3 and 4 give k = 0, 1 and 2. They stand GalHAx1 + 1.4k behind the
                    // cart at lateral offsets −1.5, 0 and +1.5. Higher indices keep stepping back
                    // and outward.
                    int k = i - 2;                      // 0..2
                    return cart - rideDir * (GalHAx1 + k * 1.4f) + RideSide * ((k - 1) * 1.5f);
            }
        }

        void RidePlacePlayer()
        {
            if (player == null || rideCart == null) return;
            // The seat is a point in cart-local space, so calling this every frame keeps the
            // player on the seat through turns, pitch and sway.
            player.Teleport(rideCart.TransformPoint(new Vector3(0f, 2.05f, 2.05f)));  // sentada em cima da carroça
            player.sitting = true; player.facing = rideDir;
        }

        IEnumerator RideMove()
        {
            while (rideOn && rideCart != null)
            {
                // Frame time is capped at 0.05 s, so a hitch advances the ride by at most one
                // short step.
                float dt = Mathf.Min(Time.deltaTime, 0.05f);
                rideT += dt;
                // The full ride lasts 22.5 s of capped time.
                float raw = Mathf.Clamp01(rideT / 22.5f);
                // acelera, cruza e freia no fim
                float u = raw < 0.12f ? raw * raw / 0.24f
                        : raw > 0.85f ? 1f - (1f - raw) * (1f - raw) / 0.3f
                        : (raw - 0.12f) / 0.73f * 0.865f + 0.06f;
                // The easing is continuous: the quadratic start reaches 0.06 at raw 0.12, the
                // linear middle runs from 0.06 to 0.925 at raw 0.85, and the quadratic end starts
                // at 1 − 0.0225/0.3 = 0.925 and reaches 1 at raw 1.
                u = Mathf.Clamp01(u);
                Vector3 nd; Vector3 target = RidePathAt(u * ridePathLen, out nd);
                // Speed is the flat distance from last frame's base to this frame's target per
                // second. On the first frame rideBase is stale, so the next line zeroes it.
                float spd = Combat.Flat(target - rideBase).magnitude / Mathf.Max(0.0001f, dt);
                if (!rideSmoothInit) spd = 0f;
                // The 1 − exp(−dt·k) blend makes the turn rate independent of frame rate.
                rideDir = Vector3.Slerp(rideDir, nd, 1f - Mathf.Exp(-dt * RuneTrigger)).normalized;  // gira suave
                // altura e inclinação do terreno amortecidas com SmoothDamp
                float targetH, targetP;
                targetH = RideHeightAt(target, rideDir, out targetP);
                // rideSmoothInit is only set at the camera block below, so this snap and that one
                // both run on the same first frame.
                if (!rideSmoothInit) { rideY = targetH; rideYv = 0f; ridePitch = targetP; ridePitchV = 0f; }
                rideY = Mathf.SmoothDamp(rideY, targetH, ref rideYv, 0.5f, 6.0f, dt);
                ridePitch = Mathf.SmoothDamp(ridePitch, targetP, ref ridePitchV, 0.6f, GalHoldZ1, dt);
                rideBase = new Vector3(target.x, rideY, target.z);
                // CÂMERA também com inércia
                if (!rideSmoothInit)
                {
                    rideCam = rideBase; rideCamV = Vector3.zero; rideCamDir = rideDir; rideSmoothInit = true;
                }
                rideCam = Vector3.SmoothDamp(rideCam, rideBase, ref rideCamV, 0.35f, GalHoldZ1, dt);
                rideCamDir = Vector3.Slerp(rideCamDir, rideDir, 1f - Mathf.Exp(-dt * 1.2f)).normalized;
                // balanço sutil proporcional à velocidade
                float bump = Mathf.Sin(rideT * 7.0f) * 0.012f * Mathf.Clamp01(spd);   // oscilação pequena
                rideCart.position = rideBase + Vector3.up * bump;
                rideCart.rotation = Quaternion.LookRotation(rideDir)
                                    * Quaternion.Euler(ridePitch, 0f, Mathf.Sin(rideT * 3.5f) * 0.6f * Mathf.Clamp01(spd));
                float step = Mathf.Sin(rideT * 6.0f) * 22f * Mathf.Clamp01(spd / 2f);   // passada curta
                for (int i = 0; i < rideOxLegs.Count; i++)
                    if (rideOxLegs[i] != null) rideOxLegs[i].localRotation = Quaternion.Euler(i % 2 == 0 ? step : -step, 0f, 0f);
                foreach (Transform wh in rideWheels)     // rodas giram conforme a velocidade
                {
                    if (wh == null) continue;
                    // Spin in degrees is proportional to distance covered this frame, scaled by
                    // TravSpawnMin.
                    wh.Rotate(Vector3.right, spd * dt * TravSpawnMin, Space.Self);
                }
                RidePlacePlayer();            // jogadora acompanha a carroça
                RideHideBlockers();
                for (int i = 0; i < rideWalkers.Count; i++)          // formação, junto
                {
                    Fighter w = rideWalkers[i]; if (w == null) continue;
                    OpBrain b = w.brain as OpBrain; if (b == null) continue;
                    // Goals are placed around the path target, not the damped base, and walkers
                    // slow to 0.4 when the cart is at or below NarrOut speed.
                    b.goal = RideSlot(i, target); b.face = rideDir;
                    b.speed = spd > NarrOut ? 0.55f : 0.4f;
                }
                // The loop ends only when rideOn is cleared or the cart is destroyed. Once u
                // reaches 1 it keeps holding the final path point.
                yield return null;
            }
        }

        // chegada: desfaz a caravana em movimento, monta a fixa e põe a jogadora no chão,
        // virada para a porta.
        void ArrivalSwap()
        {
            // Models hidden by RideHideBlockers are turned back on before the teardown.
            foreach (Fighter w in rideWalkers) { if (w != null && w.model != null) w.model.root.gameObject.SetActive(true); }
            ClearRide(); SetStaticCaravan(true);
            Vector3 spot = SafeSpot(CaravanArrivalSpot());
            Vector3 toIn = Combat.Flat(WorldGen.TreeDoor - spot);
            if (player != null) { player.sitting = false; player.ClearPose(); player.Teleport(spot);
                                  // Facing is only changed when the door is not at the player's
                                  // own spot, which avoids normalizing a near-zero vector.
                                  if (toIn.sqrMagnitude > 0.01f) player.facing = toIn.normalized;
                                  OpHideWeapon(player, !Save.chosenStart); }
        }

        void ClearRide()
        {
            // Clearing rideSmoothInit makes the next RideMove snap its damped state again instead
            // of easing from stale values.
            rideOn = false; rideSmoothInit = false;
            if (rideCart != null) Destroy(rideCart.gameObject);
            rideCart = null; rideWheels.Clear();
            // Walkers are removed from `fighters` before being destroyed, so that list is not left
            // holding them.
            foreach (Fighter w in rideWalkers) { if (w != null) { fighters.Remove(w); Destroy(w.gameObject); } }
            rideWalkers.Clear();
        }

        // fim da chegada: salva o progresso da abertura e libera o jogo
        void FinishArrival(bool skipped)
        {
            // The swap runs first, so the player is already standing at the door spot before stats
            // and equipment are refreshed.
            ArrivalSwap();
            opFade = 0f;
            // Opening flags, the openStep value and the elixir reset are written together and then
            // persisted at once.
            Save.openDone = true; Save.openPlayed = true; Save.openStep = 8; Save.loreSeen = true; elixir = 4; elixirT = 0f; WorldSave.Save();
            KeyboardBrain.Unarmed = !Save.chosenStart;
            if (player != null) { RefreshEquipment(); ApplyStats(true); OpHideWeapon(player, !Save.chosenStart); }
            // 255 is set as a zone value that RefreshMusic sees as a change.
            curZone = (Zone)255; RefreshMusic();      // força a troca para a música do bioma
            if (skipped)
            {
                StartCoroutine(ThalorWelcomeLater(0.8f));
            }
            else
            {
                Fx.Banner("MISSÃO PRINCIPAL", "suba a Himmelstor e fale com a Mensageira Lyra", MainGold, 3f);
            }
        }

        // Lyra puxa conversa pouco depois, se nada estiver aberto e a missão principal
        // ainda não tiver começado.
        IEnumerator LyraAfterWeapon()
        {
            yield return new WaitForSeconds(2.4f);
            // The talk is dropped if a dialog or the starter panel opened during the wait.
            if (player == null || dialog != null || showStarter) yield break;
            if (Save.openPlayed && Save.mainStep == 0) MainQuestTalk(NpcLyra, null);
        }

        int PadDialogStep(Dialog d, int n, int perRow)
        {
            // Selection restarts whenever a different dialog is shown, starting at fKey when it is
            // a valid index and at 0 otherwise.
            if (padDlgFor != d) { padDlgFor = d; padDlgSel = (d.fKey >= 0 && d.fKey < n) ? d.fKey : 0; }
            if (n <= 0) return -1;
            InputUtil.PadUi(out bool up, out bool down, out bool exitPad, out Vector2Int mv);
            // Horizontal moves wrap around. With n = 5 and selection 0, a move of −1 gives (0 − 1
            // + 5) % 5 = 4.
            if (mv.x != 0) padDlgSel = (padDlgSel + mv.x + n) % n;
            if (mv.y != 0 && perRow > 0)
            {
                int same = padDlgSel + mv.y * perRow;
                // Vertical moves jump a whole row, and are ignored if they would leave the list.
                if (same >= 0 && same < n) padDlgSel = same;
            }
            padDlgSel = Mathf.Clamp(padDlgSel, 0, n - 1);
            // Navigation above still runs, but confirm, back and exit are ignored until
            // AltarStepRise seconds after opening, or while openT is negative.
            if (d.openT < 0f || Time.unscaledTime - d.openT < AltarStepRise) return -1;
            if (exitPad)
            {
                dialog = null;
                return -1;
            }
            if (up) return padDlgSel;
            if (down)
            {
                // The back button picks fKey when it is valid. Without one, it picks the only
                // option when there is exactly one and does nothing otherwise.
                if (d.fKey < 0 || d.fKey >= n) return n == 1 ? 0 : -1;
                return d.fKey;
            }
            return -1;
        }

        bool PadDlgMark(Dialog d, int i)
        {
            // Highlights the option only for the dialog being tracked, and only while the gamepad
            // is the active input.
            return padDlgFor == d && i == padDlgSel && InputUtil.PadActive;
        }

        /// <summary>
        /// True when any of these panels or modes is open.
        /// </summary>
        bool PadUiOpen =>
            BigPanel || showMap || showTree || menuOpen || Options.Open || inspect != null ||
            emoteWheel || showKaraRank || showSkipAsk || homeUi != 0 || craftStation >= 0 ||
            buildLot != null || showControls;
    }
}
