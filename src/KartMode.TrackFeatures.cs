/*
 * Projects world positions onto track paths to get a local frame (center, tangent, up, right,
 * lateral offset, height) and classifies the surface under a kart. It also builds track features
 * from the spot definitions: boost pads, ramps, item and repair boxes, speed rings, turn chevrons
 * and gap warnings. Per frame, PoseDyns animates moving pieces, branch gates, decorations, pads
 * and rings, and RingCheck boosts drivers that pass through a ring. Meshes placed with ChunkAt are
 * merged into grid objects only when FlushChunks runs, and that call also empties the grid.
 */
using System;
using UnityEngine;

using Random = UnityEngine.Random;

namespace SelvaNex
{
public partial class KartMode : MonoBehaviour, IHallMode
{
    // ---------------- CURVA NO ESPAÇO ----------------
    bool Project(KPath P, Vector3 pos, ref int hint, out KHit h, bool wide = true)
    {
        // On failure h stays default; a null path or one with fewer than two points has no segment
        // to project onto.
        h = default;
        if (P == null || P.n < 2) return false;
        int N = P.n;
        int best = -1;
        float bd = float.MaxValue;
        float bu = 0f;
        // K is the segment count: a closed path has N segments because the last point links back
        // to point 0, while an open path has N-1.
        int K = P.closed ? N : N - 1;

        // The first pass checks every segment from 6 behind the hint to 22 ahead of it, so hint=10
        // checks segments 4..32.
        int w0 = hint - 6, w1 = hint + 22;
        // The second, coarse pass runs only when wide is set and the first pass found nothing; it
        // checks every third segment of the whole path and relies on the refinement below.
        for (int pass = 0; pass < (wide ? 2 : 1) && best < 0; pass++)
        {
            int a = pass == 0 ? w0 : 0, b = pass == 0 ? w1 : K - 1;
            int step = pass == 0 ? 1 : 3;
            for (int s = a; s <= b; s += step)
            {
                // On a closed path window indices wrap, so with N=100, s=-3 becomes 97; on an open
                // path out-of-range indices are skipped.
                int i = P.closed ? ((s % N) + N) % N : s;
                if (i < 0 || i >= K) continue;
                int j = P.Next(i);
                Vector3 A = P.p[i], B = P.p[j];
                Vector3 e = B - A;
                float q = e.sqrMagnitude;
                // u is the clamped parameter of the nearest point on A→B; a near-zero-length
                // segment uses A itself.
                float u = q > 0.00001f ? Mathf.Clamp01(Vector3.Dot(pos - A, e) / q) : 0f;
                Vector3 d = pos - (A + e * u);
                float vert = Vector3.Dot(d, P.u[i]);
                // A point more than 2 units below the segment, measured along its up, gets vert²·2
                // added, so vert=-4 costs 32 extra and a segment overhead loses to the one the
                // kart is on.
                float sd = d.sqrMagnitude + (vert < -2f ? vert * vert * 2f : 0f);
                if (sd < bd) { bd = sd; best = i; bu = u; }
            }
            // A window match costing more than 45² is dropped so the coarse pass can run; without
            // wide the method then returns false.
            if (pass == 0 && bd > 45f * 45f) best = -1;
        }
        if (best < 0) return false;
        // On an open path best is kept at or below N-2 so that best+1 is a valid point.
        if (best >= 0 && !P.closed) best = Mathf.Clamp(best, 0, N - 2);
        int b4 = best;
        // Checks three segments either side of the match with the same cost, which recovers the
        // segments skipped by the step-3 pass.
        for (int ix = -3; ix <= 3; ix++)
        {
            int i = P.closed ? ((b4 + ix) % N + N) % N : Mathf.Clamp(b4 + ix, 0, N - 2);
            int j = P.Next(i);
            Vector3 A = P.p[i], e = P.p[j] - A;
            float q = e.sqrMagnitude;
            float u = q > 0.00001f ? Mathf.Clamp01(Vector3.Dot(pos - A, e) / q) : 0f;
            Vector3 d = pos - (A + e * u);
            float vert = Vector3.Dot(d, P.u[i]);
            float sd = d.sqrMagnitude + (vert < -2f ? vert * vert * 2f : 0f);
            if (sd < bd) { bd = sd; best = i; bu = u; }
        }
        // hint is written back so the next call starts its window here; one hint per path and per
        // kart keeps the window useful.
        hint = best;

        int k = P.Next(best);
        float u2 = bu;
        h.path = P; h.i = best;
        h.c = Vector3.Lerp(P.p[best], P.p[k], u2);
        // The closing segment of a closed path ends at P.len rather than d[0], so s keeps rising
        // up to len instead of dropping back mid-segment.
        float d1 = (k == 0 && P.closed) ? P.len : P.d[k];
        h.s = Mathf.Lerp(P.d[best], d1, u2);
        h.f = (P.p[k] - P.p[best]).normalized;
        h.up = Vector3.Slerp(P.u[best], P.u[k], u2).normalized;
        h.half = Mathf.Lerp(P.half[best], P.half[k], u2);
        h.sh = Mathf.Lerp(P.sh[best], P.sh[k], u2);
        // Flags and rails come from the nearer end of the segment, and the theme always comes from
        // its start.
        h.fl = u2 < 0.5f ? P.fl[best] : P.fl[k];
        h.rails = u2 < 0.5f ? P.rails[best] : P.rails[k];
        h.th = P.th[best];

        // inclinações dinâmicas (rotação in-plane em torno da tangente)
        for (int q = 0; q < dyns.Count; q++)
        {
            var dn = dyns[q];
            // Each dynamic element on this path whose range holds s may roll up about the tangent
            // by Roll(s, curT) degrees, and several rolls add up.
            if (dn.path != P || !dn.In(h.s)) continue;
            float roll = dn.Roll(h.s, curT);
            if (Mathf.Abs(roll) > 0.01f) h.up = Quaternion.AngleAxis(roll, h.f) * h.up;
        }
        // Removes the part of up along f, because the slerp between two points' ups need not be
        // perpendicular to the chord; rt = up × f is then the right side.
        h.up = (h.up - h.f * Vector3.Dot(h.up, h.f)).normalized;
        h.rt = Vector3.Cross(h.up, h.f).normalized;

        Vector3 rel = pos - h.c;
        // lat is signed with positive toward rt. dist is the square root of the chosen cost, so it
        // includes the below-segment penalty.
        h.lat = Vector3.Dot(rel, h.rt);
        h.h = Vector3.Dot(rel, h.up);
        h.dist = Mathf.Sqrt(bd);
        return true;
    }

