/*
 * Plays the game's audio from one instance reached through the static I: pooled one-shot effects,
 * two crossfading music sources and looping ambience beds. Awake creates every source and then
 * builds the synthesized clips, adds aliases and recorded variants, loads the beds and applies the
 * saved volumes, in that order. Play picks a recorded variant or a synthesized clip, throttles
 * rapid repeats and chooses a pool voice. PlayMusic picks a track and its gain and swaps the two
 * music sources. The static setters only store target volumes, and each frame Update moves the
 * sources toward those targets, chains multi-track sequences and drives the underwater low-pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Som do jogo: efeitos sintetizados em código, sons gravados de Resources, música e ambiente.</summary>
    public partial class Sfx : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. Most static entry points return early while it is null.
        /// </summary>
        public static Sfx I;
        /// <summary>
        /// Sample rate for every synthesized clip and for the rain-drop phase step.
        /// </summary>
        const int SR = 44100;

        // ---- música ---------------------------------------------------------
        AudioSource music, musicB, ambience;
        /// <summary>
        /// Battle, ambient and tavern are always filled by Build. The other tracks stay null when
        /// their resource is missing, and survivalLast remembers the last survival track so it is
        /// not repeated.
        /// </summary>
        AudioClip[] survivalClips; AudioClip battleClip, ambientClip, arenaClip, arena2Clip, tavernClip, boss2Clip;
        AudioClip colossusClip, loginClip, login2Clip, horizonClip, skyClip, sky2Clip, fieldsClip, meadowClip, seaClip, raceClip, partyClip, party2Clip, survivalLast, bossClip, dungeonClip, iceClip, ruinsClip, desertClip, forestClip, swampClip, elfClip, alpsClip, auriClip;
        /// <summary>
        /// PlayMusic ignores a request equal to this value, and Update reads it to chain tracks.
        /// </summary>
        Music currentMusic;
        /// <summary>
        /// The volume the active music source fades toward: the track's gain times musicVolume.
        /// </summary>
        float musicTarget;
        /// <summary>
        /// next is the pool index that Play falls back to, in rotation, when no voice is idle.
        /// </summary>
        float fadeOut; int next;
        float trackVol; // ganho de mixagem da faixa atual (% por música)
        static bool ambNext; // o próximo Play usa o ganho de ambiente
        public static float Underwater; // 0..1: quanto o som fica abafado pelo mergulho

        /// <summary>
        /// With no survival tracks this falls back to fieldsClip, and with one track it returns
        /// that track. Otherwise it redraws until the pick differs from survivalLast, so with two
        /// tracks the draws alternate.
        /// </summary>
        AudioClip NextSurvival()
        {
            if (survivalClips == null || survivalClips.Length == 0) return fieldsClip;
            if (survivalClips.Length == 1) return survivalClips[0];
            AudioClip p;
            do p = survivalClips[UnityEngine.Random.Range(0, survivalClips.Length)]; while (p == survivalLast);
            survivalLast = p;
            return p;
        }
        /// <summary>
        /// None when no instance exists.
        /// </summary>
        public static Music Current => I != null ? I.currentMusic : Music.None;

        AudioSource rainSrc;
        AudioSource forestSrc, waterSrc, winterSrc, underSrc;
        /// <summary>
        /// Stored by the static setters and approached in Update.
        /// </summary>
        float forestTarget, waterTarget, winterTarget, rainTarget;
        /// <summary>
        /// Low-pass on the effect pool's object, driven by Underwater in Update.
        /// </summary>
        AudioLowPassFilter muffle;
        AudioLowPassFilter muffleMusic; // música (source dedicado)

        /// <summary>
        /// Loads the looping beds from SfxAmb. A missing clip leaves its source null, and FadeBed
        /// and Update skip null sources. This runs after Build, so a recorded rain clip replaces
        /// the procedural rain loop on rainSrc and raises rainK.
        /// </summary>
        void LoadAmbience()
        {
            // Adds a source that is silent, looping and not yet playing for the named clip, or
            // returns null without adding a component when the clip is missing.
            AudioSource Bed(string name)
            {
                var c = Resources.Load<AudioClip>("SfxAmb/" + name);
                if (c == null) return null;
                var a0 = gameObject.AddComponent<AudioSource>();
                a0.clip = c; a0.loop = true; a0.volume = 0f; a0.playOnAwake = false;
                return a0;
            }
            forestSrc = Bed("Forest"); waterSrc = Bed("River"); winterSrc = Bed("Winter");
            // abafa a música quando o avatar mergulha
            muffleMusic = gameObject.AddComponent<AudioLowPassFilter>();
            // The filter starts fully open at 22000 Hz, and Update lowers it while Underwater is
            // above zero.
            if (muffleMusic != null) muffleMusic.cutoffFrequency = 22000f;
            // imersão: bed da água quando o avatar mergulha
            var u = Resources.Load<AudioClip>("SfxAmb/Underwater");
            if (u != null)
            {
                // The underwater bed goes on its own child object rather than on this object,
                // which holds muffleMusic.
                var ua = new GameObject("UnderwaterBed");
                ua.transform.SetParent(transform, false);
                underSrc = ua.AddComponent<AudioSource>();
                underSrc.clip = u; underSrc.loop = true; underSrc.volume = 0f; underSrc.playOnAwake = false;
            }
            var rn = Resources.Load<AudioClip>("SfxAmb/Rain");
            // rainK scales SetRain's intensity: 0.32 for the recorded clip instead of the default
            // 0.08.
            if (rn != null && rainSrc != null) { rainSrc.clip = rn; rainK = 0.32f; } // mais presente que o laço procedural
        }

        /// <summary>Volume das beds de floresta e de água (0..1).</summary>
        public static void SetBeds(float forest, float water)
        {
            // Each target is the clamped input times the bed's ceiling times ambVolume, taken at
            // the moment of the call. Forest 1 with ambVolume 0.7 gives 0.294. A later volume
            // change reaches the beds only on the next call, and Update does the fading.
            if (I == null) return;
            I.forestTarget = Mathf.Clamp01(forest) * 0.42f * I.ambVolume;
            I.waterTarget = Mathf.Clamp01(water) * 0.5f * I.ambVolume;
        }

        public static void SetWinter(float winter)
        {
            if (I == null) return;
            // Same rule as SetBeds, with a ceiling of 0.45.
            I.winterTarget = Mathf.Clamp01(winter) * 0.45f * I.ambVolume;
        }

        /// <summary>
        /// Moves the volume toward the target at 0.25 per second, so going from 0 to 0.42 takes
        /// about 1.7 s. When the volume rises above 0.001, the bed starts at a random point in the
        /// first 90% of the clip. When it falls to 0.001 or below, the bed stops.
        /// </summary>
        static void FadeBed(AudioSource a, float target, float dt)
        {
            if (a == null) return;
            a.volume = Mathf.MoveTowards(a.volume, target, dt * 0.25f);
            if (a.volume > 0.001f && !a.isPlaying) { a.time = UnityEngine.Random.Range(0f, a.clip.length * 0.9f); a.Play(); }
            else if (a.volume <= 0.001f && a.isPlaying) a.Stop();
        }

        /// <summary>Toca um efeito no volume de ambiente.</summary>
        public static void PlayAmb(Snd s, float vol = 1f, float pitch = 1f, float pitchJitter = 0.06f)
        {
            if (I == null) return;
            // ambNext is set only for this synchronous Play call, which reads it to use the
            // ambience gain instead of sfxVolume.
            ambNext = true; Play(s, vol, pitch, pitchJitter); ambNext = false;
        }

        /// <summary>
        /// A null attacker or weapon counts as not a blade.
        /// </summary>
        public static bool IsBlade(Fighter atk) => (atk != null ? atk.weapon : null) is Greatsword;

        /// <summary>Som de impacto: lâmina ou contundente, leve ou pesado.</summary>
        public static void PlayHit(Fighter atk, bool heavy, float vol)
        {
            bool blade = IsBlade(atk);
            // LoadRecorded gives the blade sounds the blunt clips, so they differ only when
            // recorded blade files were loaded.
            Play(heavy ? (blade ? Snd.BladeHeavyHit : Snd.HeavyHit) : (blade ? Snd.BladeHit : Snd.Hit), vol);
        }

        /// <summary>Variante fixa do próximo som gravado (-1 = sorteada).</summary>
        static int forceVariant = -1;
        /// <summary>
        /// The index is clamped to the last recorded variant, and synthesized clips ignore it.
        /// Pitch jitter is zero. The finally block resets forceVariant even if Play throws, so
        /// later calls draw at random again.
        /// </summary>
        public static void PlayFixed(Snd s, int variant, float vol = 1f, float pitch = 1f)
        {
            forceVariant = variant;
            try { Play(s, vol, pitch, 0f); } finally { forceVariant = -1; }
        }

        public static void PlayRemote(Snd s, float vol = 1f, float pitch = 1f, float pitchJitter = 0.06f)
        {
            // limita as vozes remotas simultâneas
            if (I == null || vol <= .02f) return;
            float now = Time.unscaledTime;
            // The cap from CrowdLod.MaxRemoteVoices is clamped to 1..8, the size of remoteEnd. A
            // slot is free once its 0.35 s hold has passed, and with no free slot the sound is
            // dropped. Example: with a cap of 2, the third remote play within 0.35 s is silent.
            int cap = Mathf.Clamp(CrowdLod.MaxRemoteVoices, 1, remoteEnd.Length);
            int slot = -1;
            for (int i = 0; i < cap; i++) if (remoteEnd[i] <= now) { slot = i; break; }
            if (slot < 0) return;
            remoteEnd[slot] = now + .35f;
            // Playback runs inside the scope returned by NetSync.Local().
            using (NetSync.Local()) Play(s, vol, pitch, pitchJitter);
        }

        /// <summary>
        /// End times of the remote voice slots, in unscaled seconds.
        /// </summary>
        static readonly float[] remoteEnd = new float[8];

        /// <summary>
        /// While NetSync is recording, the request is written as an event before the instance
        /// check, so it is recorded even when no instance exists. Recorded variants win over
        /// synthesized clips, and a sound with neither is ignored.
        /// </summary>
        public static void Play(Snd s, float vol = 1f, float pitch = 1f, float pitchJitter = 0.06f)
        {
            if (NetSync.Recording) { var w = NetSync.Ev(EvOp.Sound); w.Write((byte)s); w.Write(vol); w.Write(pitch); w.Write(pitchJitter); }
            if (I == null) return;
            // a moeda fica muda
            if (s == Snd.Coin) return;
            AudioClip clip;
            if (I.recorded.TryGetValue(s, out var pix))
                clip = pix[forceVariant >= 0 ? Mathf.Min(forceVariant, pix.Length - 1) : UnityEngine.Random.Range(0, pix.Length)];
            else if (!I.clips.TryGetValue(s, out clip)) return;
            float now = Time.unscaledTime;
            int sd = (int)s;
            // A repeat less than 90 ms after the last accepted play raises burst. Burst 1 divides
            // the volume by 1.45 and burst 3 by 2.35, and the fifth rapid play in a row is
            // dropped. A dropped play leaves lastAt unchanged. Pluck and values outside the
            // 256-entry arrays skip this limit.
            if (sd >= 0 && sd < I.lastAt.Length && s != Snd.Pluck) // a corda tem sua própria voz
            {
                if (now - I.lastAt[sd] < 0.09f) { I.burst[sd]++; if (I.burst[sd] > 3) return; }
                else I.burst[sd] = 0;
                I.lastAt[sd] = now;
                vol *= 1f / (1f + 0.45f * I.burst[sd]);
            }
            int n = I.pool.Count;
            // The per-voice sound table is rebuilt, filled with -1, whenever the pool size
            // changes.
            if (I.poolSnd.Length != n) { I.poolSnd = new int[n]; for (int i = 0; i < n; i++) I.poolSnd[i] = -1; }
            // vozes do mesmo som: a corda não tem limite; em máquina fraca, 3
            int cap = s == Snd.Pluck ? int.MaxValue : PerfTier.Level >= 2 ? 3 : 4;
            int inUse = 0, mates = 0, victim = -1, idle = -1;
            float oldest = -1f;
            // The scan starts at next and remembers the first idle voice while counting busy ones.
            // Among busy voices playing this same sound, it picks the one furthest into playback
            // as the voice to steal.
            for (int k = 0; k < n; k++)
            {
                int j = (I.next + k) % n;
                var cand = I.pool[j];
                if (!cand.isPlaying) { if (idle < 0) idle = j; continue; }
                inUse++;
                if (I.poolSnd[j] != sd) continue;
                mates++;
                float tm = cand.time;
                if (tm > oldest) { oldest = tm; victim = j; }
            }
            // Five or fewer busy voices keep full level, and 17 or more reduce every effect to
            // 0.55. For example, 11 busy voices give 0.775.
            vol *= Mathf.Lerp(1f, .55f, Mathf.Clamp01((inUse - 5) / 12f)); // muitas vozes ativas baixam todos os fx
            // Once this sound reaches its cap, its oldest voice is stolen. Otherwise an idle voice
            // is used, and failing that the voice at next, whatever it is playing. next advances
            // whenever the chosen slot is the one at next.
            int slot = (mates >= cap && victim >= 0) ? victim : (idle >= 0 ? idle : I.next);
            // The source's gain is ambVolume times 0.8 when ambNext is set, and sfxVolume
            // otherwise. Its pitch gets a random spread of ±pitchJitter and drops to 0.85 while
            // Time.timeScale is below 0.5, except for Pluck.
            var src = I.pool[slot];
            if (slot == I.next) I.next = (I.next + 1) % n;
            I.poolSnd[slot] = sd;
            src.clip = clip;
            // ganho de ambiente ou de efeitos
            src.volume = vol * (ambNext ? .8f * I.ambVolume : I.sfxVolume);
            // em câmera lenta os fx soam mais graves; a corda mantém a afinação
            src.pitch = pitch * (1f + UnityEngine.Random.Range(-pitchJitter, pitchJitter))
                      * (s == Snd.Pluck ? 1f : Mathf.Max(.35f, Time.timeScale < .5f ? .85f : 1f));
            src.Play();
        }

        public static void SetRain(float intensity)
        {
            if (I == null || I.rainSrc == null) return;
            // The target is intensity times rainK times ambVolume, and Update fades toward it at
            // 0.3 per second.
            I.rainTarget = intensity * I.rainK * I.ambVolume;
        }

        public static void StormAmbience(float intensity)
        {
            if (I == null) return;
            // Each call moves the volume by at most unscaledDeltaTime, so the storm reaches its
            // target only when called every frame. Full intensity gives 0.45 times ambVolume.
            float target = intensity * 0.45f * I.ambVolume;
            I.ambience.volume = Mathf.MoveTowards(I.ambience.volume, target, Time.unscaledDeltaTime);
        }

        // ---- música do jogo ------------------------------------------------
        public static void MusicIntensity(bool battle) => PlayMusic(battle ? Music.Battle : Music.Ambient);

        /// <summary>Troca a trilha com crossfade; cada música tem seu ganho de mixagem.</summary>
        public static void PlayMusic(Music m)
        {
            // Asking for the current music again does nothing, so callers can repeat the call
            // without restarting the track. currentMusic changes even when the chosen clip turns
            // out null.
            if (I == null || m == I.currentMusic) return;
            I.currentMusic = m;
            AudioClip clip; float trackVol;
            switch (m)
            {
                case Music.Arena: clip = I.arenaClip != null ? I.arenaClip : I.battleClip;
                    // Arena picks the second arena track half the time, or always when the first
                    // is missing. Its gain of 0.55 is later multiplied by 1.6, to 0.88, whenever
                    // arenaClip exists, whichever arena track plays.
                    if (I.arena2Clip != null && (I.arenaClip == null || UnityEngine.Random.value < .5f)) clip = I.arena2Clip;
                    trackVol = I.arenaClip != null ? 0.55f : 1f; break;
                case Music.Boss: clip = I.bossClip != null ? I.bossClip : I.battleClip;
                    var bosses = new List<AudioClip>(3);
                    if (I.bossClip != null) bosses.Add(I.bossClip);
                    if (I.boss2Clip != null) bosses.Add(I.boss2Clip);
                    // Picks at random among the boss tracks that loaded.
                    if (bosses.Count > 0) clip = bosses[UnityEngine.Random.Range(0, bosses.Count)];
                    trackVol = I.bossClip != null ? 0.85f : 1f; break;
                case Music.Ember: case Music.BossDungeon: clip = I.bossClip != null ? I.bossClip : I.battleClip; trackVol = 0.85f; break;
                case Music.Star: case Music.BossRaid: clip = I.boss2Clip != null ? I.boss2Clip : I.bossClip != null ? I.bossClip : I.battleClip; trackVol = 0.85f; break;
                case Music.Plains: case Music.World: clip = I.fieldsClip != null ? I.fieldsClip : I.ambientClip; trackVol = I.fieldsClip != null ? 0.8f : 0.9f; break;
                case Music.Menu: clip = I.loginClip != null ? I.loginClip : I.ambientClip; trackVol = I.loginClip != null ? 0.85f : 0.75f; break;
                case Music.Forgotten: clip = I.horizonClip != null ? I.horizonClip : I.loginClip; trackVol = 0.85f; break;
                case Music.Sky: clip = I.skyClip != null ? I.skyClip : I.ambientClip; trackVol = 0.8f; break;
                case Music.Sea: clip = I.seaClip != null ? I.seaClip : I.ambientClip; trackVol = 0.8f; break;
                case Music.Dungeon: clip = I.dungeonClip != null ? I.dungeonClip : I.ambientClip; trackVol = 0.85f; break;
                // Never null, because Build synthesizes the tavern track when its resource is
                // missing.
                case Music.Tavern: clip = I.tavernClip; trackVol = 0.9f; break;
                case Music.Ice: clip = I.iceClip != null ? I.iceClip : I.fieldsClip; trackVol = 0.8f; break;
                case Music.Alps: clip = I.alpsClip != null ? I.alpsClip : I.iceClip != null ? I.iceClip : I.fieldsClip; trackVol = 0.8f; break;
                case Music.Aurivantus: clip = I.auriClip != null ? I.auriClip : I.skyClip != null ? I.skyClip : I.fieldsClip; trackVol = 0.85f; break;
                case Music.Megalith: case Music.Colossus: clip = I.colossusClip != null ? I.colossusClip : I.bossClip; trackVol = 0.85f; break;
                case Music.DungeonR: case Music.Ruins: clip = I.ruinsClip != null ? I.ruinsClip : I.bossClip; trackVol = 0.8f; break;
                case Music.Desert: clip = I.desertClip != null ? I.desertClip : I.fieldsClip; trackVol = 0.8f; break;
                case Music.Forest: clip = I.forestClip != null ? I.forestClip : I.fieldsClip; trackVol = 0.8f; break;
                case Music.Elf: clip = I.elfClip != null ? I.elfClip : I.forestClip != null ? I.forestClip : I.fieldsClip; trackVol = 0.8f; break; // território dos elfos
                case Music.Swamp: clip = I.swampClip != null ? I.swampClip : I.fieldsClip; trackVol = 0.8f; break;
                case Music.Survival: clip = I.NextSurvival(); trackVol = 0.8f; break;
                case Music.MgCoins: case Music.Party: clip = I.partyClip != null ? I.partyClip : I.tavernClip; if (I.party2Clip != null && UnityEngine.Random.value < .5f) clip = I.party2Clip; trackVol = 0.8f; break;
                case Music.Theme2: case Music.Race: clip = I.raceClip != null ? I.raceClip : I.arenaClip; trackVol = 0.85f; break;
                case Music.Meadow: clip = I.meadowClip != null ? I.meadowClip : I.fieldsClip; trackVol = 0.8f; break;
                case Music.Battle: clip = I.battleClip; trackVol = 1f; break;
                case Music.Ambient: clip = I.ambientClip; trackVol = 0.9f; break;
                // Any value without a case, such as None, gets no clip, so the new source is
                // stopped below.
                default: clip = null; trackVol = 0f; break;
            }
            (I.music, I.musicB) = (I.musicB, I.music);
            I.fadeOut = I.musicB.volume;
            // trackVol is stored so ApplyVolumes can recompute the target when the volumes change.
            I.trackVol = trackVol * (m == Music.Arena && I.arenaClip != null ? 1.6f : 1f);
            I.musicTarget = I.trackVol * I.musicVolume;
            I.music.clip = clip;
            // Modes that chain tracks turn looping off, so the clip ends and Update can start the
            // next one. Every other mode loops.
            I.music.loop = !(m == Music.Meadow && I.meadowClip != null && I.fieldsClip != null // alterna os dois temas
                || m == Music.Sky && I.sky2Clip != null && I.skyClip != null // duo A→B→A
                || m == Music.Party && I.party2Clip != null && I.partyClip != null
                || m == Music.Survival && I.survivalClips != null && I.survivalClips.Length > 1
                || m == Music.Menu && I.login2Clip != null && clip == I.loginClip); // login: toca uma vez e passa à segunda faixa
            I.music.volume = 0f;
            if (clip != null) I.music.Play(); else I.music.Stop();
        }

        /// <summary>
        /// Uses unscaled time, so fades keep running while the game is slowed or paused.
        /// </summary>
        void Update()
        {
            // mergulho: abafa os fx (e a música, menos) com corte em escala logarítmica
            if (muffle != null)
            {
                float uw = Mathf.Clamp01(Underwater);
                // Cutoffs move in log space at 6 units per second. Going from 22000 to 750 Hz is
                // about 3.4 units, roughly 0.56 s. The music only goes down to 1000 Hz, and each
                // filter is disabled while it is above 21000 Hz.
                float goal = Mathf.Lerp(Mathf.Log(22000f), Mathf.Log(750f), uw);
                muffle.cutoffFrequency = Mathf.Exp(Mathf.MoveTowards(Mathf.Log(muffle.cutoffFrequency), goal, Time.unscaledDeltaTime * 6f));
                muffle.enabled = muffle.cutoffFrequency < 21000f;
                if (muffleMusic != null)
                {
                    float goalMusic = Mathf.Lerp(Mathf.Log(22000f), Mathf.Log(1000f), uw);
                    muffleMusic.cutoffFrequency = Mathf.Exp(Mathf.MoveTowards(Mathf.Log(muffleMusic.cutoffFrequency), goalMusic, Time.unscaledDeltaTime * 6f));
                    muffleMusic.enabled = muffleMusic.cutoffFrequency < 21000f;
                }
            }
            // Music ramps below at 0.6 per second toward musicTarget scaled by
            // BardSong.MusicDuck(). Each chaining check waits while the application lacks focus.
            float dt = Time.unscaledDeltaTime;
            if (currentMusic == Music.Menu && !music.loop && music.clip == loginClip && login2Clip != null
                && !music.isPlaying && Application.isFocused)
            {
                // When the login track ends, the second login track takes over and loops.
                music.clip = login2Clip; music.loop = true; music.Play();
            }
            // duo A→B→A: quando a faixa termina, a outra assume
            if (currentMusic == Music.Sky && !music.loop && music.clip != null && sky2Clip != null
                && !music.isPlaying && Application.isFocused)
            { music.clip = music.clip == skyClip ? sky2Clip : skyClip; music.Play(); }
            // jukebox sem repetir
            if (currentMusic == Music.Survival && !music.loop && music.clip != null && !music.isPlaying && Application.isFocused)
            { music.clip = NextSurvival(); music.Play(); }
            if (currentMusic == Music.Party && !music.loop && music.clip != null && party2Clip != null
                && !music.isPlaying && Application.isFocused)
            { music.clip = music.clip == partyClip ? party2Clip : partyClip; music.Play(); }
            // alterna os dois temas do prado
            if (currentMusic == Music.Meadow && !music.loop && music.clip != null && !music.isPlaying && Application.isFocused)
            { music.clip = music.clip == meadowClip ? fieldsClip : meadowClip; music.Play(); }
            // a trilha cede espaço ao bardo
            music.volume = Mathf.MoveTowards(music.volume, musicTarget * BardSong.MusicDuck(), dt * 0.6f);
            // The beds fade at 0.25 per second. The underwater bed below follows Underwater
            // directly, with a ceiling of 0.55 and a faster rate of 0.9.
            FadeBed(forestSrc, forestTarget, dt);
            FadeBed(waterSrc, waterTarget, dt);
            FadeBed(winterSrc, winterTarget, dt);
            if (underSrc != null) // mergulho: bed da água
            {
                float tg = Mathf.Clamp01(Underwater) * 0.55f * ambVolume;
                underSrc.volume = Mathf.MoveTowards(underSrc.volume, tg, dt * 0.9f);
                if (underSrc.volume > 0.001f && !underSrc.isPlaying) { underSrc.time = UnityEngine.Random.Range(0f, underSrc.clip.length * 0.9f); underSrc.Play(); }
                else if (underSrc.volume <= 0.001f && underSrc.isPlaying) underSrc.Stop();
            }
            if (rainSrc != null)
            {
                // Rain fades at 0.3 per second and starts and stops at the same 0.001 threshold as
                // the beds, but without picking a random start.
                rainSrc.volume = Mathf.MoveTowards(rainSrc.volume, rainTarget, dt * 0.3f);
                if (rainSrc.volume > 0.001f && !rainSrc.isPlaying) rainSrc.Play();
                else if (rainSrc.volume <= 0.001f && rainSrc.isPlaying) rainSrc.Stop();
            }
            // The outgoing music fades at 0.8 per second and stops once silent.
            if (musicB.isPlaying)
            {
                musicB.volume = Mathf.MoveTowards(musicB.volume, 0f, dt * 0.8f);
                if (musicB.volume <= 0.001f) musicB.Stop();
            }
        }

        // ---- pool ----------------------------------------------------------
        readonly Dictionary<Snd, AudioClip> clips = new Dictionary<Snd, AudioClip>();
        /// <summary>Sons gravados (Assets/Resources/SfxPix): nome do arquivo = Snd + variante "_2", "_3"…</summary>
        readonly Dictionary<Snd, AudioClip[]> recorded = new Dictionary<Snd, AudioClip[]>();
        /// <summary>
        /// Twenty-four 2D voices, created in Awake.
        /// </summary>
        readonly List<AudioSource> pool = new List<AudioSource>();
        /// <summary>
        /// rainK stays 0.08 unless LoadAmbience finds a recorded rain clip.
        /// </summary>
        int[] poolSnd = new int[0]; float rainK = 0.08f; // o que cada voz está tocando
        /// <summary>
        /// Indexed by the Snd value for burst limiting.
        /// </summary>
        readonly float[] lastAt = new float[256]; readonly int[] burst = new int[256];
        /// <summary>
        /// Gains that ApplyVolumes computes from the sliders. These starting values equal the
        /// result with every slider at 1.
        /// </summary>
        public float sfxVolume = 0.8f, musicVolume = 0.32f, ambVolume = 1f;

        // volume escolhido nas opções: mestre × música × efeitos × ambiente
        public static float VolMaster = 1f, VolMusic = 1f, VolFx = 1f, VolAmb = 1f;

        /// <summary>
        /// Saved sliders default to 1, and ambience to 0.7.
        /// </summary>
        public static void LoadVolumes()
        {
            VolMaster = PlayerPrefs.GetFloat("Rennemex.Vol.Master", 1f);
            VolMusic = PlayerPrefs.GetFloat("Rennemex.Vol.Music", 1f);
            VolFx = PlayerPrefs.GetFloat("Rennemex.Vol.Fx", 1f);
            VolAmb = PlayerPrefs.GetFloat("Rennemex.Vol.Amb2", .7f);
            ApplyVolumes();
        }
        public static void SaveVolumes()
        {
            PlayerPrefs.SetFloat("Rennemex.Vol.Master", VolMaster);
            PlayerPrefs.SetFloat("Rennemex.Vol.Music", VolMusic);
            PlayerPrefs.SetFloat("Rennemex.Vol.Fx", VolFx);
            PlayerPrefs.SetFloat("Rennemex.Vol.Amb2", VolAmb);
            PlayerPrefs.Save();
        }
        /// <summary>
        /// Effects are 0.8 × Fx × Master, music 0.32 × Music × Master, and ambience Amb × Master.
        /// Master 0.5 with Music 1 gives a musicVolume of 0.16. Only the music target refreshes
        /// here; the bed and rain targets take the new ambVolume on their next setter call.
        /// </summary>
        public static void ApplyVolumes()
        {
            if (I == null) return;
            I.sfxVolume = 0.8f * VolFx * VolMaster;
            I.musicVolume = 0.32f * VolMusic * VolMaster;
            I.ambVolume = VolAmb * VolMaster;
            I.musicTarget = I.trackVol * I.musicVolume; // a trilha recebe o novo volume na hora
        }
        /// <summary>
        /// LoadRecorded reads this once, during Awake.
        /// </summary>
        public static bool UseRecorded = true; // sons gravados × síntese

        // ---- sons gravados, variantes 1..N; antes, os aliases entre sons sintéticos ----
        void LoadRecorded()
        {
            // Heal, LevelUp and Enter are filled only when empty, and the other aliases overwrite.
            // Potion copies Heal, so it must stay after the Heal alias.
            if (!clips.ContainsKey(Snd.Heal) && clips.TryGetValue(Snd.Blink, out var hl)) clips[Snd.Heal] = hl; // a cura se apoia no assobio do Blink
            if (!clips.ContainsKey(Snd.LevelUp) && clips.TryGetValue(Snd.Victory, out var lv)) clips[Snd.LevelUp] = lv;
            if (!clips.ContainsKey(Snd.Enter) && clips.TryGetValue(Snd.Victory, out var en)) clips[Snd.Enter] = en;
            if (clips.TryGetValue(Snd.Blink, out var po)) clips[Snd.Portal] = po; // portal usa o assobio do Blink
            if (clips.TryGetValue(Snd.Hit, out var bl)) clips[Snd.BladeHit] = bl;
            if (clips.TryGetValue(Snd.HeavyHit, out var bh)) clips[Snd.BladeHeavyHit] = bh;
            if (clips.TryGetValue(Snd.Slash, out var ks)) clips[Snd.KatanaFinal] = ks;
            if (clips.TryGetValue(Snd.Beep, out var wh)) clips[Snd.Whisper] = wh;
            if (clips.TryGetValue(Snd.Heal, out var pt)) clips[Snd.Potion] = pt;
            if (clips.TryGetValue(Snd.Blink, out var ws)) clips[Snd.WeaponSwap] = ws;
            if (clips.TryGetValue(Snd.Rune, out var tc)) clips[Snd.TreeConfirm] = tc;
            if (clips.TryGetValue(Snd.Rune, out var tn)) clips[Snd.TreeNode] = tn;
            if (clips.TryGetValue(Snd.Land, out var jl)) clips[Snd.JumpLand] = jl;
            if (clips.TryGetValue(Snd.Splash, out var ws2)) clips[Snd.WaterStep] = ws2;
            if (clips.TryGetValue(Snd.Dash, out var spr)) clips[Snd.Sprint] = spr;
            if (clips.TryGetValue(Snd.Wind, out var wo)) clips[Snd.WingOpen] = wo;
            if (clips.TryGetValue(Snd.Explosion, out var sh)) clips[Snd.SkyHammer] = sh;
            if (clips.TryGetValue(Snd.Shatter, out var ib)) clips[Snd.IceBig] = ib;
            if (clips.TryGetValue(Snd.UltCharge, out var sr)) clips[Snd.Shrine] = sr;
            if (clips.TryGetValue(Snd.Rune, out var ca)) clips[Snd.Cast] = ca;
            if (clips.TryGetValue(Snd.Vortex, out var dm)) clips[Snd.DarkMagic] = dm;
            if (clips.TryGetValue(Snd.Shatter, out var fz)) clips[Snd.Freeze] = fz;
            if (clips.TryGetValue(Snd.Bolt, out var fb)) clips[Snd.Fireball] = fb;
            // With recorded sounds off or no clips in SfxPix, only the aliases apply.
            if (!UseRecorded) return;
            var all = Resources.LoadAll<AudioClip>("SfxPix");
            if (all == null || all.Length == 0) return;
            var groups = new Dictionary<Snd, List<AudioClip>>();
            foreach (var c in all)
            {
                // Two names are remapped to the blade sounds first. Then a numeric suffix after
                // the last underscore is dropped, so Hit_2 joins Hit. Matching against Snd ignores
                // case, and unmatched names are logged and skipped.
                if (c.name.StartsWith("Dash_")) continue; // as variantes do Dash ficam de fora
                string key = c.name;
                if (key == "Hit_3") key = "BladeHit"; // espada: sons novos
                else if (key == "HeavyHit_2") key = "BladeHeavyHit";
                int us = key.LastIndexOf('_');
                if (us > 0 && int.TryParse(key.Substring(us + 1), out _)) key = key.Substring(0, us);
                if (!Enum.TryParse<Snd>(key, true, out var snd)) { Debug.LogWarning($"[Sfx] arquivo sem som correspondente: {c.name}"); continue; }
                if (!groups.TryGetValue(snd, out var list)) groups[snd] = list = new List<AudioClip>();
                list.Add(c);
            }
            foreach (var kv in groups)
            {
                // The ordinal sort fixes the variant order: the unsuffixed file, such as Hit,
                // comes before Hit_2 and is index 0. PlayFixed's variant numbers follow this
                // order.
                kv.Value.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
                recorded[kv.Key] = kv.Value.ToArray();
            }
            Debug.Log($"[Sfx] sons prontos: {recorded.Count} de {Enum.GetValues(typeof(Snd)).Length}");
        }

        void Awake()
        {
            I = this;
            var go = new GameObject("SfxPool"); go.transform.SetParent(transform, false);
            for (int i = 0; i < 24; i++)
            {
                var a = go.AddComponent<AudioSource>();
                // spatialBlend 0 makes each pooled voice 2D.
                a.playOnAwake = false; a.spatialBlend = 0f;
                pool.Add(a);
            }
            // mergulho: filtro passa-baixas no pool de fx
            muffle = go.AddComponent<AudioLowPassFilter>();
            // The filter sits on the pool object, apart from the music sources on the main object.
            if (muffle != null) muffle.cutoffFrequency = 22000f;
            music = gameObject.AddComponent<AudioSource>();
            // Both music sources start looping, and PlayMusic sets loop per track.
            music.playOnAwake = false; music.loop = true; music.volume = 0f;
            musicB = gameObject.AddComponent<AudioSource>();
            musicB.playOnAwake = false; musicB.loop = true; musicB.volume = 0f;
            ambience = gameObject.AddComponent<AudioSource>();
            ambience.playOnAwake = false; ambience.loop = true; ambience.volume = 0f;
            rainSrc = gameObject.AddComponent<AudioSource>();
            rainSrc.playOnAwake = false; rainSrc.loop = true; rainSrc.volume = 0f;
            Build();
            BuildComic();
            LoadRecorded();
            LoadAmbience();
            LoadVolumes();
        }
    }
}
