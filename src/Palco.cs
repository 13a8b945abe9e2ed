/*
 * Runs the sky-area stage show and the pieces that react to it. StageShow, reachable through the
 * static I, starts its clip when the player comes near. Each frame it reads the clip's spectrum to
 * get a smoothed Level, a detected Beat count and a decaying Pulse, and these drive its LED
 * panels, spotlights and particle bursts. StageFan polls StageShow.I's Playing and Pulse to make
 * audience models dance. SupremeScreen is separate static state for a timed overlay: Begin starts
 * it, End asks for the outro, and Tick reports progress and clears the theme once the outro is
 * over.
 */
using System;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public class ChatLine { public string who, text; public Color color; public float time; public bool adm; }

    // Modelo de artista do palco.
    public class StageArtist
    {
        public string name, title, song;
        public string[] lines;
        public Func<CharacterLook> look;
        public Action<CharacterModel> extras;   // instrumento/extras montados no modelo
    }

    // ============ PALCO ==============================================
    public class StageShow : MonoBehaviour
    {
        public static StageShow I;
        public AudioSource src;
        public Vector3 center;
        public Renderer[] panels;
        public int panelCols, panelRows;
        public Light[] spots;
        public Transform[] spotPivots;
        public Vector3[] sparkAt;
        private float startTime;
        private bool registered;
        private float panelTick;
        /// <summary>
        /// The spectrum buffer receives 256 bins per GetSpectrumData call; Unity requires a
        /// power-of-two length for it.
        /// </summary>
        private readonly float[] spec = new float[256];
        /// <summary>
        /// avg is the slowly tracked bass level that each new bass reading is compared against to
        /// detect a beat.
        /// </summary>
        private float avg = 0.001f;
        /// <summary>
        /// Starting far in the past lets the very first beat pass the 0.27 s gap check.
        /// </summary>
        private float lastBeat = -9f;
        /// <summary>
        /// Smoothed seconds between beats; 0.45 is about 133 bpm.
        /// </summary>
        private float interval = 0.45f;
        public bool Playing => src != null && src.isPlaying;
        public int Beat { get; private set; }
        public float Pulse { get; private set; }       // decai após a batida
        public float Level { get; private set; }
        /// <summary>
        /// Fraction of the beat interval elapsed since the last beat, with the interval floored at
        /// 0.25 s. Example: interval 0.5 and 0.25 s since the beat gives 0.5.
        /// </summary>
        public float BeatPhase =>
            Mathf.Clamp01((Time.time - lastBeat) / Mathf.Max(0.25f, interval));
        void Awake() { I = this; }
        void OnDestroy()
        {
            if (I == this) I = null;
            BardSong.External.Remove(src);
        }

        void Update()
        {
            if (src == null) return;
            WorldMode w = WorldMode.I;
            Fighter p = w != null ? w.player : null;
            bool near = false;
            if (w != null && w.inSky && p != null)
            {
                Vector3 dd = p.transform.position - center; dd.y = 0;
                float d = dd.magnitude;
                // Hysteresis: the music only starts within 85 units but keeps playing out to 110,
                // so a player standing at 100 doesn't make it toggle.
                near = d < 85f || (Playing && d < 110f);
            }
            // toca em loop por conta própria, fora do BardSong (nada de loop automático);
            // quando o bardo toca outra música, o palco cala e deixa a boate pra ele.
            if (near && !Playing && src.clip != null)
            {
                // Every start replays from the beginning and resets Beat, so the panel modes
                // restart at mode 0.
                src.time = 0f; src.Play();
                startTime = Time.time; Beat = 0;
                // The flag keeps src from being added to BardSong.External more than once;
                // OnDestroy removes it.
                if (!registered) { BardSong.External.Add(src); registered = true; }
            }
            else if (!near && Playing) src.Stop();
            // Example: master 1 and music 0.6 give Clamp01(0.75) times 0.8, so a volume of 0.6.
            src.volume = 0.8f * Mathf.Clamp01(Sfx.VolMaster * Sfx.VolMusic * 1.25f);

            float dt = Time.deltaTime;
            // Pulse falls 3.2 per second, so a beat's value of 1 fades out in about 0.31 s.
            Pulse = Mathf.MoveTowards(Pulse, 0f, dt * 3.2f);
            if (Playing)
            {
                src.GetSpectrumData(spec, 0, FFTWindow.BlackmanHarris);
                float bass = 0f, total = 0f;
                // Bass sums bins 1–7 and total sums bins 1–119; bin 0 is left out of both.
                for (int i = 1; i < 8; i++) bass += spec[i];
                for (int i = 1; i < 120; i++) total += spec[i];
                Level = Mathf.Lerp(Level, Mathf.Clamp01(total * 6f), dt * 8f);
                // avg follows bass at a rate of 1.6 per second, so a sudden bass peak can rise
                // above 1.35 times it and count as a beat.
                avg = Mathf.Lerp(avg, bass, dt * 1.6f);
                // batida: pico de graves acima da média, com refratário (~220 bpm máx)
                if (bass > avg * 1.35f && bass > 0.004f && Time.time - lastBeat > 0.27f)
                {
                    float gap = Time.time - lastBeat;
                    // Only gaps under 1.2 s update the interval, so pauses in the music don't
                    // stretch it. Each beat moves the interval 25% toward the gap: 0.45 with a gap
                    // of 0.5 becomes 0.4625.
                    if (gap < 1.2f) interval = Mathf.Lerp(interval, gap, 0.25f);
                    lastBeat = Time.time;
                    Beat++; Pulse = 1f;
                    OnBeat();
                }
            }
            else Level = Mathf.Lerp(Level, 0f, dt * 3f);

            AnimatePanels(dt);
            AnimateSpots(near);
        }

        void OnBeat()
        {
            if (sparkAt == null) return;
            // Sparks fire on every 4th beat; the colour turns red on every 8th beat and white
            // otherwise.
            if (Beat % 4 == 0)
                foreach (var sp in sparkAt)
                    Fx.Burst(sp, Beat % 8 == 0 ? new Color(1f, 0.25f, 0.35f) : Color.white, 10,
                        7f, 0.12f, 0.9f, 6f, 1.6f, new Color(1f, 0.6f, 0.75f));
            if (Beat % 16 == 0 && WorldMode.I != null)
                Fx.Text("♪", center + new Vector3(UnityEngine.Random.Range(-3f, 3f), 4.2f, 2f),
                    new Color(1f, 0.45f, 0.55f), 1.2f, 1.6f);
        }

        void AnimatePanels(float dt)
        {
            if (panels == null) return;
            panelTick += dt;
            if (panelTick < 0.05f) return;       // ~20 fps: LED de luz, nunca repinta a 200 Hz
            panelTick = 0f;
            float t = Time.time;
            int mode = (Beat / 16) % 3;          // troca o visual a cada 16 batidas
            for (int x = 0; x < panelCols; x++)
                for (int y = 0; y < panelRows; y++)
                {
                    // Panels are stored column by column, so the array needs at least panelCols ×
                    // panelRows entries. Example: with 4 rows, x=2, y=1 reads index 9.
                    int i = x * panelRows + y;
                    Renderer r = panels[i];
                    if (r == null) continue;
                    Color c;
                    if (!Playing)
                    {
                        float dim = 0.25f + 0.15f * Mathf.Sin(t * 1.2f + x * 0.5f);
                        c = new Color(0.55f * dim + 0.08f, 0.05f, 0.12f * dim + 0.05f);
                    }
                    else if (mode == 0)
                    {   // barras do equalizador
                        // Bars are mirrored around the centre column. With 10 columns, x=5 reads
                        // bin 2 and x=0 reads bin 22.
                        int bin = Mathf.Clamp(Mathf.Abs(x - panelCols / 2) * 4 + 2, 1, 200);
                        // h is a lit height in rows, and a cell lights when y < h. A Level of 1
                        // alone fills 60% of the rows.
                        float h = Mathf.Clamp01(spec[bin] * 60f + Level * 0.6f) * panelRows;
                        c = y < h ? Color.Lerp(new Color(1f, 0.12f, 0.25f), Color.white, y / (float)panelRows * 0.5f)
                                  : new Color(0.12f, 0.02f, 0.06f);
                    }
                    else if (mode == 1)
                    {   // ondas
                        float w = Mathf.Sin(x * 0.55f - t * 4f + y * 0.3f) * 0.5f + 0.5f;
                        c = Color.Lerp(new Color(0.5f, 0.02f, 0.12f), new Color(1f, 0.4f, 0.6f), w) * (0.6f + Pulse * 0.5f);
                    }
                    else
                    {   // X que pulsa na batida
                        // Cells near the centre row, the centre column or either diagonal form the
                        // cross, which flashes toward white with Pulse.
                        float dx = Mathf.Abs(x - (panelCols - 1) / 2f), dy = Mathf.Abs(y - (panelRows - 1) / 2f);
                        if (dx < 0.6f || dy < 0.6f || Mathf.Abs(dx - dy) < 0.6f)
                            c = Color.Lerp(new Color(0.9f, 0.1f, 0.2f), Color.white, Pulse);
                        else c = new Color(0.1f, 0.02f, 0.06f) + new Color(0.25f, 0.03f, 0.08f) * Pulse;
                    }
                    // Reading Renderer.material gives each panel its own material instance, so
                    // panels are coloured independently.
                    r.material.color = c;   // LED: cor plana, sem emissão/lightmap
                }
        }

        void AnimateSpots(bool near)
        {
            if (spots == null) return;
            float t = Time.time;
            for (int i = 0; i < spots.Length; i++)
            {
                var l = spots[i];
                if (l == null) continue;
                // Lights are only on while the player is near and the music plays; disabled lights
                // skip all the work below.
                l.enabled = near && Playing;
                if (!l.enabled) continue;
                l.intensity = 2.4f + Pulse * 3.5f;
                l.color = Color.Lerp(i % 2 == 0 ? new Color(1f, 0.15f, 0.3f) : new Color(1f, 0.55f, 0.75f),
                    Color.white, Pulse * 0.35f);
                // spotPivots is indexed by the same i, so it must be at least as long as spots.
                // The base yaw (i - 1.5) × 12 spreads four spots to -18, -6, 6 and 18 degrees.
                if (spotPivots != null && spotPivots[i] != null)
                    spotPivots[i].localRotation = Quaternion.Euler(70f + Mathf.Sin(t * 0.9f + i) * 14f,
                        (i - 1.5f) * 12f + Mathf.Sin(t * 0.7f + i * 2f) * 22f, 0f);
            }
        }
    }

    // Plateia: pulam/dançam quando rola música na boate.
    public class StageFan : MonoBehaviour
    {
        public CharacterModel model;
        /// <summary>
        /// Shifts this fan's sine timing so neighbouring fans don't move in unison.
        /// </summary>
        public float offset;
        void Update()
        {
            if (model == null) return;
            StageShow s = StageShow.I;
            bool on = s != null && s.Playing;
            float p = on ? s.Pulse : 0f;
            float t = Time.time + offset;
            model.hips.localPosition = new Vector3(0,
                model.hipsY + (on ? p * 0.12f : Mathf.Sin(t * 2f) * 0.01f), 0);
            if (on)
            {
                model.armR.localRotation = Quaternion.Euler(-150f + Mathf.Sin(t * 5f) * 25f, 0, 15f + Mathf.Sin(t * 5f) * 20f);
                model.armL.localRotation = Quaternion.Euler(-20f - p * 60f, 0, -10);
                model.torso.localRotation = Quaternion.Euler(-4f, Mathf.Sin(t * 2.5f) * 8f, 0);
            }
            else
            {
                model.armR.localRotation = Quaternion.Euler(-10, 0, 8);
                model.armL.localRotation = Quaternion.Euler(-5, 0, -8);
                model.torso.localRotation = Quaternion.identity;
            }
        }
    }

    // ============ EFEITO SUPREMO (cutscene por arma) =================
    // Overlay 2D exibido a cada ataque supremo: arma e nome em destaque.
    public static class SupremeScreen
    {
        public const float IntroDur = 1.9f, OutroDur = 1.2f;
        public static int Theme = -1;
        public static string Title = "", Sub = "";
        /// <summary>
        /// -99 marks "not set"; Tick treats any EndAt ≤ 0 as no outro started.
        /// </summary>
        public static float StartAt = -99f, EndAt = -99f;
        /// <summary>
        /// When true, the outro starts by itself as soon as the intro ends.
        /// </summary>
        static bool autoEnd;

        public static void Begin(int weapon, string title, string sub, float duration)
        {
            Theme = weapon; Title = title ?? ""; Sub = sub ?? "";
            StartAt = Time.unscaledTime; EndAt = -99f;
            // A duration near zero means the overlay ends after its intro; otherwise it waits for
            // End.
            autoEnd = duration <= 0.01f;
            Sfx.Play(Snd.UltBoom, 0.5f, 1.25f, 0f); Fx.Shake(0.55f, 0.4f);
        }
        public static void End()
        {
            if (Theme < 0) return;
            // An End that arrives during the intro is deferred by setting autoEnd, so the intro
            // always plays in full.
            if (Time.unscaledTime - StartAt < IntroDur) { autoEnd = true; return; }
            EndAt = Time.unscaledTime; Fx.Shake(0.3f, 0.25f);
        }
        /// Retorna true enquanto a cutscene está ativa; sai relatando quanto da intro/outro passou.
        public static bool Tick(out float intro, out float outro)
        {
            float now = Time.unscaledTime;
            intro = now - StartAt;
            // Example: Begin at 10 and End at 11 sets autoEnd; at 11.9 EndAt becomes 11.9, the
            // outro runs until 13.1, and then Theme returns to -1.
            if (autoEnd && intro >= IntroDur && EndAt < 0f) { EndAt = StartAt + IntroDur; autoEnd = false; }
            outro = EndAt > 0f ? now - EndAt : -1f;
            if (Theme < 0) return false;
            // Also returns false after the intro while no outro has started; Theme stays set in
            // that case, so a later End still starts the outro.
            if (intro > IntroDur && (outro < 0f || outro > OutroDur))
            {
                if (outro > OutroDur) Theme = -1;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Unlisted indices fall back to the default gold colour.
        /// </summary>
        public static Color ThemeColor(int w)
        {
            switch (w)
            {
                case 8:  return new Color(1f, 0.45f, 0.12f);      // incêndio
                case 13: return new Color(1f, 0.62f, 0.22f);      // lava/magma
                case 2:  return new Color(0.72f, 0.3f, 1f);       // nebulosa
                case 0:  return new Color(0.6f, 0.9f, 1f);        // estelar
                case 11: return new Color(0.62f, 0.3f, 1f);       // singular
                case 7:  return new Color(1f, 0.08f, 0.14f);      // supernova
                case 10: return new Color(1f, 0.88f, 0.5f);       // gênese dourada
                case 41: return new Color(0.29f, 0.66f, 1f);      // doom
                default: return new Color(1f, 0.86f, 0.42f);
            }
        }
    }
}