    // superfície: 0=vazio 1=dura 2=dentro-da-grama 3=grama lenta 4=trilho
    byte SurfAt(ref KHit h, float t, out float carry)
    {
        // carry stays zero unless a moving floor supplies it.
        carry = 0;
        float a = Mathf.Abs(h.lat);
        // grT is the outer edge of the grass. For half=6 and sh=3 the road band ends at 6.9 and
        // grass runs to 9; with sh≤0.9 both edges are half+0.9 and there is no grass band.
        float grT = h.half + Mathf.Max(0.9f, h.sh);

        // móveis primeiro (plataformas tem prioridade sobre o buraco por baixo)
        for (int q = 0; q < dyns.Count; q++)
        {
            var dn = dyns[q];
            if (dn.path != h.path || !dn.In(h.s)) continue;
            // The first moving element covering s decides the result: a hole gives void and a
            // floor gives hard ground with its carry.
            if (dn.Hole(h.s, h.lat, t)) return 0;
            if (dn.Floor(h.s, h.lat, t, out carry)) return 1;
        }
        // Flag bit 8 makes the whole cross-section void.
        if ((h.fl & 8) != 0) return 0;
        if (a <= h.half + 0.9f)
        {
            // Inside the road band, flag bit 2 gives the rail surface, then bit 1 gives ice over
            // plain road.
            if ((h.fl & 2) != 0) return 4;
            return (h.fl & 1) != 0 ? SurfIce : SurfRoad;
        }
        // The grass band stays ice when bit 1 is set, otherwise it is off-road.
        if (a <= grT) return (h.fl & 1) != 0 ? SurfIce : SurfOff;
        return 0;
    }

    static bool RailAt(ref KHit h, float lat)
    {
        // Positive lat tests rails bit 2 and any other lat tests bit 1, so lat 0 counts as the
        // bit-1 side.
        return lat > 0f ? (h.rails & 2) != 0 : (h.rails & 1) != 0;
    }

    int Stage(float t)
    {
        // Times before the start map to stage 0.
        if (t < 0) return 0;
        // Stage counts whole estimated laps, with the lap estimate floored at 20 and the result
        // kept in 0..9; lapEst=60 and t=130 give 2.
        return Mathf.Clamp(Mathf.FloorToInt(t / Mathf.Max(20f, lapEst)), 0, 9);
    }

