/*
 * Animates a fire elemental around the rest pose captured in Start. Each flame stretches upward
 * while thinning and tilts a few degrees. The core pulses in scale, and the vortex widens and
 * narrows on its horizontal axes. Start must run before Update, because Update multiplies every
 * transform against the stored scales and rotations. Any other change to those transforms is
 * overwritten on the next frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Anima o elemental de fogo: as labaredas tremulam, o núcleo pulsa e o redemoinho (que o Spinner gira) oscila.</summary>
    public class FireElementalFx : MonoBehaviour
    {
        public List<Transform> flames = new List<Transform>();
        public Transform vortex, core;

        /// <summary>
        /// Rest scale and rotation for each flame slot, indexed like flames. A null slot keeps the
        /// default value and is skipped in Update.
        /// </summary>
        Vector3[] flameScale;
        Quaternion[] flameRot;
        Vector3 coreScale, vortexScale;
        float seed;

        void Start()
        {
            flameScale = new Vector3[flames.Count];
            flameRot = new Quaternion[flames.Count];
            for (int i = 0; i < flames.Count; i++)
                if (flames[i] != null) { flameScale[i] = flames[i].localScale; flameRot[i] = flames[i].localRotation; }
            if (core != null) coreScale = core.localScale;
            if (vortex != null) vortexScale = vortex.localScale;
            // Random phase offset of up to 10 seconds, so several elementals in a scene do not
            // flicker in step.
            seed = Random.value * 10f;
        }

        void Update()
        {
            float t = Time.time + seed;
            // Loops over the length captured in Start, so flames added to the list later are not
            // animated.
            for (int i = 0; i < flameScale.Length; i++)
            {
                Transform f = flames[i];
                if (f == null) continue;
                // cada labareda com a sua fase: sobe e desce e se inclina um pouco
                float k = Mathf.Sin(t * 9f + i * 1.7f) * 0.5f + Mathf.Sin(t * 13f + i * 2.3f) * 0.5f;
                Vector3 s = flameScale[i];
                // k is the sum of two half-weight sines, so it stays in -1..1. At k = 1 the flame
                // is 22% taller and 8% thinner on x and z. At k = -1 it is 22% shorter and 8%
                // wider.
                f.localScale = new Vector3(s.x * (1f - k * 0.08f), s.y * (1f + k * 0.22f), s.z * (1f - k * 0.08f));
                // The sway is multiplied after the rest rotation, so the tilt of up to 6 on x and
                // z is relative to the flame's own orientation.
                f.localRotation = flameRot[i] * Quaternion.Euler(Mathf.Sin(t * 5f + i) * 6f, 0f, Mathf.Cos(t * 4f + i * 0.7f) * 6f);
            }
            // The core scale swings between 85% and 115% of rest.
            if (core != null) core.localScale = coreScale * (1f + Mathf.Sin(t * 6f) * 0.15f);
            // Only x and z breathe, by ±6%, in phase with each other; y stays at the rest value.
            if (vortex != null) vortex.localScale = new Vector3(vortexScale.x * (1f + Mathf.Sin(t * 3f) * 0.06f), vortexScale.y, vortexScale.z * (1f + Mathf.Sin(t * 3f) * 0.06f));
        }
    }
}
