/*
 * Drives lights, fog and ambient sound for the corrupt map. Each frame LateUpdate ranks the lights
 * in the parallel arrays by distance, fades the chosen ones in, shapes their intensity by kind,
 * places the follow light, then blends RenderSettings and schedules sounds. Start must run first:
 * it sizes lw and ld2 and creates the follow light, and LateUpdate returns while lw is null. Two
 * eased values, curOn and curDark, persist across frames and scale almost every effect.
 */
using UnityEngine;

namespace SelvaNex
{
    // Ambiente da mapa corrompida: brilhos de fenda/extintor/opala/eclipsador viram pontos de luz
    // (só os mais próximos acendem), com tremor e pisca por tipo e uma falha rara num extintor/opala;
    // uma luz segue o jogador; fog/ambient/sol escurecem e toca uma atmosfera tensa de sons ambientes.
    // Fora da mapa corrompida as luzes se apagam suavemente.
    public class CorruptCaveMood : MonoBehaviour
    {
        public WorldMode wm;
        /// <summary>
        /// Picks the RenderSettings branch: true blends toward fixed lighter fog (45 to 190) and a
        /// sun cap of 0.62; false applies darker, curDark-driven caps.
        /// </summary>
        public bool open;

        // Luzes paralelas às listas abaixo (mesmo índice).
        public Light[] lights;
        /// <summary>
        /// lpos, baseI, range, phase and kind are read at every index of lights, so each must be at
        /// least lights.Length long.
        /// </summary>
        public Vector3[] lpos;
        public float[] baseI, range, phase;
        public byte[] kind; // 0 fenda/runa, 1 extintor, 2 opala, 3 eclipsador, 4 cone

        /// <summary>
        /// lw is each light's fade weight from 0 to 1; ld2 is its ranking distance squared this
        /// frame, or float.MaxValue when it is not a candidate.
        /// </summary>
        float[] lw, ld2;
        /// <summary>
        /// Holds the cap smallest ld2 values in ascending order; its length of 16 bounds cap.
        /// </summary>
        readonly float[] top = new float[16];

        /// <summary>
        /// Countdown timers in seconds; the starting values delay the first growl, dark sound and
        /// failure.
        /// </summary>
        float growlT = 9f, darkT = 6f, failT = 5f;
        int failIdx = -1;
        /// <summary>
        /// curOn eases toward 0 or 1 at 1.5 per second, so a full switch takes about 0.67 s;
        /// curDark eases toward CorruptDarkAt at 0.45 per second.
        /// </summary>
        float curDark, curOn;
        int cap = 9;

        Light follow;
        float failUntil;
        float prefT;
        /// <summary>
        /// A fixed seed gives the same failure and sound sequence on every run.
        /// </summary>
        readonly System.Random rnd = new System.Random(4711);

        void Start()
        {
            int n = lights != null ? lights.Length : 0;
            lw = new float[n]; ld2 = new float[n];
            // The follow light is parented here and starts disabled at zero intensity; LateUpdate
            // enables it once curOn passes 0.01.
            var go = new GameObject("LuzDoJogador");
            go.transform.SetParent(transform, false);
            follow = go.AddComponent<Light>();
            follow.type = LightType.Point;
            follow.color = new Color(0.78f, 0.66f, 1f);
            follow.range = 11f;
            follow.intensity = 0f;
            follow.shadows = LightShadows.None;
            follow.renderMode = LightRenderMode.ForcePixel;
            follow.enabled = false;
            UpdatePrefs();
        }

        void UpdatePrefs()
        {
            // LightPreset gives 6; otherwise Shadows of 2 or more gives 12, else 9, and the result
            // never exceeds 16.
            cap = Mathf.Min(top.Length, GfxPrefs.LightPreset ? 6 : GfxPrefs.Shadows >= 2 ? 12 : 9);
        }

        float R01() { return (float)rnd.NextDouble(); }