    // ---------------- DINÂMICOS / ANIMAÇÕES ----------------
    void PoseDyns(float t, float rt)
    {
        // Dynamic elements are posed with both the race clock t and the render clock rt.
        for (int i = 0; i < dyns.Count; i++) dyns[i].Pose(t, rt);
        // bloqueio de ramo alternativo
        for (int i = 0; i < branches.Count; i++)
        {
            var B = branches[i];
            if (B.gateVis == null) continue;
            // The gate slides along the branch's up at point 1, down to -6 when open and back to 0
            // when closed, at 8 units per unscaled second, so a full move takes 0.75 s.
            bool open = GateOpen(B, t);
            Vector3 p = B.gateVis.localPosition;
            float target = open ? -6f : 0f;
            Vector3 baseP = B.p[1] + B.u[1] * 0.05f;
            // The current offset is read back from the transform, so a gate reversed mid-move
            // carries on from where it is.
            float cur = Vector3.Dot(p - baseP, B.u[1]);
            cur = Mathf.MoveTowards(cur, target, Time.unscaledDeltaTime * 8f);
            B.gateVis.localPosition = baseP + B.u[1] * cur;
        }
        // decorações
        for (int i = 0; i < decoSpin.Count; i++)
            if (decoSpin[i] != null) decoSpin[i].localRotation = Quaternion.Euler(0, rt * 35f + i * 41f, 0);
        // Bobbing decorations hover around their stored base p, with per-entry speed, phase and
        // amplitude.
        for (int i = 0; i < decoBob.Count; i++)
        {
            var b = decoBob[i];
            if (b.t != null) b.t.position = b.p + Vector3.up * (Mathf.Sin(rt * b.speed + b.phase) * b.amp);
        }
        // Box, pad and ring animations run after the dynamics, all on the render clock.
        UpdateBoxAnim(rt);
        UpdateBoostAnim(rt);
        UpdateRingAnim(rt, Time.unscaledDeltaTime);
    }

    // ---------------- BOOSTS / RAMPAS / CAIXAS / ANÉIS ----------------
    void BuildSpots()
    {
        foreach (var sp in spotDefs)
        {
            // A spot with no path goes on the main track; i gives the road half-width at that
            // spot.
            KPath P = sp.path ?? main;
            float s = TD2S(sp.d);
            int i = IndexAt(P, s);
            Vector3 pos = PathPoint(P, s, out Vector3 f, out Vector3 up, out Vector3 rt);
            Quaternion pq = Quaternion.LookRotation(f, up);
            float half = P.half[i];

            // Kinds 0 to 5 are pad, ramp, glide ramp, box row, repair box and speed ring; any
            // other kind adds nothing.
            switch (sp.kind)
            {
                case 0:
                    var bo = new KBoost { path = P, s = s, lat = sp.lat, w = sp.w };
                    // tapete + listras amarelas + paredes laterais
                    var bm = new WorldGen.MB();
                    // The pad mesh is built in its local space, with z along the track and a dark
                    // base 4.7 long under the blue plate.
                    OBox(bm, new Vector3(0, 0.01f, 0), new Vector3(sp.w + 0.5f, 0.04f, 4.7f), Quaternion.identity, new Color(0.08f, 0.1f, 0.18f), false, true);
                    OBox(bm, new Vector3(0, 0.03f, 0), new Vector3(sp.w, 0.05f, 4.2f), Quaternion.identity, new Color(0.15f, 0.55f, 1f), true, true);
                    foreach (float sx in new float[] { -1f, 1f })
                        OBox(bm, new Vector3(sx * (sp.w * 0.5f + 0.12f), 0.08f, 0), new Vector3(0.14f, 0.1f, 4.4f), Quaternion.identity, new Color(0.7f, 0.95f, 1f), true, true);
                    bo.vis = DynObj("Turbo", pos + rt * sp.lat + up * 0.03f, pq, bm, false);
                    var bm2 = new WorldGen.MB();
                    // Three chevron pairs, FallDelay apart, form a separate object so
                    // UpdateBoostAnim can scroll them.
                    for (int k = 0; k < 3; k++)
                    {
                        float zz = -1.3f + k * FallDelay;
                        OBox(bm2, new Vector3(-sp.w * 0.18f, 0.08f, zz), new Vector3(sp.w * 0.42f, 0.05f, 0.35f), Quaternion.Euler(0, -38, 0), new Color(0.8f, 1f, 1f), true, true);
                        OBox(bm2, new Vector3(sp.w * 0.18f, 0.08f, zz), new Vector3(sp.w * 0.42f, 0.05f, 0.35f), Quaternion.Euler(0, 38, 0), new Color(0.8f, 1f, 1f), true, true);
                    }
                    bo.arrows = DynObj("Setas", pos + rt * sp.lat + up * 0.03f, pq, bm2, true);
                    // Parenting with world pose kept makes the arrows' localPosition run along the
                    // pad's own axes.
                    bo.arrows.SetParent(bo.vis, true);
                    boosts.Add(bo);
                    break;
                case 1:
                case 2:
                    bool glide = sp.kind == 2;
                    // The ramp stores a half-width one unit wider than the road at that point.
                    ramps.Add(new KRamp { path = P, s = s, power = sp.power, half = half + 1f, glide = glide });
                    RampVisual(P, s, half, glide);
                    break;
                case 3:
                    // A row has 5 boxes when half > 7, else 4, spread over the road width minus 2;
                    // half=6 gives pitch 2.5 and lats -3.75, -1.25, 1.25 and 3.75.
                    int n = half > 7f ? 5 : 4;
                    float pitch = (half * 2f - 2f) / n;
                    for (int k = 0; k < n; k++)
                    {
                        float lat = (k - (n - 1) * 0.5f) * pitch;
                        // Box ids are insertion indexes into boxes, so they run on across every
                        // row; boxes float FallDelay above the road.
                        var bx = new KBox { path = P, s = s, lat = lat, pos = pos + rt * lat + up * FallDelay, id = boxes.Count };
                        boxes.Add(bx);
                    }
                    break;
                case 4:
                    // Repair ids count separately from box ids, and repair boxes float 1.2 above
                    // the road.
                    var rb = new KBox { path = P, s = s, lat = sp.lat, pos = pos + rt * sp.lat + up * 1.2f, id = repairs.Count };
                    repairs.Add(rb);
                    break;
                case 5:
                    MakeSpeedRing(P, s, sp.lat, sp.power);
                    break;
            }
        }
        // Box visuals are built once, after all spots have been collected.
        BuildBoxVisuals();
    }

