/*
 * Draws drifting wind ribbons around the ship the player drives or rides, with more and brighter
 * ribbons at higher speed. SpawnWind fills a free pooled ribbon with a fixed 96-point path
 * relative to windAnchor. Each frame, UpdateWindTrails slides a visible window along that path and
 * resamples it into windBuf for the LineRenderer. The pool is created lazily by InitWindTrails.
 * Spawn timing uses windRibbonT, and windCK holds the shared colour keys.
 */
using Newtonsoft.Json;
using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using IOPath = System.IO.Path;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>风带：驾驶船时在船周围生成的一条飘动线条。</summary>
        class WindRibbon
        {
            public LineRenderer lr;
            /// <summary>
            /// 95 segments; the 94 and 95 limits in UpdateWindTrails depend on this length.
            /// </summary>
            public Vector3[] path = new Vector3[96];                       // 相对 windAnchor 的路径点，间距 ds
            public float ds, head, age, vis, speed, alpha, width;
            public bool on;
            public Gradient grad = new();
            public GradientAlphaKey[] ak = new GradientAlphaKey[4];
        }

        /// <summary>驾驶本地船或搭乘远端船时，按船速在船周围生成并更新风带；船速过低时风带淡出。</summary>
        void UpdateWindTrails(float dt)
        {
            Transform ship = null; float spd = 0f, rMax = CorruptDonutOuter;
            float hls = 4.4f, hws = StageH; bool type1 = false;
            // The local boat takes priority; a sinking or inactive boat counts as no ship.
            if (onBoat && boat != null && boat.gameObject.activeSelf && !boatSinking)
            { ship = boat; spd = Mathf.Abs(boatSpeed); rMax = BoatMax; hls = shipHalfLen; hws = shipHalfW; type1 = CurShipType != 0; }
            else if (Riding && remoteBoats.TryGetValue(rideOwner, out var rb)
                     && rb.t != null && rb.active)
            { ship = rb.t; spd = wakes.TryGetValue(rb.t, out var w) ? w.speed : 0f;
              // Remote speed comes from that transform's wake entry, or 0 if it has none.
              type1 = rb.type != 0; hls = HalfLenOf(rb.type); hws = HalfWOf(rb.type); rMax = type1 ? GlHalf : 46f; }
            // 天空、地牢、潜水中不显示风带
            if (inSky || inDungeon || diving) ship = null;
            // k = (spd - 5) / (rMax * RiftClose - 5), clamped to 0..1.
            float k = ship == null ? 0f : Mathf.Clamp01(Mathf.InverseLerp(5f, rMax * RiftClose, spd));
            // Nothing runs until the first moment a ribbon could appear.
            if (windRibbons == null) { if (k <= 0f) return; InitWindTrails(); }
            // The anchor only follows a live ship, so ribbons left fading after leaving stay where
            // they were.
            if (ship != null) windAnchor = new Vector3(ship.position.x, 1f, ship.position.z);
            int near = 0;
            foreach (var w in windRibbons) if (w.on) near++;
            if (near == 0 && k <= 0f) return;
            // For example, k = 0.5 allows 7 ribbons.
            int cap = Mathf.RoundToInt(14f * k);
            windRibbonT -= dt;
            if (ship != null && k > 0.02f && near < cap && windRibbonT <= 0f)
            {
                // The gap is 0.55 s at k = 0 and 0.12 s at k = 1, jittered by a factor of 0.6 to
                // 1.4.
                windRibbonT = Mathf.Lerp(0.55f, 0.12f, k) * Random.Range(0.6f, 1.4f);
                // At most one spawn per tick, into the first free slot.
                foreach (var w in windRibbons) if (!w.on) { SpawnWind(w, ship, type1, hls, hws, k); break; }
            }
            for (int i = 0; i < windRibbons.Length; i++)
            {
                var w = windRibbons[i]; if (!w.on) continue;
                // The alpha drops 1.8 per second, so 0.9 clears in 0.5 s and frees the slot.
                if (k <= 0.02f) { w.alpha -= dt * 1.8f; if (w.alpha <= 0f) { w.on = false; w.lr.enabled = false; continue; } }
                // The head advances in path-index units, speed / ds points per second.
                w.age += dt; w.head += w.speed * dt / w.ds;
                // For example, vis 8 and ds 0.3 give a tail about 26.7 points long.
                float tail = w.vis / w.ds, lo = w.head - tail;
                if (lo >= 95f) { w.on = false; w.lr.enabled = false; continue; }
                // Early on, lo is negative, so the ribbon grows out from path[0].
                float hi = Mathf.Min(w.head, 95f), lo2 = Mathf.Max(lo, 0f);
                // The ribbon is hidden but kept alive while less than half a segment shows.
                if (hi - lo2 < 0.5f) { w.lr.enabled = false; continue; }
                for (int j = 0; j < 24; j++)
                {
                    float f = Mathf.Lerp(lo2, hi, j / 23f);
                    // The cap at 94 keeps sI + 1 within the path when f reaches 95.
                    int sI = Mathf.Min((int)f, 94);
                    windBuf[j] = windAnchor + Vector3.Lerp(w.path[sI], w.path[sI + 1], f - sI);
                }
                w.lr.SetPositions(windBuf);
                // 按年龄淡入，尾端接近路径终点时淡出；船速越高越亮
                float vlen = Mathf.Clamp01(w.age / AltarStepRise) * Mathf.Clamp01((95f - lo) / (tail * 0.9f + 1f));
                float A = w.alpha * vlen * Mathf.Lerp(0.35f, 1f, Mathf.Max(k, AltarStepRise));
                // j = 0 is the tail end, so the tail is transparent and the head brightest.
                w.ak[0] = new GradientAlphaKey(0f, 0f);
                w.ak[1] = new GradientAlphaKey(A * RiftClose, 0.3f);
                w.ak[2] = new GradientAlphaKey(A, 0.8f);
                w.ak[3] = new GradientAlphaKey(A * 0.9f, 1f);
                w.grad.SetKeys(windCK, w.ak);
                w.lr.colorGradient = w.grad;
                w.lr.widthMultiplier = w.width;
                w.lr.enabled = true;
            }
        }

        /// <summary>发射一条风带：在船周围随机取起点，沿航向积分一条带轻微摆动（可选整圈回环）的路径。
        /// gal 时幅度/宽度/可见长度按 scale 放大。</summary>
        void SpawnWind(WindRibbon w, Transform ship, bool gal, float halfLen, float halfW, float k)
        {
            float now = Time.time;
            // The fallback covers a ship pointing straight up or down.
            Vector3 fwd = Combat.Flat(ship.forward); if (fwd.sqrMagnitude < 0.001f) fwd = Vector3.forward;
            fwd.Normalize();
            // The base heading swings ±18° slowly over time.
            Vector3 d0 = Quaternion.Euler(0f, Mathf.Sin(now * 0.031f) * 18f, 0f) * fwd;
            Vector3 r0 = Vector3.Cross(Vector3.up, d0);                // 朝右
            float cd = CameraRig.I != null ? CameraRig.I.followDist : 20f;
            float scale = gal ? 1.7f : 1f;                             // 大船：放大 1.7 倍
            // The start lies from behind the ship (half-length plus 0.8 × camera distance) to
            // slightly ahead of it.
            float off = Random.Range(-(halfLen + cd * 0.8f), halfLen * 0.3f);
            float lat = (Random.value < 0.5f ? -1f : 1f) * Random.Range(halfW + 1.5f, halfW + 3f + cd * 0.45f);
            float hgt = Random.Range(1.2f, gal ? 26f : 9f);
            // In a quarter of cases the ribbon starts above the hull instead, and higher.
            if (Random.value < 0.25f) { lat = Random.Range(-halfW, halfW); hgt = Random.Range(gal ? 18f : 7f, gal ? 34f : 13f); }
            Vector3 Q = d0 * off + r0 * lat + Vector3.up * hgt;
            // 摆动平面的倾角（±70°）
            float tilt = Random.Range(-70f, 70f) * Mathf.Deg2Rad;
            // d0 is horizontal, so d0, axis and r1 form an orthonormal frame, which makes each
            // step exactly ds long.
            Vector3 axis = Vector3.up * Mathf.Cos(tilt) + r0 * Mathf.Sin(tilt);
            Vector3 r1 = Vector3.Cross(d0, axis).normalized;
            float R = Random.Range(26f, 40f) * (gal ? 1.3f : 1f);
            // Sets ds so that 95 steps cover arc length R.
            w.ds = R / 95f;
            float aT = Random.Range(0.08f, 0.22f), omT = Random.Range(0.12f, 0.3f);
            float ph = Random.Range(0f, 6.28f);
            float aR = Random.Range(0.03f, 0.09f), omR = Random.Range(0.2f, 0.45f);
            bool loop = Random.value < 0.6f;
            // 后部长出的弧线
            float growDur = Random.Range(3.5f / 5, 1.5f) * scale;
            // Arc length over which the loop's full turn is spread.
            float len2 = 2f * Mathf.PI * growDur * 1.15f;
            float split = R * Random.Range(3f / 10, 0.6f);
            float sign = Random.value < 0.5f ? -1f : 1f;
            Vector3 cur = Q; w.path[0] = Q;
            for (int i = 0; i < 95; i++)
            {
                float s = i * w.ds;
                float r = aT * Mathf.Sin(s * omT + ph);
                if (loop && s > split)
                {
                    float u = Mathf.Clamp01((s - split) / len2);
                    // A smoothstep ramp adds one full 2π turn, drawing a single loop.
                    r += sign * 2f * Mathf.PI * (u * u * (3f - 2f * u));
                }
                float a = aR * Mathf.Sin(s * omR + ph * 1.7f);
                Vector3 dir = (Mathf.Cos(r) * Mathf.Cos(a)) * d0 + Mathf.Sin(r) * axis + (Mathf.Cos(r) * Mathf.Sin(a)) * r1;
                cur += dir * w.ds;
                w.path[i + 1] = cur;
            }
            // Reset so the ribbon grows in from zero length.
            w.head = 0f; w.age = 0f;
            w.vis = Random.Range(6f, 11f) * scale;
            // Ribbon speed scales with k from 0.7× to 1.2×.
            w.speed = Random.Range(9f, 15f) * Mathf.Lerp(0.7f, 1.2f, k) * (gal ? 1.15f : 1f);
            w.alpha = Random.Range(0.7f, 0.95f);
            w.width = Random.Range(0.12f, 0.2f) * scale;
            w.on = true;
        }
    }
}
