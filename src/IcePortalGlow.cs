/*
 * Places a point light at a given spot and makes it pulse slowly. The light switches off while the
 * main camera is more than 110 units away. Init must run first, and in batch mode no light is
 * created, so Update does nothing.
 */
using System.Runtime.CompilerServices;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Audio;

namespace SelvaNex
{
    public class IcePortalGlow : MonoBehaviour
    {
        private Light lt;
        private Vector3 center;

        public void Init(Vector3 lightPos, Color col)
        {
            center = lightPos;
            if (Application.isBatchMode) return;
            transform.position = lightPos;
            lt = gameObject.AddComponent<Light>();
            lt.type = LightType.Point; lt.color = col; lt.range = 20; lt.intensity = 1.4f; lt.shadows = LightShadows.None;
        }

        private void Update()
        {
            if (lt == null) return;
            var cam = Camera.main;
            // With no main camera the distance counts as zero, so the light stays on.
            bool vis = (cam != null ? (cam.transform.position - center).sqrMagnitude : 0) < 110 * 110;
            if (lt.enabled != vis) lt.enabled = vis;
            if (!vis) return;
            float f = Mathf.Sin(Time.time * 0.7f) * 0.5f + 0.5f;
            // Squaring f makes the intensity linger near 0.9 and peak at 1.9 about every 9
            // seconds.
            lt.intensity = 0.9f + f * f * 1f;
        }
    }
}