    void RampVisual(KPath P, float s, float half, bool glide)
    {
        Vector3 pos = PathPoint(P, s, out Vector3 f, out Vector3 up, out Vector3 rt);
        Quaternion pq = Quaternion.LookRotation(f, up);
        KTheme th = zoneThemes[Mathf.Clamp((int)P.th[IndexAt(P, s)], 0, zoneThemes.Length - 1)];
        // Six slabs from z=-5.5 to -0.5 rise from 0.12 to 0.92 high in alternating road colors and
        // form a stepped wedge.
        for (int k = 0; k < 6; k++)
        {
            float z = -5.5f + k * 1f;
            float hh = 0.12f + k * 0.16f;
            VBox(pos + pq * new Vector3(0, hh * 0.5f, z), new Vector3(half * 2f, hh, 1.02f), pq, k % 2 == 0 ? th.road2 : th.road, false);
        }
        // A glowing lip bar sits at height 1, cyan for glide ramps and in the theme glow
        // otherwise.
        VBox(pos + pq * new Vector3(0, 1f, -0.2f), new Vector3(half * 2f + 0.2f, 0.12f, 0.3f), pq, glide ? new Color(0.6f, 1f, 1f) : th.glow, true);
        // Stripes run every 3 units from 1.5 inside the left edge, so half=6 gives -4.5, -1.5, 1.5
        // and 4.5.
        for (float lx = -half + 1.5f; lx < half; lx += 3f)
            VBox(pos + pq * new Vector3(lx, 0.75f, -2.5f), new Vector3(0.9f, 0.05f, 2.2f), pq * Quaternion.Euler(-9, 0, 0), glide ? new Color(0.7f, 1f, 1f) : th.rune, true);
        // Only glide ramps get the side pillars and fins.
        if (!glide) return;
        // arco de energia nos dois lados
        foreach (float sx in new float[] { -1f, 1f })
        {
            VBox(pos + pq * new Vector3(sx * (half + 1.2f), 3.2f, 0), new Vector3(0.7f, 6.4f, 0.7f), pq, th.rail);
            for (int k = 0; k < 4; k++)
                VBox(pos + pq * new Vector3(sx * (half + 2.2f + k * 0.9f), 5.6f - k * 0.5f, 0), new Vector3(1.1f, 0.3f, 0.12f), pq * Quaternion.Euler(0, 0, -sx * (20f + k * 8f)), new Color(0.8f, 1f, 1f), true);
        }
    }

    void UpdateBoostAnim(float rt)
    {
        for (int i = 0; i < boosts.Count; i++)
        {
            var b = boosts[i];
            if (b.vis == null) continue;
            if (b.arrows != null)
                b.arrows.localPosition = new Vector3(0, 0, Mathf.Repeat(rt * 2.6f + i * 0.4f, FallDelay) - 0.65f);
            // Each frame a pad within 45 units has a 12% chance to emit one mote from a random
            // point on its surface.
            if (Random.value < 0.12f && Near(b.vis.position, 45f))
                Fx.Mote(b.vis.TransformPoint(new Vector3(Random.Range(-b.w * 0.45f, b.w * 0.45f), 0.1f, Random.Range(-2f, 2f))), b.vis.up * Random.Range(2f, 4f) + b.vis.forward * 2f, new Color(0.75f, 0.95f, 1f), new Color(0.2f, 0.5f, 1f, 0), 0.16f, 0.5f, -1f);
        }
    }

