using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Local ambient performances: bards play their instrument track on a 3D
    // AudioSource attached to the fighter.
    //
    // Whoever is singing announces it through Shared; listeners elsewhere start
    // the same track locally. Each side computes hearing from its own listener
    // position. Beyond the source's max distance (60m) the linear rolloff has
    // already faded the track out.
    public static class BardSong
    {
        static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
        static readonly Dictionary<Fighter, AudioSource> playing = new Dictionary<Fighter, AudioSource>();
        // Other systems can register their sources here so scene music ducks
        // under them as well.
        public static readonly List<AudioSource> External = new List<AudioSource>();

        public static AudioClip Clip(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Failed loads are cached as null too, so a missing clip is not reloaded on every
            // call.
            if (!clips.TryGetValue(name, out AudioClip c))
            {
                c = Resources.Load<AudioClip>("Music/" + name);
                clips[name] = c;
            }
            return c;
        }

        public static float Length(string name)
        {
            AudioClip c = Clip(name);
            return c != null ? c.length : 0f;
        }

        // Backing track: a looping music track layered over the scene music.
        // Plays while `on`, fades back out otherwise. Uses its own 2D source,
        // so it is heard the same from anywhere.
        static AudioSource overlay;
        static string overlayName;
        // Raised when a local fighter starts (true) or stops (false) a song.
        public static System.Action<Fighter, string, bool> Shared;
        public static void Overlay(string name, bool on, float volume = 0.7f)
        {
            if (on)
            {
                if (overlay == null)
                {
                    var go = new GameObject("OverlaySong");
                    Object.DontDestroyOnLoad(go);
                    overlay = go.AddComponent<AudioSource>();
                    overlay.playOnAwake = false; overlay.loop = true; overlay.spatialBlend = 0f;
                }
                // Fade-in runs at 1.5 volume per second of unscaled time, so it keeps working
                // while the game is paused; callers must keep calling every frame.
                overlay.volume = Mathf.MoveTowards(overlay.volume,
                    volume * Mathf.Clamp01(Sfx.VolMaster * Sfx.VolMusic * 1.25f),
                    Time.unscaledDeltaTime * 1.5f);
                if (!overlay.isPlaying || overlayName != name)
                {
                    AudioClip c = Clip(name);
                    if (c == null) return;
                    // A new or changed track restarts from zero volume, so the MoveTowards above
                    // ramps it in on later calls instead of jumping to full.
                    overlay.clip = c; overlayName = name; overlay.time = 0f; overlay.volume = 0f;
                    overlay.Play();
                }
            }
            else if (overlay != null && overlay.isPlaying)
            {
                // Fade-out is slower, 0.8 per second: from 0.7 it takes about 0.9s to reach the
                // stop threshold.
                overlay.volume = Mathf.MoveTowards(overlay.volume, 0f, Time.unscaledDeltaTime * 0.8f);
                if (overlay.volume <= 0.001f) overlay.Stop();
            }
        }

        // 1.0 = scene music at full; lower = a song is playing near the camera.
        public static float MusicDuck()
        {
            // The backing track overrides distance checks and always holds scene music at 0.12.
            if (overlay != null && overlay.isPlaying) return 0.12f;
            if (playing.Count == 0 && External.Count == 0) return 1f;
            Camera cam = Camera.main;
            if (cam == null) return 1f;
            Vector3 p = cam.transform.position;
            float duck = 1f;
            foreach (AudioSource src in External)
            {
                if (src == null || !src.isPlaying) continue;
                // Hearing falls from 0 inside minDistance to 1 at maxDistance; for a bard (22m to
                // 60m), a camera 41m away gives d = 0.5 and a duck of about 0.68.
                float d = Mathf.Clamp01((Vector3.Distance(p, src.transform.position) - src.minDistance)
                                        / Mathf.Max(1f, src.maxDistance - src.minDistance));
                // External sources duck harder, down to 0.2, than bard songs, which stop at 0.35;
                // the loudest nearby source wins via Min.
                duck = Mathf.Min(duck, Mathf.Lerp(0.2f, 1f, d));
            }
            foreach (KeyValuePair<Fighter, AudioSource> kv in playing)
            {
                AudioSource src = kv.Value;
                if (src == null || !src.isPlaying) continue;
                float d = Mathf.Clamp01((Vector3.Distance(p, src.transform.position) - src.minDistance)
                                        / Mathf.Max(1f, src.maxDistance - src.minDistance));
                duck = Mathf.Min(duck, Mathf.Lerp(0.35f, 1f, d));
            }
            return duck;
        }

        public static bool IsPlaying(Fighter f) =>
            f != null && playing.TryGetValue(f, out AudioSource src) && src != null && src.isPlaying;

        public static bool Play(Fighter f, string name, bool share = true, float volume = 0.6f)
        {
            if (f == null) return false;
            // Replacing a song never announces a stop, so listeners only see the new start; the
            // old source is removed without a fade so two tracks never overlap on one fighter.
            Stop(f, share: false, fade: 0f);
            AudioClip clip = Clip(name);
            if (clip == null) return false;

            var go = new GameObject("BardSong");
            go.transform.SetParent(f.transform, false);
            // Raised 1.4m so the sound comes from about head height rather than the feet.
            go.transform.localPosition = Vector3.up * 1.4f;
            var src = go.AddComponent<AudioSource>();
            src.clip = clip; src.loop = false; src.playOnAwake = false;
            src.spatialBlend = 1f; src.rolloffMode = AudioRolloffMode.Linear;
            src.minDistance = 22f; src.maxDistance = 60f; src.dopplerLevel = 0f;
            src.volume = volume * Mathf.Clamp01(Sfx.VolMaster * Sfx.VolMusic * 1.25f);
            src.Play();
            playing[f] = src;
            // Remote fighters never rebroadcast, so a song received from elsewhere is not echoed
            // back.
            if (share && !f.remotePlayer) Shared?.Invoke(f, name, true);
            return true;
        }

        public static void Stop(Fighter f, bool share = true, float fade = 0.5f)
        {
            if (f == null) return;
            if (playing.TryGetValue(f, out AudioSource src))
            {
                playing.Remove(f);
                if (src != null)
                {
                    // A source that already finished is destroyed at once; fading only applies
                    // while it is still audible, and a fade of zero or less skips SongFade
                    // entirely.
                    if (fade <= 0f || !src.isPlaying) Object.Destroy(src.gameObject);
                    else src.gameObject.AddComponent<SongFade>().Begin(fade);
                }
            }
            if (share && !f.remotePlayer) Shared?.Invoke(f, "", false);
        }

        // small helper: fade volume to zero then self-destruct; it is unparented
        // so it may outlive the singer
        class SongFade : MonoBehaviour
        {
            float dur = 0.5f, t, v0;
            AudioSource s;
            /// <summary>
            /// Unparenting keeps world position, so the fading sound stays where the singer stood
            /// even if the fighter is destroyed; durations under 0.05s are raised to avoid a
            /// near-zero divisor.
            /// </summary>
            public void Begin(float d) { dur = Mathf.Max(0.05f, d); s = GetComponent<AudioSource>(); v0 = s != null ? s.volume : 0f; transform.SetParent(null, true); }
            void Update() { t += Time.unscaledDeltaTime; if (s != null) s.volume = v0 * Mathf.Clamp01(1f - t / dur); if (t >= dur) Destroy(gameObject); }
        }
    }

    public class BackGearMark : MonoBehaviour { }
}
