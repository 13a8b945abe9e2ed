/*
 * Runs the per-frame track hazards and race-progress tracking. Falling tiles go through a small
 * state machine: TileTouch arms idle tiles under a runner's feet, UpdateTiles shakes, drops, hides
 * and later restores them, and ResetHazards puts every tile back at once. PadCheck applies bounce
 * and speed pads, and HazardCheck passes the first hazard that hits a runner to HitRunner.
 * UpdateProgress and PointAt convert between positions and distance along the polyline in pts,
 * each keeping an index so the search stays local. The remaining methods look up track name,
 * description, colour and stars by id.
 */
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class RaceMode
    {
        /// <summary>
        /// Returns every tile to idle at its home position, visible and solid, and clears
        /// padBounceT.
        /// </summary>
        void ResetHazards()
        {
            // Tile-sua toda inteira de novo
            foreach (var t in tiles)
            {
                t.state = 0;
                t.trigT = -99f;
                if (t.t != null) { t.t.position = t.home; t.t.gameObject.SetActive(true); }
                if (t.col != null) t.col.enabled = true;
            }
            padBounceT = 0f;
        }
        void TileTouch(Vector3 feet, float t)
        {
            // Arms every idle tile the feet are standing on. The feet must be from 0.25 below to
            // 0.7 above home, and within half + 0.4 on x and z, so half = 1.5 accepts |dx| up to
            // 1.9. There is no break, so feet on a shared border arm both tiles.
            for (int i = 0; i < tiles.Count; i++)
            {
                var tl = tiles[i];
                if (tl.state != 0) continue;
                Vector3 d = feet - tl.home;
                if (d.y < -0.25f || d.y > 0.7f) continue;               // so os pes na superficie
                if (Mathf.Abs(d.x) > tl.half + 0.4f || Mathf.Abs(d.z) > tl.half + 0.4f) continue;
                tl.state = 1; tl.trigT = t;
            }
        }
        void UpdateTiles(float t, float dt)
        {
            for (int i = 0; i < tiles.Count; i++)
            {
                var tl = tiles[i];
                if (tl.state == 0 || tl.t == null) continue;
                // s is the time since the trigger. A trigger time later than t sets the tile back
                // to idle.
                float s = t - tl.trigT;
                if (s < 0) { tl.state = 0; continue; }
                if (tl.state == 1)                  // tremendo
                {
                    float k = 0.06f;
                    // State 1 shakes the tile by up to 0.06 units on x and z for 0.45 seconds.
                    // Adding i to the phase keeps neighbouring tiles out of step.
                    tl.t.position = tl.home + new Vector3(Mathf.Sin(t * 70f + i) * k, 0, Mathf.Cos(t * 63f + i) * k);
                    if (s > 0.45f) tl.state = 2;
                }
                else if (tl.state == 2)             // caindo
                {
                    // State 2 drops the tile 9f² below home, where f is the time since the shake
                    // ended. The collider goes off after 0.08 s, about 0.06 units down, and after
                    // 1.3 s, about 15.2 down, the tile hides in state 3. From the trigger, that
                    // is: fall at 0.45, not solid at 0.53, hidden at 1.75, back at 4.5.
                    float f = s - 0.45f;
                    tl.t.position = tl.home + Vector3.down * (9f * f * f);
                    if (f > 0.08f && tl.col.enabled) tl.col.enabled = false;
                    if (f > 1.3f) { tl.state = 3; tl.t.gameObject.SetActive(false); }
                }
                else if (s > 4.5f)                  // volta
                {
                    // Any later state waits until 4.5 s after the trigger, then restores position,
                    // visibility and collider.
                    tl.state = 0; tl.t.position = tl.home; tl.t.gameObject.SetActive(true); tl.col.enabled = true;
                }
            }
        }
        void PadCheck(Runner r, Vector3 pos)
        {
            // While padCd is positive, no pad acts on this runner.
            if (r.padCd > 0) return;
            for (int i = 0; i < pads.Count; i++)
            {
                var pd = pads[i];
                // pos is taken relative to the pad centre and rotated by pd.inv, so the box test
                // fits rotated pads. Inside means |x| ≤ half.x, |z| ≤ half.z, and y from 0.4 below
                // the centre up to half.y.
                Vector3 l = pd.inv * (pos - pd.c);
                if (Mathf.Abs(l.x) > pd.half.x || Mathf.Abs(l.z) > pd.half.z) continue;
                if (l.y < -0.4f || l.y > pd.half.y) continue;
                if (pd.kind == 0)
                {
                    if (r.vy > 3f) continue;                            // entrando por cima, nao por baixo
                    // A bounce sets vy to power. The speed along dir is raised to at least 9.45 +
                    // 0.3·fwd, and the sideways part is kept. With fwd = 5 the floor is 10.95, so
                    // a runner moving 4 along dir leaves at 10.95, while one moving 12 keeps 12.
                    r.vy = pd.power;
                    float f = Vector3.Dot(r.hv, pd.dir);
                    r.hv = r.hv - pd.dir * f + pd.dir * Mathf.Max(f, 9.45f + pd.fwd * 0.3f);
                    r.grounded = false;
                    r.gCol = null;                                      // sem chao embaixo
                    r.airJumps = 1;                                     // volta o duplo pulo do jogo
                    // The 0.4 cooldown blocks every pad until it runs out. padBounceT and
                    // padBounceIdx record which pad bounced.
                    r.padCd = 0.4f;
                    padBounceT = 0.3f; padBounceIdx = i;
                    // The sound plays only for the local runner me, and the burst only when
                    // Near(pd.c, 40f) holds. Every path returns after the first matching pad.
                    if (r == me) Sfx.Play(Snd.Pluck, 0.7f, 0.8f, 0.06f);
                    if (Near(pd.c, 40f))
                    {
                        Fx.Burst(pd.c + Vector3.up * 0.4f, new Color(1f, 0.6f, 0.85f), 10, 6f, 0.14f, 0.4f, 6f, 0.6f);
                        return;
                    }
                }
                else
                {
                    // speedT is raised to at least 1.3. If the runner moves faster than 1 and not
                    // against dir, it turns halfway toward dir; otherwise it goes straight along
                    // dir. Speed becomes at least FastSpeed, and boost rises by 0.15, capped at 3.
                    r.speedT = Mathf.Max(r.speedT, 1.3f);
                    float m = r.hv.magnitude;
                    Vector3 nd = (m > 1f && Vector3.Dot(r.hv, pd.dir) > 0) ? Vector3.Lerp(r.hv / m, pd.dir, 0.5f).normalized : pd.dir;
                    r.hv = nd * Mathf.Max(m, FastSpeed);
                    r.boost = Mathf.Min(3f, r.boost + 0.15f);
                    r.padCd = 0.25f;
                    if (r == me)
                    {
                        Sfx.Play(Snd.Dash, 0.5f, 1.35f, 0.06f);
                        Fx.SpeedLines(0.8f, new Color(0.5f, 0.9f, 1f));
                    }
                }
                return;
            }
        }
        void HazardCheck(Runner r, Vector3 pos, float t)
        {
            // grade por distancia: as armadilhas sao semeadas pelo mapa (centenas)
            for (int i = 0; i < hazards.Count; i++)
            {
                var h = hazards[i];
                // Hazards farther than reach + 2 are skipped using a squared-distance comparison,
                // with no square root. Only the first hazard that hits is applied.
                if ((h.c - pos).sqrMagnitude > (h.reach + 2f) * (h.reach + 2f)) continue;
                if (h.Hits(pos, t, out var force, out float ground))
                {
                    HitRunner(r, force, ground);
                    return;
                }
            }
        }
        void UpdateProgress(Runner r)
        {
            // zigue-zague: olha o trecho de pista ao redor (nao so um ponto) e
            // pega o SEGMENTO mais proximo, projetado. Assim, no zig-zag, chegar
            // perto da metade da pista conta certo.
            if (ptCount < 2) return;
            Vector3 p = r.Pos;
            // The search covers segments from 4 behind to 14 ahead of the last index. It is
            // clamped so that i + 1 is always a valid point, and if no segment is checked the
            // previous values stay.
            int from = Mathf.Max(0, r.ptIdx - 4);
            int to = Mathf.Min(ptCount - 2, r.ptIdx + 14);
            float best = float.MaxValue;
            int bestIdx = r.ptIdx;
            float prog = r.progress, cy = r.centerY, lat = 0f;
            for (int i = from; i <= to; i++)
            {
                Vector3 a = pts[i].p;
                Vector3 seg = pts[i + 1].p - a;
                float len2 = seg.sqrMagnitude;
                float u = len2 > 0.0001f ? Mathf.Clamp01(Vector3.Dot(p - a, seg) / len2) : 0f;
                Vector3 q = a + seg * u;
                Vector3 off = p - q;
                // Height gaps are scaled by 0.35 before squaring, so they weigh less than sideways
                // gaps when the segment is chosen.
                off.y *= 0.35f;
                float d2 = off.sqrMagnitude;
                if (d2 < best)
                {
                    best = d2;
                    bestIdx = i;
                    // Example: a segment from (0,0,0) at d = 50 to (0,0,10), with the runner at
                    // (2,1,4), gives u = 0.4 and q = (0,0,4). Progress is then 54 and centerY is
                    // 0. side = (1,0,0) gives lateral +2, so positive lateral means right of the
                    // direction of travel.
                    prog = pts[i].d + Mathf.Sqrt(len2) * u;
                    cy = q.y;
                    Vector3 side = new Vector3(seg.z, 0, -seg.x);
                    float sm = side.magnitude;
                    lat = sm > 0.0001f ? Vector3.Dot(p - q, side / sm) : 0f;
                }
            }
            r.ptIdx = bestIdx; r.progress = prog; r.centerY = cy; r.lateral = lat;
        }

        // ponto na pista a dist d, com o sentido (dir) - busca local da ultima posicao
        Vector3 PointAt(float d, out Vector3 dir, ref int hint)
        {
            dir = Vector3.forward;
            if (ptCount < 2) return startPos;
            // Walks forward from hint while the next point is still short of d, then back while
            // the current point is past it. Nearby d values therefore cost only a few steps, and
            // hint is written back for the next call.
            int i = Mathf.Clamp(hint, 0, ptCount - 2);
            while (i < ptCount - 2 && pts[i + 1].d < d) i++;
            while (i > 0 && pts[i].d > d) i--;
            hint = i;
            Vector3 a = pts[i].p, b = pts[i + 1].p;
            float seg = Mathf.Max(0.001f, pts[i + 1].d - pts[i].d);
            dir = b - a;
            if (dir.sqrMagnitude > 1e-6f) dir.Normalize();
            // A d beyond either end clamps to that end point, and fewer than two points yield
            // startPos facing forward. dir is left unnormalised only for a zero-length segment.
            return Vector3.Lerp(a, b, Mathf.Clamp01((d - pts[i].d) / seg));
        }

        /// <summary>
        /// Out-of-range ids are clamped to the first or last name.
        /// </summary>
        static string TrackName(int id) => TrackNames[Mathf.Clamp(id, 0, TrackNames.Length - 1)];
        /// <summary>
        /// Like MakeTheme, these lookups give ids 1 and 0 their own values and treat every other id
        /// as the third track. The star count rises from id 0 to id 1 to the rest.
        /// </summary>
        static string TrackDesc(int id) => id == 1 ? "Escorregadores de areia, pedras rolando e esmagadores das ruínas antigas."
            : id == 0 ? "Árvores gigantes, cogumelos-trampolim e troncos balançando. A mais tranquila."
                      : "Gelo escorregadio, bolas de neve e um escorregador gigante. A mais difícil!";
        static Color TrackColor(int id) => id == 1 ? new Color(1f, 0.8f, 0.4f) : id == 0 ? new Color(0.5f, 1f, 0.55f) : new Color(0.6f, 0.85f, 1f);
        static string TrackStars(int id) => id == 1 ? "★★" : id == 0 ? "★" : "★★★";
    }
}
