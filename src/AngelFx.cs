/*
 * Spawns a white voxel angel that fades in, hovers, turns and flaps its wings, then removes
 * itself. Spawn creates the GameObject, stores the lifetime, scale and anchor position, and calls
 * Build. Build parents every cube and the light under one Body pivot, so scaling Body resizes the
 * whole figure. Each frame, Update derives one envelope from elapsed life that sets both the Body
 * scale and the light intensity, and destroys the object once life reaches max.
 */
using UnityEngine;

namespace SelvaNex
{
    // 天使特效：带两翼与漂浮光粒的白色体素天使（纯表现/本机）。
    public class AngelFx : MonoBehaviour
    {
        Transform body, wingL, wingR;
        float life, max, scale;
        float t;
        Vector3 basePos;
        Light glow;

        public static void Spawn(Vector3 pos, float life, float scale)
        {
            var go = new GameObject("AngelFx");
            go.transform.position = pos;
            var f = go.AddComponent<AngelFx>();
            // Durations below 0.5 s are raised to 0.5 s, so the object lives at least that long.
            f.max = Mathf.Max(0.5f, life);
            f.scale = scale;
            // Anchor for the vertical bob: Update offsets from here each frame instead of adding
            // to the current position.
            f.basePos = pos;
            f.Build();
        }

        void Build()
        {
            var w = new Color(0.98f, 0.98f, 1.0f);
            var wd = new Color(0.86f, 0.9f, 1.0f);
            var gold = new Color(1.0f, 0.86f, 0.4f);

            body = VoxelFactory.Pivot(transform, Vector3.zero, "Body");
            // 长袍与身躯
            VoxelFactory.Cube(body, new Vector3(0, -0.15f, 0), new Vector3(0.5f, 0.9f, 0.36f), w, true);
            VoxelFactory.Cube(body, new Vector3(0, -0.7f, 0), new Vector3(0.66f, 0.3f, 0.5f), wd, true);
            VoxelFactory.Cube(body, new Vector3(0, -0.95f, 0), new Vector3(0.5f, 0.2f, 0.4f), wd, true);
            // 金色前襟
            VoxelFactory.Cube(body, new Vector3(0, 0.1f, 0.19f), new Vector3(0.12f, 0.6f, 0.02f), gold, true);
            // 头颈
            VoxelFactory.Cube(body, new Vector3(0, 0.5f, 0), new Vector3(0.38f, 0.38f, 0.36f), w, true);
            // 头罩
            VoxelFactory.Cube(body, new Vector3(0, 0.62f, -0.02f), new Vector3(0.42f, 0.2f, 0.4f), new Color(1, 0.95f, 0.75f), true);
            // 光圈（金环）
            VoxelFactory.Cube(body, new Vector3(0, 0.9f, 0), new Vector3(0.46f, 0.05f, 0.46f), gold, true);
            VoxelFactory.Cube(body, new Vector3(0, 0.9f, 0), new Vector3(0.30f, 0.06f, 0.30f), new Color(1, 1, 0.85f), true);
            // 手臂
            foreach (float s in new[] { -1f, 1f })
                VoxelFactory.Cube(body, new Vector3(s * 0.4f, 0.12f, 0.05f), new Vector3(0.5f, 0.14f, 0.14f), w, true).transform.localRotation = Quaternion.Euler(0, 0, s * 25f);

            // 两翼（分体枢轴用于煽动）
            wingL = VoxelFactory.Pivot(body, new Vector3(-0.18f, 0.2f, -0.2f), "WingL");
            wingR = VoxelFactory.Pivot(body, new Vector3(0.18f, 0.2f, -0.2f), "WingR");
            // Each tuple pairs a wing pivot with a side sign, so the same four cubes mirror left
            // (-1) and right (+1) along X.
            foreach (var pair in new[] { (wingL, -1f), (wingR, 1f) })
            {
                var p = pair.Item1; float s = pair.Item2;
                VoxelFactory.Cube(p, new Vector3(s * 0.45f, 0.15f, 0), new Vector3(0.9f, 0.55f, 0.06f), w, true);
                VoxelFactory.Cube(p, new Vector3(s * 0.95f, 0.45f, 0), new Vector3(0.5f, 0.45f, 0.05f), wd, true);
                VoxelFactory.Cube(p, new Vector3(s * 0.40f, -0.25f, 0), new Vector3(0.70f, 0.30f, 0.05f), wd, true);
                VoxelFactory.Cube(p, new Vector3(s * 1.25f, 0.75f, 0), new Vector3(0.30f, 0.30f, 0.05f), w, true);   // 羽尖
            }

            // 入场：由零缩放渐变至正常大小
            body.localScale = Vector3.zero;

            var glowGo = new GameObject("AngelLight");
            glowGo.transform.SetParent(body, false);
            glow = glowGo.AddComponent<Light>();
            glow.type = LightType.Point; glow.color = new Color(1f, 0.95f, 0.8f);
            // Intensity starts at zero and is set from the envelope in Update, so the light never
            // appears at full brightness before the figure has grown.
            glow.range = 14f * scale; glow.intensity = 0f; glow.shadows = LightShadows.None;
        }

        void Update()
        {
            t += Time.deltaTime; life += Time.deltaTime;
            // fin ramps 0→1 over the first 0.6 s and fout 1→0 over the last 0.8 s, and the smaller
            // one wins. With max at its 0.5 s minimum, at life 0.25 fin is 0.42 and fout 0.31, so
            // env stays well below 1 and the angel never reaches full size.
            float fin = Mathf.Clamp01(life / 0.6f), fout = Mathf.Clamp01((max - life) / 0.8f);
            float env = Mathf.SmoothStep(0f, 1f, Mathf.Min(fin, fout));

            body.localScale = Vector3.one * scale * env;
            // Bob of ±0.25×scale with a period of about 4.8 s (2π/1.3), plus a yaw of 12° per
            // second.
            transform.position = basePos + new Vector3(0, Mathf.Sin(t * 1.3f) * 0.25f * scale, 0);
            transform.rotation = Quaternion.Euler(0, t * 12f, 0);

            // The wings rest at -20° and +20° and swing ±20° in opposite directions, so they close
            // to 0° and open to 40° together.
            float flap = Mathf.Sin(t * 2.6f) * 20f;
            wingL.localRotation = Quaternion.Euler(0, -20f + flap, 0);
            wingR.localRotation = Quaternion.Euler(0, 20f - flap, 0);

            // Brightness follows the same envelope and peaks at 2.2. Below, a mote spawns with
            // chance deltaTime×14 per frame, which averages about 14 per second, or roughly 23%
            // per frame at 60 fps.
            if (glow != null) glow.intensity = 2.2f * env;

            // 漂浮光粒（仅本机，不同步）
            if (Random.value < Time.deltaTime * 14f)
                using (NetSync.Local()) Fx.Mote(transform.position + Random.insideUnitSphere * scale, Vector3.down * 0.8f, Color.white, new Color(1f, 0.92f, 0.6f), 0.08f * scale, 1.2f, 0f);

            if (life >= max) Destroy(gameObject);
        }
    }
}