    void MakeSpeedRing(KPath P, float s, float lat, float h)
    {
        Vector3 pos = PathPoint(P, s, out Vector3 f, out Vector3 up, out Vector3 rt);
        KTheme th = zoneThemes[Mathf.Clamp((int)P.th[IndexAt(P, s)], 0, zoneThemes.Length - 1)];
        Vector3 p = pos + rt * lat + up * h;
        Quaternion q = Quaternion.LookRotation(f, up);
        // 28 blocks sit every 360/28 degrees; k % 7 makes blocks 0, 7, 14 and 21 gold.
        const int count = 28;
        const float r = SpeedRingR;
        var m = new WorldGen.MB();
        var gold = new Color(1f, 0.8f, 0.3f);
        for (int k = 0; k < count; k++)
        {
            float a = k * 360f / count;
            var ro = Quaternion.Euler(0, 0, a);
            var rot = Quaternion.Euler(0, 0, a);
            OBox(m, ro * Vector3.up * (r + 0.3f), new Vector3(0.85f, 0.45f, 0.55f), rot, k % 7 == 0 ? gold : Jit(th.rail, 0.04f), false, true);
            OBox(m, ro * Vector3.up * (r - 0.02f), new Vector3(0.78f, 0.12f, 0.30f), rot, th.rune, true, true);
        }
        // The ring keeps center c and tangent f for RingCheck; h is the height above the road.
        var ring = new KRing { path = P, s = s, lat = lat, h = h, c = p, f = f };
        ring.vis = DynObj("ArcoVelocidade", p, q, m, false);

        // miolo separado para girar sem precisar duplicar a aura inteira
        var sm = new WorldGen.MB();
        // Six V-shaped bar pairs, 60° apart, sit in a child object so spinning it leaves the outer
        // ring still.
        for (int k = 0; k < 6; k++)
        {
            var ro = Quaternion.Euler(0, 0, k * 60f);
            var rot = Quaternion.Euler(0, 0, k * 60f);
            OBox(sm, ro * Vector3.up * (r - 0.55f), new Vector3(0.9f, 0.16f, 0.16f), rot * Quaternion.Euler(0, 35, 0), Color.Lerp(th.rune, Color.white, 0.4f), true, true);
            OBox(sm, ro * Vector3.up * (r - 0.55f) + Vector3.forward * 0.3f, new Vector3(0.9f, 0.16f, 0.16f), rot * Quaternion.Euler(0, -35, 0), Color.Lerp(th.rune, Color.white, 0.4f), true, true);
        }
        ring.spin = DynObj("Giro", p, q, sm, true);
        // Parenting with world pose kept makes spin's local Z rotation turn about the ring's
        // forward axis.
        ring.spin.SetParent(ring.vis, true);
        speedRings.Add(ring);
    }

    void UpdateRingAnim(float rt, float dt)
    {
        for (int i = 0; i < speedRings.Count; i++)
        {
            var r = speedRings[i];
            if (r.vis == null) continue;
            // flash decays from 1 to 0 in 0.4 s; scale pulses ±4% and grows up to 18% more while
            // flashing.
            r.flash = Mathf.MoveTowards(r.flash, 0f, dt * 2.5f);
            if (r.spin != null) r.spin.localRotation = Quaternion.Euler(0, 0, rt * 120f + i * 30f);
            r.vis.localScale = Vector3.one * (1f + 0.04f * Mathf.Sin(rt * 5f + i) + r.flash * 0.18f);
        }
    }

    // ---------------- RINGS (ritual de velocidade) ----------------
    void RingCheck(Driver d, float t)
    {
        // The test point sits 0.7 up from the kart. A hit needs the point within 2.2 along the
        // ring axis and within 3.1 of it, on the driver's current path only.
        Vector3 o = d.pos + d.up * 0.7f;
        for (int i = 0; i < speedRings.Count; i++)
        {
            var r = speedRings[i];
            if (r.path != d.path) continue;
            Vector3 e = o - r.c;
            float along = Vector3.Dot(e, r.f);
            if (along < -2.2f || along > 2.2f) continue;
            if ((e - r.f * along).sqrMagnitude > 3.1f * 3.1f) continue;
            // Only the last ring is remembered, so the same ring is ignored for 2 s, while a
            // different ring counts at once and resets it.
            if (d.lastRing == i && t - d.ringTime < 2f) continue;   // evita o mesmo anel duas vezes
            d.lastRing = i; d.ringTime = t;
            StartBoost(d, 1.1f, 1.42f);
            // A gliding driver also gets an upward speed of at least 3.
            if (d.gliding && d.vel.y < 3f) d.vel.y = 3f;            // marco do planador
            r.flash = 1f;
            if (Near(r.c, 50f))
            {
                KTheme th = zoneThemes[Mathf.Clamp((int)r.path.th[IndexAt(r.path, r.s)], 0, zoneThemes.Length - 1)];
                Fx.Burst(r.c, th.rune, 18, 9f, 0.15f, 0.45f);
                Fx.Burst(r.c, new Color(1f, 0.85f, 0.4f), 10, 6f, 0.12f, 0.4f);
            }
            // Only the local player gets sounds, camera kick and shake.
            if (d == me)
            {
                Sfx.Play(Snd.Rune, 0.5f, 1.5f); Sfx.Play(Snd.Dash, 0.45f, 1.35f);
                camKick = Mathf.Max(camKick, 1.6f); Fx.Shake(0.08f, 0.1f);
            }
        }
    }

