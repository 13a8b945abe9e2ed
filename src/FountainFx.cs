/*
 * Builds fountain water effects by composing WaterFx objects. Each builder creates a root water
 * object at the centre and gives it a surface, then creates a second bowl-surface object at a
 * fixed height above the centre. It parents that bowl to the root, adds eight jets to the root and
 * returns the root. The small and gold variants repeat the same sequence with scaled or recoloured
 * values, and SplashPoint gives fixed positions on a ring around a centre.
 */
using UnityEngine;

namespace SelvaNex
{
    // Shared fountain builder: a water surface, an apex bowl and 8 jets.
    public static class FountainFx
    {
        // Large blue fountain.
        public static WaterFx Build(Transform parent, Vector3 center)
        {
            var w = WaterFx.Create(parent, center, "FountainWater");
            var water = new Color(0.12f, 0.45f, 0.72f, 0.62f);
            var tint = new Color(0.55f, 0.88f, 1f, 0.42f);
            w.Surface(8.3f, 1.85f, water, tint, 0.62f);

            // Apex bowl with its own water surface.
            var bowl = WaterFx.Create(w.transform, center + Vector3.up * 3.74f, "BowlWater");
            bowl.Surface(2.85f, 0.7f, new Color(0.2f, 0.6f, 0.85f, 0.6f),
                new Color(0.65f, 0.92f, 1f, 0.45f), 0f);

            w.Jets(8, 4.15f, 3.75f, 1f, 0.15f, 0.62f,
                new Color(0.7f, 0.93f, 1f), 0.16f);

            return w;
        }

        // The same fountain at a smaller scale.
        public static WaterFx BuildSmall(Transform parent, Vector3 center)
        {
            var water = new Color(0.12f, 0.45f, 0.72f, 0.62f);
            var tint = new Color(0.55f, 0.88f, 1f, 0.42f);
            var w = WaterFx.Create(parent, center, "FountainWaterSmall");
            w.Surface(4.95f, 1.05f, water, tint, 0.62f);
            var bowl = WaterFx.Create(w.transform, center + Vector3.up * 2.72f, "BowlWater");
            bowl.Surface(1.75f, 0.45f, new Color(0.2f, 0.6f, 0.85f, 0.6f),
                new Color(0.65f, 0.92f, 1f, 0.45f), 0f);
            w.Jets(8, 2.3f, 2.72f, 0.75f, 0.1f, 0.62f,
                new Color(0.7f, 0.93f, 1f), 0.13f);
            return w;
        }

        // Gold variant: heavier water, gold ripples, ambient glints and an optional
        // surface material shared by the top and the bowl.
        public static WaterFx BuildGold(Transform parent, Vector3 center, Material surfMat = null)
        {
            var w = WaterFx.Create(parent, center, "FountainWaterGold");
            var water = new Color(0.85f, 0.58f, 0.12f, 0.66f);
            var tint = new Color(1f, 0.9f, 0.5f, 0.46f);
            // Heavy and SurfaceMaterial chain off Surface's return value; surfMat is passed on
            // exactly as given, null included, and the same material goes to the bowl below.
            w.Surface(8.3f, 1.85f, water, tint, 0.62f)
                .Heavy(0.55f, 0.75f).SurfaceMaterial(surfMat);
            // Only the root's rippleColor is set here; the bowl's is left as WaterFx.Create made
            // it.
            w.rippleColor = new Color(1f, 0.88f, 0.55f, 1f);
            var bowl = WaterFx.Create(w.transform, center + Vector3.up * 3.74f,
                "BowlWaterGold");
            bowl.Surface(2.85f, 0.7f, new Color(0.9f, 0.62f, 0.16f, 0.64f),
                new Color(1f, 0.92f, 0.55f, 0.48f), 0f)
                .Heavy(0.55f, 0.75f).SurfaceMaterial(surfMat);
            w.Jets(8, 4.15f, 3.75f, 1f, 0.15f, 0.62f,
                new Color(1f, 0.86f, 0.45f), 0.21f);
            w.Ambient(7.4f, new Color(1f, 0.86f, 0.48f, 0.85f), 12);
            return w;
        }

        public static Vector3 SplashPoint(Vector3 center, int k)
        {
            // Splash k sits at k*45+22.5 degrees: k=0 gives 22.5°, k=1 gives 67.5°, so k=0..7
            // gives eight points midway between 45-degree steps, each 4.95 out in the XZ plane and
            // 0.65 above center; k=8 wraps to 382.5°, the same point as k=0.
            float ang = (k * 45f + 22.5f) * Mathf.Deg2Rad;
            return center + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * 4.95f
                          + Vector3.up * 0.65f;
        }
    }
}
