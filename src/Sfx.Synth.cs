/*
 * Synthesizes the game's sound effects and fallback music sample by sample at startup and stores
 * each one as a mono clip. Make is the common path: it calls a generator lambda once per sample,
 * in order, with the elapsed seconds and the progress through the clip, then clamps the value and
 * uploads the buffer to a new AudioClip. The generators shape their level with Env, filter through
 * LP instances that keep state between samples, and draw from the shared Noise stream. The filter
 * state and the random draws therefore both depend on every sample being computed exactly once, in
 * order. Build fills the clip table, creates the storm and rain loops, loads or synthesizes the
 * music and starts the menu track, and BuildSocialSounds and BuildComic add more clips to the same
 * table.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    public partial class Sfx
    {
        /// <summary>
        /// One fixed-seed generator feeds every Noise call in every builder. The noise in each clip
        /// therefore depends on how many draws the clips built before it made, so inserting or
        /// reordering a clip changes the waveforms of all later clips, although each run gives the
        /// same result.
        /// </summary>
        static System.Random rng = new System.Random(7);
        /// <summary>
        /// Uniform noise in [-1, 1), mapped from NextDouble's [0, 1) with 2x - 1.
        /// </summary>
        static float Noise() => (float)(rng.NextDouble() * 2 - 1);

        /// <summary>
        /// One-pole low-pass: each call moves the stored output a fraction a of the way toward the
        /// input. An a near 1 passes almost everything, and an a near 0 smooths heavily. The state
        /// lives in the instance, so each generator captures its own LP. Subtracting the output
        /// from the input, as several generators do, gives the matching high-pass.
        /// </summary>
        class LP { float y; public float Run(float x, float a) { y += a * (x - y); return y; } } // filtro 1-polo

        /// <summary>
        /// The lambda gets t, the time in seconds, and p, the progress from 0 up to just below 1.
        /// It is called exactly once per sample in increasing order, and the captured filters and
        /// counters rely on that.
        /// </summary>
        static AudioClip Make(string name, float seconds, Func<float, float, float> fn)
        {
            // The sample count is rounded up, so 0.5 s gives 22050 samples. A zero duration gives
            // an empty buffer, the loop never runs, and the division by seconds is never
            // evaluated.
            int len = Mathf.CeilToInt(seconds * SR);
            var data = new float[len];
            for (int i = 0; i < len; i++)
            {
                float t = i / (float)SR;
                float p = t / seconds;
                // Generators may overshoot, because every sample is hard-clipped to [-1, 1] here.
                data[i] = Mathf.Clamp(fn(t, p), -1f, 1f);
            }
            // The clip has one channel and is not streamed, and SetData copies the finished buffer
            // in from offset 0.
            var c = AudioClip.Create(name, len, 1, SR, false);
            c.SetData(data, 0);
            return c;
        }

        /// <summary>
        /// Envelope over progress p. It rises linearly from 0 to 1 across the first attack
        /// fraction. The rest of the span then falls from 1 to 0, raised to decayPow, so a larger
        /// power fades faster at first. Example: attack 0.02, power 2 and p 0.51 give (0.49 / 0.98)
        /// = 0.5, squared to 0.25. attack must stay below 1, or the decay divides by zero.
        /// </summary>
        static float Env(float p, float attack, float decayPow)
        {
            if (p < attack) return p / attack;
            return Mathf.Pow(1f - (p - attack) / (1f - attack), decayPow);
        }

        /// <summary>
        /// Fills the shared clips table with effects, then sets up the looping storm and rain and
        /// the music. Each generator that needs a filter gets a fresh LP declared just before its
        /// Make call, and only that lambda captures it. This must run after Awake has created the
        /// ambience, rain and music sources, because it assigns their clips, starts the storm loop
        /// and ends with PlayMusic.
        /// </summary>
        void Build()
        {
            // ---- combate ----
            var lp1 = new LP(); clips[Snd.Slash] = Make("slash", 0.22f, (t, p) =>
            {
                // Slash is high-passed noise. The low-pass coefficient that is subtracted falls
                // from 0.6 to 0.05 over the clip, and the next line halves it again. The high-pass
                // corner therefore slides downward as the swish ends.
                float n = Noise(); float cut = Mathf.Lerp(0.6f, 0.05f, p);
                return (n - lp1.Run(n, cut * 0.5f)) * Env(p, 0.08f, 2.2f) * 0.9f;
            });

            var lp2 = new LP(); clips[Snd.HeavySwing] = Make("heavy", 0.4f, (t, p) =>
            {
                // The low-pass coefficient swells from 0.05 to 0.25 and back along a half sine, so
                // the whoosh is brightest mid-swing. The 40% attack makes it slow, and the gain of
                // 2.2 makes it loud, with any overshoot clipped by Make.
                float n = Noise(); float ctr = Mathf.Lerp(0.05f, 0.25f, Mathf.Sin(p * Mathf.PI));
                return lp2.Run(n, ctr) * Env(p, 0.4f, 1.5f) * 2.2f;
            });

            clips[Snd.Hit] = Make("hit", 0.18f, (t, p) =>
            {
                // Hit is a sine falling from 220 to 70 Hz with a near-instant attack, plus a noise
                // click that loses a factor of e every 1/60 s.
                float f = Mathf.Lerp(220f, 70f, p);
                float tone = Mathf.Sin(2 * Mathf.PI * f * t) * Env(p, 0.01f, 3f);
                float click = Noise() * Mathf.Exp(-t * 60f) * 0.7f;
                return tone * 0.8f + click;
            });

            var lp3 = new LP(); clips[Snd.HeavyHit] = Make("heavyhit", 0.45f, (t, p) =>
            {
                // The sweep follows sqrt(p), so most of the drop from 140 to 38 Hz happens early.
                // At p 0.25 it is already halfway, at 89 Hz.
                float f = Mathf.Lerp(140f, 38f, Mathf.Sqrt(p));
                float tone = Mathf.Sin(2 * Mathf.PI * f * t) * Env(p, 0.005f, 2.5f);
                float body = lp3.Run(Noise(), 0.35f) * Mathf.Exp(-t * 18f) * 1.6f;
                // This clamp limits the mix before it returns, and the clamp inside Make then
                // changes nothing further.
                return Mathf.Clamp((tone * 1.1f + body) * 1.2f, -1f, 1f);
            });

            var lp4 = new LP(); clips[Snd.WallSlam] = Make("wallslam", 0.7f, (t, p) =>
            {
                float f = Mathf.Lerp(90f, 30f, Mathf.Sqrt(p));
                // Three layers: a boom falling from 90 to 30 Hz, a low-passed crunch with a
                // slightly slower envelope, and a raw noise tail that is down to about 14% after
                // 50 ms.
                float boom = Mathf.Sin(2 * Mathf.PI * f * t) * Env(p, 0.003f, 2f);
                float crunch = lp4.Run(Noise(), 0.15f) * Env(p, 0.02f, 1.6f) * 2.5f;
                float tail = Noise() * Mathf.Exp(-t * 40f);
                return Mathf.Clamp(boom * 1.2f + crunch + tail * 0.6f, -1f, 1f);
            });

            var lp5 = new LP(); clips[Snd.Thunder] = Make("thunder", 1.8f, (t, p) =>
            {
                // Thunder starts with a crack of raw noise that fades over about 40 ms. A heavily
                // low-passed rumble (coefficient 0.03) follows, boosted by 6 to restore its level,
                // and wobbles between 0.7 and 1.0 through a 13 rad/s sine.
                float rumble = Noise() * Mathf.Exp(-t * 25f);
                float body = lp5.Run(Noise(), 0.03f) * 6f * Env(p, 0.05f, 1.2f) * (0.7f + 0.3f * Mathf.Sin(t * 13f));
                return Mathf.Clamp(rumble * 0.8f + body, -1f, 1f);
            });

            var lp6 = new LP(); clips[Snd.Explosion] = Make("explosion", 1.1f, (t, p) =>
            {
                // The low-pass over the noise closes from 0.5 to 0.02, so the blast darkens as it
                // fades. A sub sine falling from 80 to 25 Hz sits underneath.
                float cut = Mathf.Lerp(0.5f, 0.02f, p);
                float boom = lp6.Run(Noise(), cut);
                float sub = Mathf.Sin(2 * Mathf.PI * Mathf.Lerp(80f, 25f, p) * t) * Env(p, 0.005f, 2f);
                return Mathf.Clamp(boom * 2.5f * Env(p, 0.005f, 1.8f) + sub, -1f, 1f);
            });

            clips[Snd.Bolt] = Make("bolt", 0.25f, (t, p) =>
            {
                // The pitch falls and wobbles by 3%. The buzz is a square wave taken from the
                // sine's sign, and the body is a sine an octave below it.
                float f = Mathf.Lerp(1400f, 500f, p) * (1f + 0.03f * Mathf.Sin(t * 120f)); // trinado
                float buzz = Mathf.Sign(Mathf.Sin(2 * Mathf.PI * f * t)) * 0.25f;
                float body = Mathf.Sin(2 * Mathf.PI * f * 0.5f * t) * 0.4f;
                return (buzz + body) * Env(p, 0.02f, 2f);
            });

            // ---- movimento e magia ----
            var lp7 = new LP(); clips[Snd.Dash] = Make("dash", 0.3f, (t, p) =>
            {
                // This is the reverse sweep to Slash: the high-pass coefficient rises from 0.02 to
                // 0.4, so the noise thins toward the end. A half-sine swell keeps both ends
                // silent.
                float n = Noise(); float cut = Mathf.Lerp(0.02f, 0.4f, p);
                return (n - lp7.Run(n, cut)) * Mathf.Sin(p * Mathf.PI) * 0.9f;
            });

            clips[Snd.UltCharge] = Make("ultcharge", 0.75f, (t, p) =>
            {
                float f = Mathf.Lerp(200f, 1600f, p * p); // acelera perto do fim
                float tone = Mathf.Sin(2 * Mathf.PI * f * t) * 0.4f + Mathf.Sin(2 * Mathf.PI * f * 1.5f * t) * 0.25f;
                float hiss = Noise() * 0.15f * p;
                // The sound fades in over the first quarter (p times 4) and stays at full level
                // until p 0.92. It then fades linearly over the last 8%, so at p 0.96 the factor
                // is 0.5. The tone pair is a pitch and the fifth above it (ratio 1.5).
                return (tone + hiss) * Mathf.Min(1f, p * 4f) * (p > 0.92f ? (1f - p) / 0.08f : 1f);
            });

            var lp8 = new LP(); clips[Snd.UltBoom] = Make("ultboom", 1.6f, (t, p) =>
            {
                // Three layers are summed. A sub sine falls from 70 to 22 Hz, and noise passes a
                // low-pass that closes from 0.6 to 0.02; both follow sqrt(p), so they change
                // fastest early. A faint 880 Hz ring loses a factor of e every quarter second. The
                // layer gains add up past 1, so the sum is clamped.
                var layer = Mathf.Sin(2 * Mathf.PI * Mathf.Lerp(70f, 22f, Mathf.Sqrt(p)) * t) * Env(p, 0.002f, 1.5f) * 1.2f
                    + lp8.Run(Noise(), Mathf.Lerp(0.6f, 0.02f, Mathf.Sqrt(p))) * Env(p, 0.002f, 1.4f) * 2.2f
                    + Mathf.Sin(2 * Mathf.PI * 880f * t) * Mathf.Exp(-t * 4f) * 0.15f;
                return Mathf.Clamp(layer, -1f, 1f);
            });

            clips[Snd.Vortex] = Make("vortex", 2.5f, (t, p) =>
            {
                // The 55 Hz tone's frequency term is multiplied by a wobble between 0.5 and 1.5 at
                // 9 rad/s, with a steady 110.5 Hz tone underneath. The two Min factors fade the
                // sound in over the first sixth of the clip and out over the last sixth.
                float mod = 1f + 0.5f * Mathf.Sin(t * 9f);
                return (Mathf.Sin(2 * Mathf.PI * 55f * mod * t) * 0.5f + Mathf.Sin(2 * Mathf.PI * 110.5f * t) * 0.25f)
                       * Mathf.Min(1f, p * 6f) * Mathf.Min(1f, (1f - p) * 6f) * 0.8f;
            });

            // ---- UI e comédia ----
            clips[Snd.Beep] = Make("beep", 0.18f, (t, p) => Mathf.Sin(2 * Mathf.PI * 880f * t) * Env(p, 0.02f, 2f) * 0.5f);

            // Three fixed partials at 220, 331 and 467 Hz have weights that add to 2.0. Scaling by
            // 0.28 keeps their peak near 0.56, and a short noise strike sits on top.
            clips[Snd.Gong] = Make("gong", 1.4f, (t, p) =>
                (Mathf.Sin(2 * Mathf.PI * 220f * t) + 0.6f * Mathf.Sin(2 * Mathf.PI * 331f * t) + 0.4f * Mathf.Sin(2 * Mathf.PI * 467f * t)) * 0.28f
                * Env(p, 0.005f, 2f) + Noise() * Mathf.Exp(-t * 30f) * 0.3f);

            clips[Snd.Bell] = Make("bell", 2.6f, (t, p) =>
            {
                // Five sine partials each decay exponentially, and the higher ones die faster, at
                // rates from 1.1 up to 7. The first partial is also amplitude-modulated between
                // 0.5 and 1.0 at 2.2 Hz.
                float w = Mathf.Sin(2 * Mathf.PI * 784f * t) * Mathf.Exp(-t * 1.5f) * (0.75f + 0.25f * Mathf.Cos(2 * Mathf.PI * 2.2f * t)) // batimento lento
                        + 0.5f * Mathf.Sin(2 * Mathf.PI * 392f * t) * Mathf.Exp(-t * 1.1f)
                        + 0.45f * Mathf.Sin(2 * Mathf.PI * 2163.84f * t) * Mathf.Exp(-t * 2.6f)  // parciais inarmônicas do sino
                        + 0.25f * Mathf.Sin(2 * Mathf.PI * 4233.6f * t) * Mathf.Exp(-t * 4.5f)
                        + 0.14f * Mathf.Sin(2 * Mathf.PI * 7001.12f * t) * Mathf.Exp(-t * 7f);
                float strike = Noise() * Mathf.Exp(-t * 90f) * 0.25f;
                float atk = Mathf.Clamp01(t / 0.004f); // 4 ms de ataque
                // The closing factor forces the last sixth to zero. Without it, the 392 Hz partial
                // would still be at about 6% when the 2.6 s clip ends.
                return (w * 0.24f + strike) * atk * Mathf.Clamp01((1f - p) * 6f);
            });
            clips[Snd.Victory] = Make("victory", 1.6f, (t, p) =>
            {
                float[] notes = { 523.25f, 659.25f, 783.99f, 1046.5f };
                // The first three notes each last 0.16 s, and the fourth holds from 0.48 s to the
                // end. Capping i at 3 keeps t up to 1.6 s inside the array. Example: t 0.5 gives i
                // 3 and a local time lt of 0.02.
                int i = Mathf.Min(3, (int)(t / 0.16f));
                float lt = t - i * 0.16f;
                float f = notes[i];
                float env = i < 3 ? Mathf.Exp(-lt * 8f) : Mathf.Exp(-lt * 2.2f);
                // The waveform mixes a square and a sine at the note's pitch. The phase uses the
                // global t, not lt, so a note's waveform does not restart at its onset.
                return (Mathf.Sign(Mathf.Sin(2 * Mathf.PI * f * t)) * 0.15f + Mathf.Sin(2 * Mathf.PI * f * t) * 0.35f) * env;
            });

            clips[Snd.Click] = Make("click", 0.06f, (t, p) => Mathf.Sin(2 * Mathf.PI * 1200f * t) * (1f - p) * 0.35f);

            clips[Snd.Poof] = Make("poof", 0.45f, (t, p) =>
            {
                float total = 0f;
                // Five short tones enter 45 ms apart, at 2600, 3010, 3420, 3830 and 4240 Hz. Each
                // sounds only after its own start and decays from that moment at rate 30.
                for (int i = 0; i < 5; i++)
                {
                    float start = i * 0.045f;
                    if (t > start) total += Mathf.Sin(2 * Mathf.PI * (2600 + i * 410) * t) * Mathf.Exp(-(t - start) * 30f) * 0.08f;
                }
                // The noise ramps in over the first 1/60 s before it decays, so the clip does not
                // jump straight to full noise.
                float fur = Noise() * 0.12f * Mathf.Exp(-t * 14f) * Mathf.Clamp01(t * 60f);
                return total + fur;
            });

            clips[Snd.Shatter] = Make("shatter", 0.9f, (t, p) =>
            {
                float total = 0f;
                // Four tones enter 70 ms apart, starting at 2200 Hz in 530 Hz steps, over noise
                // that decays at rate 9.
                for (int i = 0; i < 4; i++)
                {
                    float start = i * 0.07f;
                    if (t > start) total += Mathf.Sin(2 * Mathf.PI * (2200 + i * 530) * t) * Mathf.Exp(-(t - start) * 18f) * 0.25f;
                }
                return total + Noise() * Mathf.Exp(-t * 9f) * 0.5f;
            });

            var lpw = new LP(); clips[Snd.Wind] = Make("wind", 0.6f, (t, p) =>
            {
                // Both the low-pass coefficient and the level follow a half sine, so the gust
                // brightens and swells in the middle and is silent at both ends. The gain of 2.6
                // makes up for the level the filter removes.
                float n = Noise(); float cut = Mathf.Lerp(0.03f, 0.3f, Mathf.Sin(p * Mathf.PI));
                return lpw.Run(n, cut) * 2.6f * Mathf.Sin(p * Mathf.PI);
            });

            clips[Snd.Blink] = Make("blink", 0.3f, (t, p) =>
            {
                // This clip rises from 300 to 2400 Hz. LoadRecorded later reuses it for Portal and
                // WeaponSwap, and for Heal when Heal has no clip of its own.
                float f = Mathf.Lerp(300f, 2400f, p);
                return Mathf.Sin(2 * Mathf.PI * f * t) * Env(p, 0.05f, 1.5f) * 0.45f;
            });

            // Two high sines at 1760 and 2637 Hz ring at rate 7 over a noise burst that dies at
            // rate 50.
            clips[Snd.Counter] = Make("counter", 0.5f, (t, p) =>
                (Mathf.Sin(2 * Mathf.PI * 1760f * t) * 0.3f + Mathf.Sin(2 * Mathf.PI * 2637f * t) * 0.2f) * Mathf.Exp(-t * 7f)
                + Noise() * Mathf.Exp(-t * 50f) * 0.5f);

            // A thud sine falls from 90 to 40 Hz under low-passed noise that decays at rate 12.
            // LoadRecorded reuses this clip for JumpLand.
            var lpl = new LP(); clips[Snd.Land] = Make("land", 0.35f, (t, p) =>
                Mathf.Sin(2 * Mathf.PI * Mathf.Lerp(90f, 40f, p) * t) * Env(p, 0.005f, 2.5f)
                + lpl.Run(Noise(), 0.2f) * Mathf.Exp(-t * 12f));

            clips[Snd.Zap] = Make("zap", 0.35f, (t, p) =>
            {
                // A 60 Hz square buzz is mixed with noise. A 200 rad/s gate, about 32 cycles per
                // second, drops the level to 30% on its negative half.
                float buzz = Mathf.Sign(Mathf.Sin(2 * Mathf.PI * 60f * t)) * 0.3f + Noise() * 0.5f;
                return buzz * (Mathf.Sin(t * 200f) > 0 ? 1f : 0.3f) * Env(p, 0.01f, 1.5f);
            });
            // ---- ambiente: trovoadas distantes em loop ----
            var lpa = new LP(); var lpb = new LP();
            // This four-second loop goes on the ambience source, which Awake left at volume 0. The
            // loop starts playing here, and StormAmbience raises its volume. The rumble uses a
            // very slow low-pass (0.01) with a gain of 8. The edge factor fades the first and last
            // 5%, 0.2 s each, so the loop wraps through silence.
            ambience.clip = Make("storm_loop", 4f, (t, p) =>
            {
                float rumble = lpa.Run(Noise(), 0.01f) * 8f;
                float wind = (Noise() - lpb.Run(Noise(), 0.3f)) * 0.08f;
                float edge = Mathf.Min(1f, Mathf.Min(p, 1f - p) * 20f);
                return (rumble * (0.7f + 0.3f * Mathf.Sin(t * 1.3f)) + wind) * edge;
            });
            ambience.Play();

            // ---- chuva em laço: neblina de fundo + gotejos isolados ----
            var lpr = new LP(); var lpr2 = new LP(); var lpr3 = new LP(); var lpr4 = new LP();
            // The drops use their own generator, seeded 11, so the drop pattern does not depend on
            // the shared Noise stream. dropT is the time of the next drop and dropF the level of
            // the current one, which decays.
            var drops = new System.Random(11); float dropT = 0f; float dropF = 0f;
            float dropAmp = 0f, dropHz = 2000f, dropPhase = 0f; // gotejo corrente
            // This eight-second loop goes on rainSrc. LoadAmbience replaces it when a recorded
            // rain clip exists, and SetRain with Update controls its volume.
            rainSrc.clip = Make("rain_loop", 8f, (t, p) =>
            {
                float n = Noise();
                // The hiss is noise through two low-pass stages in series. The next line then
                // subtracts a very slow 0.004 stage, which leaves a band. mod swings the hiss
                // between 0.7 and 1.0 as the product of two slow sines, so the swell drifts over
                // the loop.
                float smooth = lpr4.Run(lpr.Run(n, 0.03f) * 1.4f, 0.03f);
                float body = smooth - lpr2.Run(smooth, 0.004f); // passa-altas: tira o grave lento
                float mod = 0.85f + 0.15f * Mathf.Sin(t * 0.55f) * Mathf.Sin(t * 0.21f + 1.0f);
                float hiss = body * 1.8f * mod;
                // Once t passes dropT, the next drop is scheduled 30 to 150 ms ahead. It gets a
                // level from 0.02 to 0.05 and a pitch from 900 to 2500 Hz, and its level and phase
                // reset.
                if (t > dropT) { dropT = t + 0.03f + (float)drops.NextDouble() * 0.12f; dropF = 1f; dropAmp = 0.02f + (float)drops.NextDouble() * 0.03f; dropHz = 900f + (float)drops.NextDouble() * 1600f; dropPhase = 0f; } // gota: intervalo, volume e altura sorteados
                // Each sample the drop level shrinks by 0.15%, to about 22% after 1000 samples,
                // and the next line squares it. The phase advances by the frequency divided by SR,
                // so the waveform stays continuous when a new dropHz is drawn.
                dropF *= 0.9985f; dropPhase += dropHz / SR;
                float drop = lpr3.Run(Mathf.Sin(dropPhase * Mathf.PI * 2f) * dropF * dropF * dropAmp, 0.35f);
                // The first and last 2.5% fade, 0.2 s each on this 8 s loop, so the wrap point is
                // silent.
                float edge = Mathf.Min(1f, Mathf.Min(p, 1f - p) * 40f);
                return (hiss + drop) * edge;
            });

            // ---- música: faixas de Resources/Music; as sintetizadas são reserva ----
            battleClip = BuildMusic();
            // The battle and ambient music are always synthesized. Every other track comes from
            // Resources and may be null, and PlayMusic has its own fallbacks for that. Only the
            // tavern track gets a synthesized replacement, so tavernClip is never null after this
            // point.
            ambientClip = BuildAmbient();
            tavernClip = Resources.Load<AudioClip>("Music/TavernToast");
            if (tavernClip == null) tavernClip = BuildTavern();
            // This runs after the combat clips, so the social sounds join the same table, and
            // before Awake calls LoadRecorded, which aliases some of them.
            BuildSocialSounds();
            arenaClip = Resources.Load<AudioClip>("Music/OutOfBreath");
            arena2Clip = Resources.Load<AudioClip>("Music/RecklessTemptation");
            loginClip = Resources.Load<AudioClip>("Music/TheSunbornGrace");
            login2Clip = Resources.Load<AudioClip>("Music/PurifiedByTheWind");
            if (login2Clip == null) login2Clip = Resources.Load<AudioClip>("Music/AncientKingdom");
            horizonClip = Resources.Load<AudioClip>("Music/HorizonOfHope");
            // A missing login track takes the horizon track, and a missing second login track was
            // filled from another resource just above.
            if (loginClip == null) loginClip = horizonClip;
            skyClip = Resources.Load<AudioClip>("Music/HimmelstorsChorus");
            sky2Clip = Resources.Load<AudioClip>("Music/MarchOfANewDawn");
            // When the first sky track is missing, the second one is promoted and sky2Clip is
            // cleared. PlayMusic then sees a single looping track instead of an alternating pair.
            // The party pair below works the same way.
            if (skyClip == null) { skyClip = sky2Clip; sky2Clip = null; }
            fieldsClip = Resources.Load<AudioClip>("Music/FieldsOfValor");
            meadowClip = Resources.Load<AudioClip>("Music/WhatWasLeftOfThePast");
            seaClip = Resources.Load<AudioClip>("Music/VoyageOfTheFlute");
            raceClip = Resources.Load<AudioClip>("Music/ExpeditionersBanger");
            partyClip = Resources.Load<AudioClip>("Music/ANewStartParty");
            party2Clip = Resources.Load<AudioClip>("Music/BoardgameParty");
            if (partyClip == null) { partyClip = party2Clip; party2Clip = null; }
            // Every clip in the Survival folder, which NextSurvival draws from.
            survivalClips = Resources.LoadAll<AudioClip>("Music/Survival");
            bossClip = Resources.Load<AudioClip>("Music/ThisIsMyBattle");
            boss2Clip = Resources.Load<AudioClip>("Music/ExpeditionersOfHope");
            if (bossClip == null) bossClip = Resources.Load<AudioClip>("Music/BossBattle");
            colossusClip = Resources.Load<AudioClip>("Music/ColossusAwakens");
            dungeonClip = Resources.Load<AudioClip>("Music/DungeonStruggle");
            iceClip = Resources.Load<AudioClip>("Music/FrozenBattlefield");
            alpsClip = Resources.Load<AudioClip>("Music/AlpsIsland");
            auriClip = Resources.Load<AudioClip>("Music/ThePrimordialCall");
            ruinsClip = Resources.Load<AudioClip>("Music/RoaringThunder");
            desertClip = Resources.Load<AudioClip>("Music/ThroughDustAndHonor");
            if (desertClip == null) desertClip = Resources.Load<AudioClip>("Music/AmbarDesert");
            forestClip = Resources.Load<AudioClip>("Music/ForestField");
            swampClip = Resources.Load<AudioClip>("Music/SwampOfPeril");
            // The elf track loads the same resource as the login track.
            elfClip = Resources.Load<AudioClip>("Music/TheSunbornGrace");
            // The menu track starts before Awake applies the saved volumes. LoadVolumes later
            // recomputes musicTarget, so the fade-in settles at the saved level.
            PlayMusic(Music.Menu);
        }

        /// <summary>
        /// Synthesizes a loop of 16 four-beat bars at about 0.714 s per beat, roughly 45.7 s, into
        /// one buffer. Each sample sums a chord pad an octave below the chord notes, an arpeggio on
        /// each half beat, a sparse random melody and a low bass. The first and last eighth of a
        /// second fade, so the loop seam is silent.
        /// </summary>
        AudioClip BuildAmbient()
        {
            // pad lento: Am F C G com arpejo e melodia esparsa
            float beat = 0.75f / 1.05f; int chords = 16;
            float total = beat * 4 * chords;
            int len = Mathf.CeilToInt(total * SR);
            var data = new float[len];
            int[][] prog = { new[]{57,60,64}, new[]{53,57,60}, new[]{48,52,55}, new[]{55,59,62} }; // Am F C G
            int[] bassIdx = { 0, 1, 2, 1, 2, 0, 1, 2 }; // arpejo: fundamental, 3ª, 5ª
            float pluckDur = beat / 2f;
            var lpb = new LP();
            var rng = new System.Random(11);
            int[] melody = new int[chords * 8];
            // The melody has one slot per half beat, 128 in all, which exactly covers the 64 beats
            // of the loop. Each slot has an 18% chance of a note index from 0 to 4 and is
            // otherwise -1, a rest. The local generator seeded 11 hides the shared rng, so the
            // melody is the same on every run and does not touch the Noise sequence.
            for (int i = 0; i < melody.Length; i++) melody[i] = rng.NextDouble() < 0.18 ? rng.Next(0, 5) : -1;
            int[] penta = { 69, 72, 74, 76, 79 }; // Lá pentatônica menor
            for (int i = 0; i < len; i++)
            {
                float t = i / (float)SR;
                // c counts four-beat bars. Halving it before indexing holds each chord for two
                // bars, so the 16 bars cycle the progression twice. Example: t 10 s is bar 3,
                // which gives chord index 1.
                int c = (int)(t / (beat * 4));
                int[] ch = prog[(c / 2) % 4];
                int step = (int)(t / pluckDur);
                float st = t - step * pluckDur;
                float v = 0f;
                float swell = 0.5f + 0.5f * Mathf.Sin(t * 0.6f);
                foreach (var n in ch)
                {
                    // The chord notes sound an octave down with a 0.2% vibrato at 5 rad/s, each
                    // with a quieter second harmonic. The swell makes the pad breathe between 60%
                    // and 100%.
                    float tone = Hz(n - 12) * (1f + 0.002f * Mathf.Sin(t * 5));
                    v += (Mathf.Sin(2 * Mathf.PI * tone * t) + 0.3f * Mathf.Sin(2 * Mathf.PI * tone * 2 * t)) * 0.035f * (0.6f + 0.4f * swell);
                }
                // arpejo sobre as notas do acorde
                float hz = Hz(ch[bassIdx[step % bassIdx.Length]] + 12);
                // The arpeggio note comes from the eight-step pattern, an octave above the chord
                // tone, and restarts each half beat with a decay at rate 5.
                float ep = Mathf.Exp(-st * 5f);
                v += (Mathf.Sin(2 * Mathf.PI * hz * t) * 0.09f + Mathf.Sin(2 * Mathf.PI * hz * 2 * t) * 0.025f) * ep;
                // The melody slot is read on the same half-beat step, and the modulo keeps the
                // index in range even at the final samples.
                int mv = melody[step % melody.Length];
                if (mv >= 0)
                {
                    float mh = Hz(penta[mv] + 12);
                    v += Mathf.Sin(2 * Mathf.PI * mh * t) * Mathf.Exp(-st * 3f) * 0.04f;
                }
                // baixo grave, reatacado a cada dois tempos
                float bassHz = Hz(ch[0] - 24);
                // The bass sits two octaves below the chord root. Its envelope restarts every two
                // beats through t modulo two beats, and the low-pass slightly softens the sine.
                float slideT = t % (beat * 2);
                v += lpb.Run(Mathf.Sin(2 * Mathf.PI * bassHz * t), 0.2f) * Mathf.Exp(-slideT * 1.2f) * 0.12f;
                // min(t, total - t) times 8 reaches 1 at an eighth of a second, so both ends fade
                // over 0.125 s.
                float edge = Mathf.Min(1f, Mathf.Min(t, total - t) * 8f);
                data[i] = Mathf.Clamp(v * edge, -1f, 1f);
            }
            var c2 = AudioClip.Create("ambient_loop", len, 1, SR, false);
            c2.SetData(data, 0);
            return c2;
        }

        /// <summary>Sons de tiro, arco, mineração, ferraria, loot, corda, bebida e afins.</summary>
        void BuildSocialSounds()
        {
            // tiro: estalo + estampido grave seco + tom descendente
            var lsh = new LP();
            // A noise crack decays at rate 60 and a low-passed boom with gain 3 at rate 14. A sine
            // falling from 180 to 60 Hz joins them, and the whole mix is scaled by 0.8.
            clips[Snd.Shot] = Make("shot", 0.35f, (t, p) =>
            {
                var b = Noise() * Mathf.Exp(-t * 60f);
                var bo = lsh.Run(Noise(), 0.12f) * 3f * Mathf.Exp(-t * 14f);
                return (b * 0.7f + bo + Mathf.Sin(2 * Mathf.PI * Mathf.Lerp(180f, 60f, p) * t) * 0.3f * Mathf.Exp(-t * 20f)) * 0.8f;
            });
            // arco: vibração da corda + zunido ao soltar
            clips[Snd.BowShot] = Make("bowshot", 0.4f, (t, p) =>
            {
                // The string starts 40 Hz sharp and settles to 220 Hz within tens of milliseconds
                // as it decays. The strum is a Gaussian bump of noise centered 80 ms in and about
                // a tenth of a second wide.
                var body = Mathf.Sin(2 * Mathf.PI * (220f + 40f * Mathf.Exp(-t * 20f)) * t) * Mathf.Exp(-t * 14f) * 0.5f;
                var strum = Noise() * Mathf.Exp(-Mathf.Pow((t - 0.08f) * 18f, 2)) * 0.35f;
                return body + strum;
            });
            // mineração: clique metálico seco (dois tons) + ruído de impacto
            clips[Snd.Mine] = Make("mine", 0.3f, (t, p) =>
                (Mathf.Sin(2 * Mathf.PI * 1250f * t) * 0.4f + Mathf.Sin(2 * Mathf.PI * 2730f * t) * 0.2f) * Mathf.Exp(-t * 25f)
                + Noise() * Mathf.Exp(-t * 40f) * 0.5f);
            // ferraria: martelada com decaimento exponencial + transiente
            clips[Snd.Anvil] = Make("anvil", 0.9f, (t, p) =>
                (Mathf.Sin(2 * Mathf.PI * 880f * t) * 0.35f + Mathf.Sin(2 * Mathf.PI * 1777.6f * t) * 0.2f + Mathf.Sin(2 * Mathf.PI * 2640f * t) * 0.1f) * Mathf.Exp(-t * 5f)
                + Noise() * Mathf.Exp(-t * 60f) * 0.6f);
            // loot: mini arpejo ascendente (recompensa sonora)
            clips[Snd.Loot] = Make("loot", 0.7f, (t, p) =>
            {
                // The sound has four steps of 0.1 s, and the last one holds from 0.3 s to the end.
                // The decay uses t modulo 0.1, so that last note is re-struck every 100 ms. The
                // whole clip falls to half level by the end.
                var f = t < 0.1f ? 1046f : t < 0.2f ? 1318f : t < 0.3f ? 1568f : 2093f; // C6 E6 G6 C7
                return Mathf.Sin(2 * Mathf.PI * f * t) * 0.3f * Mathf.Exp(-(t % 0.1f) * 12f) * (1f - p * 0.5f);
            });
            // runa/marca: sino místico inarmônico
            clips[Snd.Rune] = Make("rune", 1f, (t, p) =>
            {
                float v = 0;
                // Four partials sound at 660, 880, 1100 and 1320 Hz. Each phase wobbles by up to 2
                // radians at 30 rad/s, and the offset i keeps the partials from wobbling in step.
                for (int i = 0; i < 4; i++) v += Mathf.Sin(2 * Mathf.PI * (660 + i * 220) * t + Mathf.Sin(t * 30 + i) * 2) * 0.1f;
                return v * Env(p, 0.15f, 1.2f);
            });
            // corda (Karplus-Strong): ruído num laço de atraso com média na realimentação, G4 = 392 Hz
            const float plF = 392f;
            // The delay-line length sets the pitch. 44100 / 392 is exactly 112.5, and
            // Mathf.RoundToInt rounds that halfway case to the even value, 112. Max(2, ...) keeps
            // at least two cells, so the next index always differs from the current one.
            int period = Mathf.Max(2, Mathf.RoundToInt(SR / plF));
            var ks = new float[period]; float ksy = 0f;
            // The buffer is filled once, at build time, with noise smoothed by a one-pole step of
            // 0.55.
            for (int i = 0; i < period; i++) { ksy += (Noise() - ksy) * 0.55f; ks[i] = ksy; } // ruído já suavizado
            // The generator captures and changes idx, prev and the buffer, so they rely on the
            // single in-order pass that Make performs.
            int idx = 0; float prev = 0f;
            clips[Snd.Pluck] = Make("pluck", 1.1f, (t, p) =>
            {
                float y = ks[idx];
                int nx = (idx + 1) % period;
                // Each output sample replaces its cell with the average of itself and the next
                // cell, times 0.9965. The loop therefore loses highs and level on every pass. One
                // second is about 394 passes, which brings the 0.9965 factor alone near 0.25.
                ks[idx] = (ks[idx] * 0.5f + ks[nx] * 0.5f) * 0.9965f;
                idx = nx;
                float body = Mathf.Sin(2 * Mathf.PI * 110f * t) * 0.12f * Mathf.Exp(-t * 9f); // corpo grave
                float pick = t < 0.004f ? Noise() * 0.25f * (1f - t / 0.004f) : 0f; // ataque da unha
                float s = y * 1.15f + body + pick;
                // prev smooths the sum of the string, body and pick once more, with a one-pole
                // step of 0.42.
                prev += (s - prev) * 0.42f;
                return prev * Env(p, 0.002f, 1f);
            });
            // bebida: gorgolejo
            var lg = new LP();
            clips[Snd.Glug] = Make("glug", 0.7f, (t, p) =>
            {
                // g is the absolute value of a 22 rad/s sine, about seven pulses per second. It
                // lifts the pitch from 180 toward 300 Hz and gates the level at each peak.
                float g = Mathf.Abs(Mathf.Sin(t * 22f));
                float f = 180f + 120f * g;
                float body = Mathf.Sin(2 * Mathf.PI * f * t) * 0.5f + lg.Run(Noise(), 0.1f) * 1.5f;
                return body * g * Env(p, 0.05f, 1.2f) * 0.7f;
            });
            var lm = new LP(); clips[Snd.Munch] = Make("munch", 0.5f, (t, p) =>
            {
                // The half-wave jaw factor is zero half the time, and squaring it sharpens each
                // chew, at about six chews per second.
                float jaw = Mathf.Max(0f, Mathf.Sin(t * 38f));
                return (Noise() - lm.Run(Noise(), 0.25f)) * jaw * jaw * Env(p, 0.02f, 1.5f) * 0.8f;
            });
            clips[Snd.Coin] = Make("coin", 0.45f, (t, p) =>
            {
                float f = t < 0.08f ? 1568f : 2093f; // dois tons rápidos
                // The second tone's decay restarts at 0.08 s because it is measured from that
                // point.
                return Mathf.Sign(Mathf.Sin(2 * Mathf.PI * f * t)) * 0.18f * Mathf.Exp(-(t < 0.08f ? t : t - 0.08f) * 9f);
            });
            var lc = new LP(); clips[Snd.Cheer] = Make("cheer", 2.2f, (t, p) =>
            {
                // Low-passed noise forms the crowd. Four tones at 300, 373, 446 and 519 Hz sit on
                // top, each phase-modulated at its own slow rate.
                float mob = lc.Run(Noise(), 0.18f) * 2.2f;
                float voice = 0f;
                for (int i = 0; i < 4; i++) voice += Mathf.Sin(2 * Mathf.PI * (300 + i * 73) * t + Mathf.Sin(t * (5 + i)) * 3) * 0.05f;
                return (mob + voice) * Env(p, 0.12f, 1.4f) * 0.8f;
            });
            // The low-pass closes from 0.6 to 0.08, so the noise darkens as it fades. LoadRecorded
            // reuses this clip for WaterStep.
            var ls = new LP(); clips[Snd.Splash] = Make("splash", 0.8f, (t, p) =>
                ls.Run(Noise(), Mathf.Lerp(0.6f, 0.08f, p)) * Env(p, 0.02f, 2f) * 1.2f);
            clips[Snd.Creak] = Make("creak", 0.6f, (t, p) =>
            {
                // A square wave wanders between 30 and 110 Hz at 9 rad/s with a little noise,
                // under a half-sine envelope that is silent at both ends.
                float f = 70f + 40f * Mathf.Sin(t * 9f);
                return (Mathf.Sign(Mathf.Sin(2 * Mathf.PI * f * t)) * 0.12f + Noise() * 0.03f) * Mathf.Sin(Mathf.PI * p);
            });
        }


        /// <summary>
        /// Synthesizes a loop in three beats per bar: 16 bars at 132 beats per minute, about 21.8
        /// s. The downbeat plays a bass note, and the other two beats play a chord stab. A melody
        /// and a noise tick sound on every beat, and both ends fade over 0.125 s.
        /// </summary>
        AudioClip BuildTavern()
        {
            // taverna em 3/4: Dm C Dm Am, baixo, cordas em staccato e violino
            float beat = 60f / 132f; int chords = 16;
            float total = beat * 3 * chords;
            int len = Mathf.CeilToInt(total * SR);
            var data = new float[len];
            int[][] prog = { new[]{50,53,57}, new[]{48,52,55}, new[]{50,53,57}, new[]{45,48,52} };
            int[] penta = { 62, 64, 65, 67, 69, 71, 72, 74 };
            // There is one melody entry per beat, 48 in all, matching the loop's 48 beats. -1 is a
            // rest, and other values index the scale above.
            int[] melody = { 4, -1, 3, 4, 5, 4, 3, -1, 2, 0, -1, -1, 1, -1, 2, 3, 4, 3, 2, -1, 1, 2, -1, -1, 4, -1, 5, 6, 7, 6, 5, -1, 4, 3, -1, 4, 5, 4, 3, 2, 1, 2, 0, -1, -1, -1, -1, -1 };
            var lpk = new LP();
            for (int i = 0; i < len; i++)
            {
                float t = i / (float)SR;
                int step = (int)(t / beat);
                float st = t - step * beat;
                // The bar index is the time divided by three beats. Halving it holds each chord
                // for two bars, so the progression plays twice.
                int c = (int)(t / (beat * 3));
                int[] ch = prog[(c / 2) % 4];
                // sub is the beat's position in the bar. 0 plays the bass an octave below the
                // root, and 1 and 2 play the chord with a third harmonic and a faster decay.
                int sub = step % 3;
                float v = 0f;
                if (sub == 0) { float f = Hz(ch[0] - 12); v += (Mathf.Sin(2 * Mathf.PI * f * t) * 0.3f + Mathf.Sin(2 * Mathf.PI * f * 2 * t) * 0.1f) * Mathf.Exp(-st * 5f); } // baixo forte
                else foreach (var n in ch) { float f = Hz(n); v += (Mathf.Sin(2 * Mathf.PI * f * t) * 0.06f + Mathf.Sin(2 * Mathf.PI * f * 3 * t) * 0.015f) * Mathf.Exp(-st * 9f); } // bouzouki staccato
                int mi = melody[step % melody.Length];
                // Melody notes sound an octave up with a 0.4% vibrato. The envelope ramps in over
                // about 33 ms and then decays slowly, and filtered noise adds a breathy edge.
                if (mi >= 0) { float f = Hz(penta[mi] + 12) * (1f + 0.004f * Mathf.Sin(t * 30)); // violino
                    float env = Mathf.Min(1f, st * 30f) * Mathf.Exp(-st * 2.2f);
                    v += (Mathf.Sin(2 * Mathf.PI * f * t) * 0.07f + lpk.Run(Noise(), 0.05f) * 0.05f) * env; }
                v += Noise() * Mathf.Exp(-st * 40f) * (sub == 0 ? 0.12f : 0.06f); // prato
                float edge = Mathf.Min(1f, Mathf.Min(t, total - t) * 8f);
                data[i] = Mathf.Clamp(v * edge, -1f, 1f);
            }
            var c2 = AudioClip.Create("tavern_loop", len, 1, SR, false);
            c2.SetData(data, 0);
            return c2;
        }

        /// <summary>
        /// Converts a MIDI note number to equal-tempered frequency: note 69 is 440 Hz, and every 12
        /// steps double it. So Hz(57) is 220 and Hz(81) is 880.
        /// </summary>
        static float Hz(int m) => 440f * Mathf.Pow(2f, (m - 69) / 12f);

        /// <summary>
        /// Synthesizes the battle loop: 8 bars of 4 beats at 0.4 s per beat, 12.8 s in all, on a
        /// sixteenth-note grid of 0.1 s. Each sample mixes a kick on every beat, a snare on beats 2
        /// and 4, a hi-hat on every sixteenth, a filtered saw bass, a sine chord pad and a lead of
        /// square and sine.
        /// </summary>
        AudioClip BuildMusic()
        {
            float beat = 0.4f; int bars = 8; int steps = 4;
            int len = Mathf.CeilToInt(beat * steps * bars * SR);
            var data = new float[len];
            int[][] prog = { new[]{50,53,57}, new[]{46,50,53}, new[]{53,57,60}, new[]{48,52,55} };
            int[] penta = { 62, 65, 67, 69, 72, 74, 77, 79 };
            // Sixty-four melody steps at one per sixteenth cover 6.4 s, so the melody plays twice
            // per loop, and -1 entries are rests.
            int[] melody = { 4, -1, 3, 4, 5, -1, 4, 3, 2, -1, 3, -1, 4, -1, -1, -1, 3, -1, 2, 3, 4, -1, 5, 6, 5, -1, 4, -1, 3, -1, -1, -1,
                             4, -1, 3, 4, 5, -1, 6, 7, 6, -1, 5, -1, 4, -1, 5, -1, 6, -1, 5, 4, 3, -1, 2, 1, 2, -1, 3, -1, 4, -1, -1, -1 };
            float step = beat / 4;
            var lpk = new LP(); var lpb = new LP();
            for (int i = 0; i < len; i++)
            {
                float t = i / (float)SR;
                // s is the sixteenth index and within its local time, and b is the beat index and
                // bw its local time. bars_i picks one chord per bar, so the four chords repeat
                // every four bars.
                int s = (int)(t / step);
                float within = (t - s * step);
                int b = (int)(t / beat);
                float bw = t - b * beat;
                int bars_i = (int)(t / (beat * steps));
                var ch = prog[(bars_i) % prog.Length];
                // bumbo em todo tempo: queda rápida de 150 a 45 Hz
                float kf = Mathf.Lerp(150f, 45f, Mathf.Min(1f, bw * 18f));
                // The kick pitch drops from 150 to 45 Hz over the first 1/18 s of each beat. Using
                // bw as the phase restarts the sine on every beat.
                float v = Mathf.Sin(2 * Mathf.PI * kf * bw) * Mathf.Exp(-bw * 14f) * 0.55f;
                // caixa no 2º e 4º tempos
                if (b % 2 == 1) v += Noise() * Mathf.Exp(-bw * 22f) * 0.28f + Mathf.Sin(2 * Mathf.PI * 190f * bw) * Mathf.Exp(-bw * 30f) * 0.15f;
                // chimbal em semicolcheias: ruído passa-altas
                float hn = Noise();
                // The hi-hat is noise minus its 0.7 low-pass, struck every sixteenth and louder on
                // the even ones.
                v += (hn - lpk.Run(hn, 0.7f)) * Mathf.Exp(-within * 80f) * (s % 2 == 0 ? 0.12f : 0.07f);
                // baixo: dente de serra filtrado, oitava acima no último par de semicolcheias do tempo
                float bf = Hz(ch[0] - 12 + ((s / 2) % 4 == 3 ? 12 : 0));
                // The test (s / 2) % 4 == 3 just above holds for sixteenths 6 and 7 of every 8,
                // the last eighth of each two beats, where the bass jumps an octave. The saw maps
                // each cycle's fraction to -1..1.
                float saw = 2f * ((t * bf) % 1f) - 1f;
                // bt restarts every half beat, so the bass is re-attacked on each eighth.
                float bt = t % (beat / 2f);
                v += lpb.Run(saw, 0.08f) * Mathf.Exp(-bt * 6f) * 0.5f;
                foreach (var n in ch) v += Mathf.Sin(2 * Mathf.PI * Hz(n) * t) * 0.045f; // pad do acorde
                // lead: quadrada com vibrato + seno
                int mv = melody[s % melody.Length];
                if (mv >= 0)
                {
                    float mf = Hz(penta[mv]);
                    // The square takes its sign from a sine whose phase wobbles by 0.3 rad at 30
                    // rad/s. Both the square and the plain sine decay from the start of each
                    // sixteenth.
                    float sq = Mathf.Sign(Mathf.Sin(2 * Mathf.PI * mf * t + 0.3f * Mathf.Sin(t * 30f)));
                    v += sq * Mathf.Exp(-within * 5f) * 0.07f + Mathf.Sin(2 * Mathf.PI * mf * t) * Mathf.Exp(-within * 4f) * 0.06f;
                }
                // The layers can sum past 1, so the mix is scaled by 0.8 and clamped.
                data[i] = Mathf.Clamp(v * 0.8f, -1f, 1f);
            }
            var c2 = AudioClip.Create("music_loop", len, 1, SR, false);
            c2.SetData(data, 0);
            return c2;
        }

        /// <summary>
        /// Sawtooth in [-1, 1) that crosses zero on whole cycles: x 0.25 gives 0.5, and x 0.75
        /// gives -0.5.
        /// </summary>
        static float Saw(float t, float f) { float x = t * f; return 2f * (x - Mathf.Floor(x + 0.5f)); }
        /// <summary>
        /// Square wave from the sine's sign, with zero counted as +1, so the output is never 0.
        /// </summary>
        static float Sq(float t, float f) => Mathf.Sin(2 * Mathf.PI * f * t) >= 0 ? 1f : -1f;

        /// <summary>
        /// Adds the comic effects to the same clips table. Awake calls this right after Build, so
        /// it continues the shared Noise sequence from where Build stopped.
        /// </summary>
        void BuildComic()
        {
            var lpA = new LP(); clips[Snd.Quack] = Make("quack", 0.28f, (t, p) =>
            {
                // The source is two saws, at the pitch and its octave, falling from 560 to 380 Hz
                // with a 30 Hz flutter.
                float f = Mathf.Lerp(560f, 380f, p) * (1f + 0.04f * Mathf.Sin(2 * Mathf.PI * 30f * t)); // glote vibrando
                float raw = Saw(t, f) * 0.6f + Saw(t, f * 2) * 0.25f;
                // The filter opens and closes along a half sine that ends near p 0.77. After that
                // it stays at 0.25, because Clamp01 holds p times 1.3 at 1.
                float cut = 0.25f + 0.5f * Mathf.Sin(Mathf.PI * Mathf.Clamp01(p * 1.3f));
                return lpA.Run(raw, cut) * Env(p, 0.04f, 1.4f) * 0.55f;
            });
            clips[Snd.Boing] = Make("boing", 0.55f, (t, p) =>
            {
                // The pitch swings by up to 55% around 210 Hz at 11 Hz, with the swing decaying at
                // rate 5, while drifting up 60 Hz over the clip.
                float f = 210f * (1f + 0.55f * Mathf.Exp(-t * 5f) * Mathf.Sin(2 * Mathf.PI * 11f * t)) + 60f * p; // salto de mola + subida
                return Mathf.Sin(2 * Mathf.PI * f * t) * Env(p, 0.01f, 1.6f) * 0.5f + Mathf.Sin(2 * Mathf.PI * f * 2 * t) * Env(p, 0.01f, 3f) * 0.12f;
            });
            clips[Snd.Squeak] = Make("squeak", 0.2f, (t, p) =>
            {
                float f = Mathf.Lerp(1300f, 1900f, Mathf.Sin(p * Mathf.PI));
                return (Sq(t, f) * 0.3f + Mathf.Sin(2 * Mathf.PI * f * t) * 0.3f) * Env(p, 0.05f, 1.2f) * 0.5f;
            });
            var lpB = new LP(); clips[Snd.Bonk] = Make("bonk", 0.6f, (t, p) =>
            {
                // ressonância inarmônica de metal (4 parciais) + ruído de impacto seco
                float bell = Mathf.Sin(2 * Mathf.PI * 523f * t) * Mathf.Exp(-t * 9f)
                           + 0.6f * Mathf.Sin(2 * Mathf.PI * 1307f * t) * Mathf.Exp(-t * 14f)
                           + 0.4f * Mathf.Sin(2 * Mathf.PI * 2190f * t) * Mathf.Exp(-t * 20f)
                           + 0.25f * Mathf.Sin(2 * Mathf.PI * 3070f * t) * Mathf.Exp(-t * 28f);
                // The thump is filtered noise that is gone within a few milliseconds. The final
                // factor ramps the whole hit in over 2.5 ms.
                var thump = lpB.Run(Noise(), 0.6f) * Mathf.Exp(-t * 120f);
                return (bell * 0.32f + thump * 0.6f) * Mathf.Clamp01(t * 400f);
            });
            clips[Snd.Pop] = Make("pop", 0.12f, (t, p) =>
            {
                // A fast sweep falls from 900 to 140 Hz following sqrt(p), with a noise tick that
                // decays at rate 200.
                float f = Mathf.Lerp(900f, 140f, Mathf.Sqrt(p));
                return Mathf.Sin(2 * Mathf.PI * f * t) * Env(p, 0.02f, 2.4f) * 0.55f + Noise() * Mathf.Exp(-t * 200f) * 0.25f;
            });
            var lpC = new LP(); clips[Snd.Honk] = Make("honk", 0.42f, (t, p) =>
            {
                // The first note plays while p is below 0.45, and the second from 0.5. bend
                // rescales each note's share of the progress to 0..1 for Env. The gate mutes the
                // gap between 0.45 and 0.5, where bend would be negative. Example: p 0.75 gives a
                // bend of 0.5.
                float f = p < 0.45f ? 330f : 262f;
                float bend = p < 0.45f ? p / 0.45f : (p - 0.5f) / 0.5f;
                // quadrada + serra filtradas: som de buzina de borracha
                float raw = Sq(t, f) * 0.35f + Saw(t, f * 1.5f) * 0.2f;
                float gate = (p > 0.45f && p < 0.5f) ? 0f : 1f; // silêncio entre as notas
                return lpC.Run(raw, 0.35f) * gate * Env(Mathf.Clamp01(bend), 0.08f, 0.8f) * 0.55f;
            });
            clips[Snd.Whistle] = Make("whistle", 0.45f, (t, p) =>
            {
                float f = Mathf.Lerp(600f, 1800f, p * p) * (1f + 0.02f * Mathf.Sin(2 * Mathf.PI * 7f * t)); // apito subindo com vibrato
                return Mathf.Sin(2 * Mathf.PI * f * t) * Env(p, 0.05f, 0.9f) * 0.35f;
            });
            var lpD = new LP(); clips[Snd.Slap] = Make("slap", 0.22f, (t, p) =>
            {
                // Bright low-passed noise (0.7) decays at rate 45 with a 180 Hz crack, and the hit
                // ramps in over 1/600 s.
                float body = lpD.Run(Noise(), 0.7f) * Mathf.Exp(-t * 45f);
                float crack = Mathf.Sin(2 * Mathf.PI * 180f * t) * Mathf.Exp(-t * 30f) * 0.4f;
                return (body * 0.8f + crack) * Mathf.Clamp01(t * 600f);
            });
            clips[Snd.Tada] = Make("tada", 0.8f, (t, p) =>
            {
                float[] notes = { 659.25f, 783.99f, 1046.5f };
                // The three notes start at 0, 0.1 and 0.2 s, and the last one holds. |Saw| × 2 − 1
                // turns the sawtooth into a triangle wave.
                int i = Mathf.Min(2, (int)(t / 0.1f));
                float lt = t - i * 0.1f;
                float f = notes[i];
                float env = i < 2 ? Mathf.Exp(-lt * 14f) : Mathf.Exp(-lt * 3.5f);
                return (Mathf.Abs(Saw(t, f)) * 2f - 1f) * 0.3f * env + Mathf.Sin(2 * Mathf.PI * f * t) * 0.2f * env;
            });
        }
    }
}