    // ---------------- SETAS GUIA (dobrando e abertura de ponte) ----------------
    void BuildGuides()
    {
        var P = main;
        // Needs eight points because the turn is measured four points either side.
        if (P == null || P.n < 8) return;
        int n = P.n;
        float last = -99f;
        // apenas curvas sustentadas, bem previstas e fora de chicanes ou vazios.
        for (int i = 0; i < n; i++)
        {
            // Points with any of flag bits 4, 8, 32 or 128 set get no chevron.
            if ((P.fl[i] & (32 | 128 | 8 | 4)) != 0) continue;
            // Signs are at least 10 units of distance apart; the -99 start lets the first one
            // through.
            if (P.d[i] - last < 10f) continue;
            // Headings flattened to the ground plane are compared four points behind and ahead,
            // wrapping around the path.
            int i0 = (i - 4 + n) % n, i1 = (i + 4) % n;
            Vector3 f0 = Flat(P.f[i0]), f1 = Flat(P.f[i1]);
            if (f0.sqrMagnitude < 1e-4f || f1.sqrMagnitude < 1e-4f) continue;
            float turn = Vector3.SignedAngle(f0, f1, Vector3.up);
            // The turn must be at least 1.1 degrees per unit of chord, so 40° over 30 units (1.33)
            // qualifies and 30° over 30 (1.0) does not.
            if (Mathf.Abs(turn / Mathf.Max(1f, Vector3.Distance(P.p[i0], P.p[i1]))) < 1.1f) continue;
            // A branch mouth on the -Sign(turn) side, where the sign would stand, cancels the
            // sign.
            if (BranchMouth(P, P.d[i], -Mathf.Sign(turn), true) != null) continue;
            last = P.d[i];
            var th = zoneThemes[Mathf.Clamp((int)P.th[i], 0, zoneThemes.Length - 1)];
            // The sign stands 1.5 beyond the road plus shoulder, on the -Sign(turn) side.
            float half = P.half[i] + Mathf.Max(0.9f, P.sh[i]) + 1.5f;
            Vector3 o = P.p[i] - P.r[i] * (Mathf.Sign(turn) * half);
            ChevronSign(o, P.f[i], P.u[i],
                P.r[i] * Mathf.Sign(turn), th,
                3);
        }
        // trechos contínuos de vazio
        int gs = -1;
        // The scan runs to k == n so a gap reaching the last point is closed at P.len; a gap that
        // wraps past point 0 becomes two calls.
        for (int k = 0; k <= n; k++)
        {
            int i = k % n;
            bool gap = k < n && (P.fl[i] & 8) != 0;
            if (gap && gs < 0) gs = k;
            if (!gap && gs >= 0)
            {
                GapGuides(P, P.d[gs], k >= n ? P.len : P.d[i]);
                gs = -1;
            }
        }
    }

    // há plataformas móveis neste ponto da pista? (gate de sinalização)
    bool PlatsAt(KPath P, float s)
    {
        // True when any platform element on this path covers s.
        for (int i = 0; i < dyns.Count; i++)
            if (dyns[i] is KPlats && dyns[i].path == P && dyns[i].In(s)) return true;
        return false;
    }

