/*
 * Lights and animates a closed gate. Init places a point light at the given position and a mote
 * particle system below and in front of it. Update turns the light and the mote emission on or off
 * by camera distance and pulses the light. In batch mode Init stops after storing the centre, so
 * lt stays null and Update does nothing.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    // RaidPortalDread - the boss gate is CLOSED: a cold light pulses at the arch and
    // green-black luminous motes rise in front of it. Visibility-gated by distance.
    // The pulse is a slow "breath" - the gate is waiting.
    public class RaidPortalDread : MonoBehaviour
    {
        Light lt;
        ParticleSystem motes;
        Vector3 center;
        float prefT;
        /// <summary>
        /// Shared by all gates and built on the first Init outside batch mode, falling back to
        /// Sprites/Default.
        /// </summary>
        static Material moteMat;

        public void Init(Vector3 lightPos, Color col)
        {
            center = lightPos;
            if (Application.isBatchMode) return;
            GameObject lo = new GameObject("RaidPortalLight");
            lo.transform.SetParent(transform, false);
            lo.transform.position = lightPos;
            lt = lo.AddComponent<Light>();
            lt.type = LightType.Point;
            // The light reaches 18 m; while near, Update overwrites this intensity every frame.
            lt.color = col; lt.range = 18f; lt.intensity = 1.4f;
            lt.shadows = LightShadows.None;

            if (moteMat == null)
            {
                Shader al = Resources.Load<Shader>("RennemexAlphaParticle");
                moteMat = new Material(al != null ? al : Shader.Find("Sprites/Default"))
                { mainTexture = RaidPortalFx.SoftTexture, renderQueue = 3004 };
            }
            GameObject g = new GameObject("RaidPortalMotes");
            g.transform.SetParent(transform, false);
            // Motes spawn 2.6 m below the light and 6 m along +z from it, in a 26 by 1 by 26 m
            // box.
            g.transform.position = lightPos - new Vector3(0f, 2.6f, -6f);
            motes = g.AddComponent<ParticleSystem>();
            // Stopped and cleared before setup, since the duration can't be set while the new
            // system plays.
            motes.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var m = motes.main;
            m.loop = true; m.duration = 5f; m.simulationSpace = ParticleSystemSimulationSpace.World;
            m.startSpeed = new ParticleSystem.MinMaxCurve(0f);
            m.maxParticles = 80;
            m.startLifetime = new ParticleSystem.MinMaxCurve(4f, 7f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.2f);
            // dead-sea tones: green-black luminous dust
            m.startColor = new ParticleSystem.MinMaxGradient(new Color(0.06f, 0.05f, 0.08f, 0.8f), new Color(0.2f, 0.45f, 0.35f, 0.6f));
            var shape = motes.shape; shape.shapeType = ParticleSystemShapeType.Box; shape.scale = new Vector3(26f, 1f, 26f);
            var vel = motes.velocityOverLifetime; vel.enabled = true; vel.space = ParticleSystemSimulationSpace.World;
            vel.x = new ParticleSystem.MinMaxCurve(-0.2f, 0.2f); vel.y = new ParticleSystem.MinMaxCurve(0.3f, 0.8f); vel.z = new ParticleSystem.MinMaxCurve(-0.2f, 0.2f);
            var col2 = motes.colorOverLifetime; col2.enabled = true;
            Gradient grad = new Gradient();
            grad.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                         new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.25f), new GradientAlphaKey(0f, 1f) });
            col2.color = new ParticleSystem.MinMaxGradient(grad);
            var r = g.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = moteMat; r.shadowCastingMode = ShadowCastingMode.Off; r.receiveShadows = false;
            motes.Play();
        }

        void Update()
        {
            if (lt == null) return;
            Camera cam = Camera.main;
            // Near means within 100 m of the main camera; with no main camera the distance counts
            // as 0, so the gate stays near.
            bool near = (cam != null ? (cam.transform.position - center).sqrMagnitude : 0f) < (100f * 100f);
            if (lt.enabled != near) lt.enabled = near;
            prefT -= Time.deltaTime;
            // Emission is rechecked every 0.5 s, first on the first Update: 9 motes per second at
            // scale 1, off when far, when particles are off or under the light preset.
            if (prefT <= 0f && motes != null)
            {
                prefT = 0.5f;
                bool on = near && GfxPrefs.Particles > 0 && !GfxPrefs.LightPreset;
                var e = motes.emission; e.enabled = on; e.rateOverTime = new ParticleSystem.MinMaxCurve(9f * GfxPrefs.ParticleScale);
            }
            if (!near) return;
            // slow squared breath plus a faint fast flutter; the floor keeps the gate visible.
            float now = Time.time;
            // Breath runs 0..1 with a period of about 7.85 s; squaring keeps it low for longer, so
            // intensity spans about 0.72 to 1.98 with the flutter.
            float breath = Mathf.Sin(now * 0.8f) * 0.5f + 0.5f;
            lt.intensity = 0.8f + breath * breath * 1.1f + 0.08f * Mathf.Sin(now * 11.3f);
        }
    }
}
