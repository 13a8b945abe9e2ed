using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Distance-based update rates for the ambient world life. Everything that updates per-frame per-object
    /// just to make a pond shimmer or a night sky twinkle asks the same question first: is the camera
    /// close enough for anyone to notice a lower update rate? Within 50 m everything runs every frame,
    /// further out it is stepped every second or fourth frame.
    /// </summary>
    public static class PerfLod
    {
        // distance^2 bands
        const float Near2 = 50f * 50f;          // < 50m: full rate
        /// <summary>
        /// Bands compare against squared distance to avoid a square root per query.
        /// </summary>
        const float Mid2 = 90f * 90f;           // 50..90m: every 2nd frame
        /// <summary>
        /// Beyond 1500 m objects return to full rate, so throttling only covers the 50 to 1500 m
        /// range.
        /// </summary>
        const float Off2 = 1500f * 1500f;       // 90..1500m: every 4th frame; beyond: full rate
        static Vector3 camPos;
        static bool hasCam;
        static int frame = -1;

        /// <summary>
        /// Caches the camera position once per frame, so many callers per frame do one Camera.main
        /// lookup.
        /// </summary>
        static void Refresh()
        {
            int f = Time.frameCount;
            if (f == frame) return;
            frame = f;
            var cam = Camera.main;
            hasCam = cam != null;
            // When the camera disappears, camPos keeps its last value but hasCam makes callers
            // ignore it.
            if (hasCam) camPos = cam.transform.position;
        }

        public static bool CamPos(out Vector3 p)
        {
            Refresh();
            p = camPos;
            return hasCam;
        }

        /// <summary>
        /// Frame stride for a point: 1 (every frame) when there is no camera, when the point lies outside
        /// the vertical band, when it is within 50 m, or when it is beyond 1500 m; 2 between 50 and 90 m;
        /// 4 from 90 to 1500 m. The vertical check runs before the distance check.
        /// </summary>
        public static int Interval(Vector3 p)
        {
            Refresh();
            if (!hasCam) return 1;
            // Points far above or below the playfield bypass throttling and run every frame.
            if (p.y < -350f || p.y > 1000f) return 1; // vertical sanity before squared distance
            float d2 = (p - camPos).sqrMagnitude;
            if (d2 < Near2 || d2 > Off2) return 1;
            return d2 < Mid2 ? 2 : 4;
        }

        /// <summary>
        /// Gate a per-frame updater to its distance bucket and return the accumulated deltaTime to hand
        /// its own time-integrated math (phase += dt * speed, steepness ease) so a skipped object still lands
        /// at the same state as if it had been stepped every frame. One function, not three copies.
        /// </summary>
        public static bool Step(Vector3 p, int salt, ref float acc, float frameDt, out float dt)
        {
            // Time accumulates even on skipped frames, so the step that does run receives all the
            // time since the last one.
            acc += frameDt;
            int every = Interval(p);
            // The salt spreads objects across frames so one distance band doesn't all update on
            // the same frame; only its low 10 bits matter.
            if (every > 1 && (Time.frameCount + (salt & 1023)) % every != 0)
            {
                dt = 0f;
                return false;
            }
            // A 4-frame stride at 60 fps hands about 0.067 s; the 0.5 s cap only bites on long
            // lapses.
            dt = Mathf.Min(acc, 0.5f); // cap a freak spike / just-rejoined lapse, it is only a time integral
            acc = 0f;
            return true;
        }
    }
}