    // trecho contínuo [s0,s1] de vazio (chão + grama + trilho): aviso de queda e rings
    void GapGuides(KPath P, float s0, float s1)
    {
        float len = s1 - s0;
        // Gap runs shorter than 3 units get no guides.
        if (len < 3f) return;
        int i0 = IndexAt(P, s0);
        var th = zoneThemes[Mathf.Clamp((int)P.th[i0], 0, zoneThemes.Length - 1)];
        // Platforms are looked for only at the midpoint of the gap.
        bool plats = PlatsAt(P, s0 + len * 0.5f);   // plataforma oscila no meio do trecho

        // placa de aviso antes do vazio, nas bordas do chão
        float sW = s0 - 22f;
        // Warning signs stand 22 units before the gap on both sides, 1.4 beyond road plus
        // shoulder.
        Vector3 w = PathPoint(P, sW, out Vector3 fw, out Vector3 uw, out Vector3 rw);
        int kw = IndexAt(P, sW);
        float half = P.half[kw] + Mathf.Max(0.9f, P.sh[kw]) + 1.4f;
        foreach (float side in new float[] { -1f, 1f })
            GliderSign(w + rw * (side * half), fw, uw, th);

        // setas catadióptricas horizontais ao longo do vazio
        for (float s = s0 - 6f; s < s1 + 4f; s += 11f)
        {
            // Arrows go every 11 units from 6 before the gap to 4 after it, so s0=100 and s1=130
            // give 94, 105, 116 and 127.
            Vector3 pos = PathPoint(P, s, out Vector3 f, out Vector3 up, out Vector3 rt);
            var m = new WorldGen.MB();
            var rc = Color.Lerp(th.rune, Color.white, 0.25f);
            foreach (float side in new float[] { -1f, 1f })
                OBox(m, new Vector3(side * 0.62f, 0, -0.35f), new Vector3(1.5f, 0.3f, 0.34f), Quaternion.Euler(0, side * 40f, 0), rc, true, true);
            // mais alto quando há plataforma suspensa
            float ly = plats ? 5.5f : 4.2f;
            Vector3 pp = pos + up * ly;
            var arr = DynObj("Seta", pp,
                Quaternion.LookRotation(f, up) * Quaternion.Euler(-60, 0, 0), m, true);
            // Each arrow is pitched -60° and bobs through decoBob, with its phase taken from s.
            decoBob.Add(new Bob { t = arr, p = pp, amp = 0.25f, speed = 3f, phase = s * 0.3f });
        }
        // sem plataforma móvel, anéis de velocidade ao longo do vazio
        if (!plats && len > 14f)
        {
            // Gaps longer than 14 units with no platforms get rings 2.6 up on the center line: two
            // at thirds past 45 units (len=60 gives s0+20 and s0+40), else one at the middle.
            int nm = len > 45f ? 2 : 1;
            for (int i = 0; i < nm; i++)
                MakeSpeedRing(P, s0 + len * (i + 1f) / (nm + 1f), 0f, 2.6f);
        }
    }

    void ChevronSign(Vector3 basePos, Vector3 f, Vector3 up, Vector3 turnDir, KTheme z, int count)
    {
        // The board faces -f, toward drivers coming along the track.
        var q = Quaternion.LookRotation(-f, up);
        var red = new Color(0.86f, 0.18f, 0.16f);
        foreach (float side in new float[] { -1f, 1f })
            VBox(basePos + f * (side * 1.6f) + up * 1.1f, new Vector3(0.22f, 2.2f, 0.22f), q, A1(z.rail * 0.7f), false);
        Vector3 face = basePos + up * 2.45f;
        VBox(face, new Vector3(3.8f, 1.3f, 0.18f), q, red);
        VBox(face + up * 0.72f, new Vector3(3.9f, 0.12f, 0.2f), q, z.glow, true);
        // turnSign turns the world direction into the board's local x; each chevron is two white
        // bars at ±42°, and count=3 centers them at -1.05, 0 and 1.05.
        float turnSign = Vector3.Dot(turnDir, q * Vector3.right) > 0f ? 1f : -1f;
        for (int i = 0; i < count; i++)
        {
            float x = (i - (count - 1) * 0.5f) * 1.05f;
            Vector3 p = face - f * 0.12f + q * new Vector3(x, 0f, 0f);
            VBox(p + q * new Vector3(0, 0.22f, 0), new Vector3(0.7f, 0.18f, 0.06f), q * Quaternion.Euler(0, 0, -turnSign * 42f), Color.white, true);
            VBox(p + q * new Vector3(0, -0.22f, 0), new Vector3(0.7f, 0.18f, 0.06f), q * Quaternion.Euler(0, 0, turnSign * 42f), Color.white, true);
        }
    }