        void LateUpdate()
        {
            if (wm == null || lights == null || lw == null) return;
            float dt = Time.deltaTime, t = Time.time;
            prefT -= dt;
            // Preferences are re-read about once per second rather than every frame.
            if (prefT <= 0f) { prefT = 1f; UpdatePrefs(); }

            bool on = wm.CorruptOnMap;
            curOn = Mathf.MoveTowards(curOn, on ? 1f : 0f, dt * 1.5f);

            var pl = wm.player;
            var cam = Camera.main;
            // Distances are measured from the player, else the main camera, else this object.
            Vector3 org = pl != null ? pl.transform.position
                                    : (cam != null ? cam.transform.position : transform.position);
            float dark = on ? wm.CorruptDarkAt(org) : 0f;
            curDark = Mathf.MoveTowards(curDark, dark, dt * 0.45f);

            // Seleciona as CAP mais próximas dentro do alcance (alcance de emissão + 22).
            int n = lights.Length;
            int top_n = 0;
            for (int i = 0; i < n; i++)
            {
                ld2[i] = float.MaxValue;
                if (!on || lights[i] == null) continue;
                float r = range[i] + 22f;
                float d2 = (lpos[i] - org).sqrMagnitude;
                // With range 8 the limit is 30, so a light counts only when d2 is below 900.
                if (d2 >= r * r) continue;
                // A fenda 20 units away has d2 400, ranked as 160, so it beats other kinds up to
                // about 12.6 units away.
                if (kind[i] == 0) d2 *= 0.4f; // prefere as fendas
                ld2[i] = d2;
                // Insertion step: shifts larger entries right so top stays sorted; once full, a
                // new value enters only if it beats the current largest, which drops off.
                if (top_n < cap) { top_n++; int j = top_n - 1; while (j > 0 && top[j - 1] > d2) { top[j] = top[j - 1]; j--; } top[j] = d2; }
                else if (d2 < top[cap - 1])
                {
                    int j = cap - 1; while (j > 0 && top[j - 1] > d2) { top[j] = top[j - 1]; j--; } top[j] = d2;
                }
            }
            // With fewer than cap candidates every in-range light is lit; otherwise the cutoff is
            // the cap-th smallest ranking value.
            float thr = top_n < cap ? float.MaxValue : top[cap - 1];

            // Falha rara: um extintor/opala aceso quase apaga por um instante.
            failT -= dt;
            if (failT <= 0f)
            {
                failT = 4f + R01() * 9f; failIdx = -1;
                // Up to 8 random picks look for a kind 1 or 2 light that is more than half faded
                // in; if none qualifies, no failure runs until the next 4 to 13 s window.
                for (int tries = 0; tries < 8 && n > 0; tries++)
                {
                    int k = rnd.Next(n);
                    if (lw[k] > 0.5f && (kind[k] == 1 || kind[k] == 2)) { failIdx = k; failUntil = t + 0.25f + R01() * 0.5f; break; }
                }
            }

            for (int i = 0; i < n; i++)
            {
                var l = lights[i];
                if (l == null) continue;
                // Lights whose ranking value equals thr are also lit.
                bool want = ld2[i] < float.MaxValue && ld2[i] <= thr;
                // At 1.2 per second a full fade in or out takes about 0.83 s; disabling waits
                // until the weight is nearly zero.
                lw[i] = Mathf.MoveTowards(lw[i], want ? 1f : 0f, dt * 1.2f);
                bool en = lw[i] > 0.001f;
                if (l.enabled != en) l.enabled = en;
                if (!en) continue;

                float ph = phase[i], m;
                switch (kind[i])
                {
                    case 1: // extintor: tremor instável
                        m = 1f + 0.08f * Mathf.Sin(t * 7.3f + ph) + 0.05f * Mathf.Sin(t * 12.9f + ph * 1.7f)
                            + 0.03f * Mathf.Sin(t * 23.1f + ph * 0.6f);
                        break;
                    case 2: // opala: tremor + pisca brusco eventual
                        m = 1f + 0.08f * Mathf.Sin(t * 7.3f + ph) + 0.05f * Mathf.Sin(t * 12.9f + ph * 1.7f);
                        // When the noise dips below 0.22 the opal drops to between 0.18 and 0.38
                        // of its trembling level.
                        if (Mathf.PerlinNoise(t * 1.7f + ph, ph) < 0.22f)
                            m *= 0.18f + 0.2f * Mathf.Abs(Mathf.Sin(t * 37f + ph));
                        break;
                    case 3: // eclipsador: varredura
                    {
                        var p = lpos[i];
                        // The phase shifts with x and z, so the crest sweeps across the map; m
                        // runs from 0.55 at wave 0 to 1.3 at wave 1.
                        float wave = 0.5f + 0.5f * Mathf.Sin(t * 1.1f - (p.x * 0.06f + p.z * 0.045f));
                        m = 0.55f + 0.75f * wave * wave;
                        break;
                    }
                    case 4: // cone: pulso lento
                        m = 1f + 0.12f * Mathf.Sin(t * 1.3f + ph);
                        break;
                    default: // fendas/runas: respiração sutil
                        m = 1f + 0.03f * Mathf.Sin(t * 2.1f + ph);
                        break;
                }
                if (i == failIdx && t < failUntil)
                    m *= 0.12f + 0.25f * Mathf.Abs(Mathf.Sin(t * 41f));
                l.intensity = baseI[i] * m * lw[i];
            }

            // Luz que acompanha o jogador na corrupção.
            if (follow != null)
            {
                bool fon = curOn > 0.01f;
                if (follow.enabled != fon) follow.enabled = fon;
                if (fon)
                {
                    follow.transform.position = org + new Vector3(0f, 2.8f, 0f);
                    // At curOn 1 and curDark 0.5 this gives about 0.75 intensity and a range of
                    // 10.75.
                    follow.intensity = curOn * Mathf.Lerp(0.55f, 0.95f, curDark) * (1f + 0.04f * Mathf.Sin(t * 2.3f));
                    follow.range = Mathf.Lerp(12f, 9.5f, curDark);
                }
            }

            // Below this threshold RenderSettings and sounds are left untouched.
            if (curOn <= 0.001f) return;

            // Escuridão da caverna: escura quando fechada, mais suave quando aberta.
            if (open)
            {
                // The blend factor is curOn, so at curOn 1 fog distances jump straight to target,
                // while fog colour closes 85 percent of the remaining gap each frame.
                RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, new Color(0.2f, 0.09f, 0.3f), 0.85f * curOn);
                RenderSettings.fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, 45f, curOn);
                RenderSettings.fogEndDistance = Mathf.Lerp(RenderSettings.fogEndDistance, 190f, curOn);
                RenderSettings.ambientEquatorColor = Color.Lerp(RenderSettings.ambientEquatorColor, new Color(0.34f, 0.24f, 0.44f), curOn);
                RenderSettings.ambientSkyColor = Color.Lerp(RenderSettings.ambientSkyColor, new Color(0.42f, 0.28f, 0.58f), curOn);
                var sun = RenderSettings.sun;
                if (sun != null) sun.intensity = Mathf.Lerp(sun.intensity, Mathf.Min(sun.intensity, 0.62f), curOn);
            }
            else
            {
                Color far = Color.Lerp(new Color(0.075f, 0.03f, 0.11f), new Color(0.012f, 0.006f, 0.02f), curDark);
                RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, far, 0.8f * curOn);
                RenderSettings.fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, Mathf.Lerp(19f, 9f, curDark), curOn);
                RenderSettings.fogEndDistance = Mathf.Lerp(RenderSettings.fogEndDistance, Mathf.Lerp(72f, 44f, curDark), curOn);
                // Teto para o ambient preto-violeta: nunca clareia, só limita.
                Color eqCap = Color.Lerp(new Color(0.16f, 0.12f, 0.22f), new Color(0.07f, 0.05f, 0.1f), curDark);
                Color skCap = Color.Lerp(new Color(0.2f, 0.13f, 0.3f), new Color(0.09f, 0.06f, 0.13f), curDark);
                // MinC only lowers channels, so an already darker ambient stays as it is.
                RenderSettings.ambientEquatorColor = Color.Lerp(RenderSettings.ambientEquatorColor, MinC(RenderSettings.ambientEquatorColor, eqCap), curOn);
                RenderSettings.ambientSkyColor = Color.Lerp(RenderSettings.ambientSkyColor, MinC(RenderSettings.ambientSkyColor, skCap), curOn);
                var sun = RenderSettings.sun;
                if (sun != null) sun.intensity = Mathf.Lerp(sun.intensity, Mathf.Min(sun.intensity, Mathf.Lerp(0.2f, 0.1f, curDark)), curOn);
            }

            if (curOn < 0.5f) return; // som tenso só enquanto está na corrompida

            // Higher darkness drains the timer faster: at curDark 1 the 14 to 34 s interval passes
            // in 7 to 17 s.
            growlT -= dt * (1f + curDark);
            if (growlT <= 0f)
            {
                growlT = 14f + R01() * 20f;
                // Base volume 0.07 to 0.12, scaled per sound below; the third argument varies per
                // sound.
                float vol = 0.07f + R01() * 0.05f;
                switch (rnd.Next(4))
                {
                    case 0: Sfx.PlayAmb(Snd.Thunder, vol, 0.26f + R01() * 0.06f); break;
                    case 1: Sfx.PlayAmb(Snd.Vortex, vol, 0.38f + R01() * 0.08f); break;
                    case 2: Sfx.PlayAmb(Snd.Wind, vol * 1.2f, 0.45f + R01() * 0.1f); break;
                    default: Sfx.PlayAmb(Snd.Creak, vol * 0.8f, 0.5f + R01() * 0.1f); break;
                }
            }

            // Rugido/respiração ocasional, só quando está bem escuro.
            if (curDark > 0.55f)
            {
                // This timer only runs while darkness exceeds 0.55, so it pauses in lighter areas.
                darkT -= dt;
                if (darkT <= 0f)
                {
                    darkT = 7f + R01() * 9f;
                    if (rnd.Next(2) == 0) Sfx.PlayAmb(Snd.Wind, 0.05f + R01() * 0.03f, 1.6f + R01() * 0.3f);
                    else Sfx.PlayAmb(Snd.Vortex, 0.05f + R01() * 0.03f, 0.55f + R01() * 0.1f);
                }
            }
        }

        static Color MinC(Color a, Color b)
        {
            // Keeps alpha from a, so the cap never changes transparency.
            return new Color(Mathf.Min(a.r, b.r), Mathf.Min(a.g, b.g), Mathf.Min(a.b, b.b), a.a);
        }
    }
}
