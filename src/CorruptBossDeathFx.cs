using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Death wind-up for corrupted bosses: for 1.25 s the corrupted body
    /// cracks open with a glowing vein and shudders, then it implodes inward and
    /// explodes (shockwave + pillar + debris) right where it is, so the kill reads
    /// as an event, not a silent despawn. Purely cosmetic; removes itself after ~3 s.</summary>
    public class CorruptBossDeathFx : MonoBehaviour
    {
        float t, H, crack0, moteT;
        Vector3 basePos, feet, center, scale0;
        readonly List<Material> mats = new();
        Renderer[] rends;
        Light li;
        bool imploded, exploded;

        public void Init(float height, Vector3 feetPos, float crackStart)
        {
            H = height;                       // local height of the doomed body
            feet = feetPos;
            crack0 = crackStart;
            basePos = transform.position;
            scale0 = transform.localScale;
            center = feet + Vector3.up * H * 0.5f;
            rends = GetComponentsInChildren<Renderer>(true);
            // sprite renderers have no _Crack — hide; voxel ones get a private
            // material copy so we drive them independently of the shared original.
            var map = new Dictionary<Material, Material>();
            foreach (var r in rends)
            {
                if (r == null) continue;
                if (r is SpriteRenderer) { r.enabled = false; continue; }
                var mo = r.sharedMaterial;
                if (mo == null || !mo.HasProperty("_Glow")) continue;
                // Renderers sharing one material share one copy, so each original material is
                // cloned once and every clone is destroyed in OnDestroy.
                if (!map.TryGetValue(mo, out var mn))
                {
                    // HideAndDontSave keeps the runtime copies out of the scene and out of saving;
                    // OnDestroy must free them or they leak.
                    mn = new Material(mo) { hideFlags = HideFlags.HideAndDontSave };
                    map[mo] = mn; mats.Add(mn);
                }
                r.sharedMaterial = mn;
            }
            // The light hangs off the parent, not this object, so the shudder and shrink do not
            // move it; OnDestroy removes it separately.
            var lg = new GameObject("Luz"); lg.transform.SetParent(transform.parent, false);
            lg.transform.position = center;
            li = lg.AddComponent<Light>();
            li.type = LightType.Point; li.color = CorruptVfx.Purple; li.range = H * 2.5f;
            li.intensity = 1f; li.shadows = LightShadows.None;
            using (NetSync.Local()) Fx.SlowMo(1.3f);
            Sfx.Play(Snd.Vortex, 0.9f, 0.55f, 0f);
        }

        void Update()
        {
            // Clamping the unscaled step to 50 ms keeps a frame hitch from skipping the crack,
            // implode and explode stages; unscaled time keeps the timeline at real speed while the
            // slow-mo is active.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            t += dt;
            if (!exploded)
            {
                float p = Mathf.Clamp01(t / 1.25f);               // crack-open progress
                // cracks split outward + a hot glowing vein grows along the shader seam
                foreach (var m in mats)
                {
                    if (m == null) continue;
                    if (m.HasProperty("_Crack")) m.SetFloat("_Crack", Mathf.Lerp(crack0, 1f, p));
                    m.SetFloat("_Glow", 1f + p * 2.2f);
                    // From 1.05 s the tint fades in over 0.35 s, so the alpha reaches 1 at 1.4 s,
                    // just before the explosion at 1.45 s.
                    if (t > 1.05f && m.HasProperty("_Color"))
                        m.SetColor("_Color", new Color(1f, 0.85f, 1f, Mathf.Clamp01((t - 1.05f) / 0.35f)));
                }
                // small shudder that grows with the crack-open progress
                transform.position = basePos + UnityEngine.Random.insideUnitSphere * H * 0.012f * p;
                if (li != null) li.intensity = 1f + 5f * p;
                // corruption trail: motes swirling into the chest while it builds up
                moteT -= dt;
                if (moteT <= 0f)
                {
                    moteT = 0.05f;
                    using (NetSync.Local())
                        for (int i = 0; i < 3; i++)
                        {
                            var at = center + UnityEngine.Random.onUnitSphere * H * 0.75f;
                            Fx.Mote(at, (center - at) / 0.45f, CorruptVfx.Hot, CorruptVfx.Purple,
                                Mathf.Clamp(H * 0.02f, 0.1f, 0.3f), 0.45f, 0f);
                        }
                }
                // The imploded flag makes the ring and sound fire once, even though this branch
                // runs every frame until the explosion.
                if (t >= 1.25f && !imploded)
                {
                    imploded = true;
                    using (NetSync.Local())
                    using (Fx.Essential())
                        ShockRing.Spawn(feet + Vector3.up * 0.05f, H * 1.1f, 0.4f, CorruptVfx.Purple,
                            0.28f);
                    Sfx.Play(Snd.Vortex, 1f, 1.3f, 0f);
                }
                // The body shrinks to 86% of its start scale over the 0.2 s between implosion
                // (1.25 s) and explosion (1.45 s).
                if (imploded) transform.localScale = scale0 * Mathf.Lerp(1f, 0.86f, Mathf.Clamp01((t - 1.25f) / 0.2f));
                if (t >= 1.45f) Explode();
            }
            else
            {
                if (li != null) li.intensity = Mathf.MoveTowards(li.intensity, 0f, dt * 5f);
                // Destroyed about 1.75 s after the explosion, which leaves time for the light to
                // fade out at 5 units per second.
                if (t > 3.2f) Destroy(gameObject);
            }
        }

        void Explode()
        {
            exploded = true;
            foreach (var r in rends) if (r != null) r.enabled = false;
            using (NetSync.Local())
            {
                Fx.Burst(center, CorruptVfx.Purple, 50, 14f, 0.2f, 1.1f, 10f, 1f, CorruptVfx.Hot);
                Fx.Burst(center, Color.white, 16, 10f, 0.12f, 0.7f, 6f, 1f, CorruptVfx.Purple);
                Fx.Ring(feet, 1f, CorruptVfx.Purple, 64, 18f, 0.25f, 0.45f, 0.9f);
                Fx.Shockwave(feet, H * 0.9f, CorruptVfx.Purple, 2f);
                Fx.Pillar(feet, CorruptVfx.Purple, 20f, 3f, 1.2f);
                CorruptVfx.Debris(center, 30, 14f, Mathf.Clamp(H * 0.045f, 0.2f, 0.9f), feet.y, H * 0.3f);
                CorruptVfx.Crack(feet, H * 0.95f, CorruptVfx.Purple, 7f);
                Fx.Flash(new Color(0.85f, 0.6f, 1f), 0.55f);
            }
            CorruptVfx.ShakeAt(center, 1.2f, 0.8f, 80f);
            Sfx.Play(Snd.Shatter, 1f, 0.7f, 0f);
            Sfx.Play(Snd.UltBoom, 0.9f, 0.6f, 0f);
        }

        void OnDestroy()
        {
            foreach (var m in mats) if (m != null) Destroy(m);
            if (li != null) Destroy(li.gameObject);
        }
    }
}