    // placa: planador obrigatório, com anel e asas dobradas
    void GliderSign(Vector3 basePos, Vector3 f, Vector3 up, KTheme z)
    {
        // Like the chevrons, this sign faces -f: a post, a yellow diamond on a dark backing, a
        // glider shape and a glowing cap.
        var q = Quaternion.LookRotation(-f, up);
        VBox(basePos + up * 1.4f, new Vector3(0.25f, 2.8f, 0.25f), q, A1(z.rail * 0.7f), false);
        Vector3 ring = basePos + up * 3.3f;
        VBox(ring, new Vector3(2.4f, 2.4f, 0.16f), q * Quaternion.Euler(0, 0, 45), new Color(1f, 0.78f, 0.15f));   // losango amarelo
        VBox(ring, new Vector3(2.6f, 2.6f, 0.1f), q * Quaternion.Euler(0, 0, 45), A1(new Color(0.15f, 0.12f, 0.1f)));
        // planador dobrado no losango (fuselagem + asas em V + profundor)
        Vector3 g = ring - f * 0.12f;
        var bw = new Color(0.12f, 0.1f, 0.12f);
        VBox(g + q * new Vector3(-0.42f, 0.18f, 0), new Vector3(0.95f, 0.16f, 0.05f), q * Quaternion.Euler(0, 0, -18), bw);
        VBox(g + q * new Vector3(0.42f, 0.18f, 0), new Vector3(0.95f, 0.16f, 0.05f), q * Quaternion.Euler(0, 0, 18), bw);
        VBox(g + q * new Vector3(0, -0.15f, 0), new Vector3(0.08f, 0.5f, 0.05f), q, bw);   // quilha
        VBox(g + q * new Vector3(0, -0.48f, 0), new Vector3(0.4f, 0.22f, 0.05f), q, bw);   // profundor
        VBox(ring + up * 1.85f, new Vector3(0.5f, 0.5f, 0.5f), q * Quaternion.Euler(0, 0, 45), z.glow, true);
    }

    // ---------------- LARGADA ----------------
    void UpdateStartLamps(float t)
    {
        // Until the lamps exist only the previous time is kept, so later crossings are still
        // detected.
        if (lampRed[0] == null)
        {
            lampPrevT = t;
            return;
        }
        for (int i = 0; i < 3; i++)
        {
            // Red lamp i lights from -3+i until 0, one more each second; green lamps stay on 0..4
            // and blink after 2.5, on for 60% of each quarter second.
            bool r = t >= -3f + i && t < 0f;
            bool g = t >= 0f && t < 4f;
            SetOn(lampRed[i], r);
            SetOn(lampGreen[i], g && (t > 2.5f ? (Mathf.Repeat(t * 4f, 1f) < 0.6f) : true));
            // A red burst fires only on the frame t crosses that lamp's on time, found by
            // comparing with lampPrevT.
            if (lampPrevT < -3f + i && t >= -3f + i && t < 0f && Near(lampRed[i].position, 90f))
                Fx.Burst(lampRed[i].position, new Color(1f, 0.35f, 0.25f), 10, 4f, 0.12f, 0.35f, 6f);
        }
        // The green burst fires once when t crosses 0, and not when the previous time was -10 or
        // less; shake and kick need a local player and no battle.
        if (lampPrevT < 0f && t >= 0f && lampPrevT > -10f)
        {
            for (int i = 0; i < 3; i++)
                if (Near(lampGreen[i].position, 120f))
                    Fx.Burst(lampGreen[i].position, new Color(0.45f, 1f, 0.55f), 16, 7f, 0.14f, 0.5f, 6f);
            if (me != null && !battle) { Fx.Shake(0.22f, 0.25f); camKick = Mathf.Max(camKick, 0.6f); }
        }
        lampPrevT = t;
    }

    // ---------------- AGRUPAMENTO DO MUNDO ----------------
    WorldGen.MB ChunkAt(Vector3 p)
    {
        // Cells are 40 units on XZ; x goes in the high 32 bits and z, cast to uint so its sign
        // does not spread, in the low bits. (85, -10) gives cells 2 and -1.
        const float C = 40f;
        long key = ((long)Mathf.FloorToInt(p.x / C) << 32) ^ (uint)Mathf.FloorToInt(p.z / C);
        WorldGen.MB m;
        if (!chunks.TryGetValue(key, out m)) chunks[key] = m = new WorldGen.MB();
        return m;
    }
    void FlushChunks()
    {
        int k = 0;
        foreach (var kv in chunks)
        {
            // Empty cells are skipped, so the Bloco_ numbers run only over non-empty cells.
            if (kv.Value.v.Count == 0) continue;
            WorldGen.MakeObject(trackRoot, "Bloco_" + (k++), kv.Value, new WorldGen.MB(), tLit, tGlow, false);
        }
        // Clearing lets the next build start with an empty grid.
        chunks.Clear();
    }

    // ---------------- AUXILIARES ----------------
    static Color A1(Color c) { c.a = 1; return c; }
    Color Jit(Color c, float a = 0.06f)
    {
        // Scales RGB by a factor in [1-a, 1+a] and sets alpha 1; it takes a value from tr, so call
        // order changes later results.
        float j = 1f + ((float)tr.NextDouble() * 2 - 1) * a;
        return new Color(c.r * j, c.g * j, c.b * j, 1);
    }
    float Rnd(float a, float b)
    {
        // Takes one value from the same tr stream as Jit.
        return Mathf.Lerp(a, b, (float)tr.NextDouble());
    }
}
}
