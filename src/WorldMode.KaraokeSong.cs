/*
 * Runs the karaoke stage: starting and stopping songs on scheduled audio, keeping a song clock
 * locked to the audio DSP clock, marking missed notes, sharing progress with other players,
 * animating the stage LEDs and lights from the music spectrum, and keeping a top-10 score list.
 * UpdateKaraoke reads frame timing and is the per-frame driver. It calls UpdateKaraStage first,
 * ticks the clock, and when a song ends it submits the score and starts the KaraFinale coroutine.
 * StartKaraokeAudioOnly sets karaDspStart, karaClock and karaClockStamp, which TickKaraClock and
 * KaraSongTime then read. Scores go to the server when online; otherwise they go to a PlayerPrefs
 * string that LoadLocalKaraTop parses and DrawKaraTopList draws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Coroutine for the end-of-song show. It plays opening sounds, shows a banner and makes
        /// the local performer and every remote karaoke participant emote. It then runs four rounds
        /// of flames across six stage positions, each with half a second of rising motes and three
        /// bursts, and finally fires five high fireworks 0.35 s apart.
        /// </summary>
        IEnumerator KaraFinale(int song)
        {
            Vector3 c = KaraokeCenter;
            float y = c.y + 0.6f;
            Sfx.Play(Snd.Cheer, RiftClose, 1f, 0f);
            Sfx.Play(Snd.Explosion, NarrIn, 0.75f, 0f);
            Sfx.Play(Snd.Victory, 0.4f, 1f, 0f);
            // The clamp keeps an out-of-range song index from throwing. For example, song 9 with
            // five names shows the name at index 4.
            Fx.Banner("QUE SHOW!", KaraokeChart.SongNames[Mathf.Clamp(song, 0, KaraokeChart.SongNames.Length - 1)],
                VoxelFactory.Hex("ff4ad8"), 2.4f);
            // The local player emotes only while occupying a slot (karaSlot >= 0), not when merely
            // watching.
            if (player != null && karaSlot >= 0) player.PlayEmote(1);
            foreach (var kv in remoteKara)
            {
                Fighter rf = RemoteFighter(kv.Key);
                if (rf != null) rf.PlayEmote(1);
            }
            float[] xs = { -9.5f, -6.2f, -2.8f, 2.8f, 6.2f, 9.5f };
            Color flameA = VoxelFactory.Hex("ffe84a");
            Color flameB = VoxelFactory.Hex("ff3a1a");
            for (int burst = 0; burst < 4; burst++)
            {
                for (int i = 0; i < xs.Length; i++)
                {
                    Vector3 fp = new(c.x + xs[i], y, c.z - 1.2f);
                    // The parity test alternates the pillars between rounds. Round 0 lights
                    // indices 0, 2 and 4; round 1 lights 1, 3 and 5, and so on.
                    if ((burst + i) % 2 == 0) Fx.Pillar(fp, VoxelFactory.Hex("ff7a3a"), 5.5f, RollTime, NarrIn);
                    Fx.GlowAt(fp + Vector3.up * 2f, VoxelFactory.Hex("ff9a3a"), 9f, 2.5f, 0.35f);
                }
                // Pitch climbs 0.05 per round: 1.25, 1.30, 1.35, 1.40.
                Sfx.Play(Snd.Explosion, 0.22f, 1.25f + burst * 0.05f, 0f);
                float until = Time.time + 0.5f;
                // Yields each frame for half a second and spawns one mote per position per frame,
                // so the number of motes grows with frame rate.
                while (Time.time < until)
                {
                    for (int i = 0; i < xs.Length; i++)
                        Fx.Mote(new Vector3(c.x + xs[i] + UnityEngine.Random.Range(-0.2f, 0.2f), y + 0.1f, c.z - 1.2f + UnityEngine.Random.Range(-0.2f, 0.2f)),
                            new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(7f, 11f), UnityEngine.Random.Range(-0.6f, 0.6f)),
                            flameA, flameB, UnityEngine.Random.Range(0.18f, 0.32f), UnityEngine.Random.Range(NarrIn, RollTime), 0f);
                    yield return null;
                }
                for (int b = 0; b < 3; b++)
                    Fx.Burst(new Vector3(c.x + UnityEngine.Random.Range(-8f, 8f), y + 6f, c.z + UnityEngine.Random.Range(0f, 6f)),
                        KPal[UnityEngine.Random.Range(0, KPal.Length)], FounderTitle, 6f, 0.1f, 1.6f, 4f, 0.6f, KPal[UnityEngine.Random.Range(0, KPal.Length)]);
                yield return new WaitForSeconds(AltarStepRise);
            }
            for (int burst = 0; burst < 5; burst++)
            {
                Vector3 p = new(c.x + UnityEngine.Random.Range(-10f, 10f), y + UnityEngine.Random.Range(11f, 15f), c.z + UnityEngine.Random.Range(2f, 9f));
                Color pc = KPal[UnityEngine.Random.Range(0, KPal.Length)];
                Fx.Burst(p, pc, 50, 10f, 0.15f, 1.4f, 3f, 0f, KPal[UnityEngine.Random.Range(0, KPal.Length)]);
                Fx.GlowAt(p, pc, AltarTopR, 3f, 0.4f);
                Sfx.Play(Snd.Explosion, 0.2f, 1.6f, 0f);
                yield return new WaitForSeconds(0.35f);
            }
            Sfx.Play(Snd.Cheer, 0.6f, 1.15f, 0f);
        }

        /// <summary>
        /// Your own miss plays at a fixed 0.5. Another player's miss fades linearly to silence at
        /// 35 flat units, scaled by NarrIn; at 17.5 units it is 0.5 × NarrIn. With no local player
        /// the distance is taken as 0.
        /// </summary>
        void PlayMissSound(Vector3 at, bool mine)
        {
            float dist = player != null ? Combat.Flat(player.transform.position - at).magnitude : 0f;
            float v = mine ? 0.5f : Mathf.Clamp01(1f - dist / 35f) * NarrIn;
            // Skips nearly inaudible sounds, so misses beyond about 34 units make no sound at all.
            if (v <= 0.02f) return;
            Sfx.Play(Snd.Pluck, v, 0.42f + UnityEngine.Random.Range(-0.03f, 0.03f), 0f);
            Sfx.Play(Snd.Beep, v * 0.5f, 0.55f, 0f);
        }

        void StartKaraokeSong(bool share)
        {
            // The third argument is true only for slot 3, the same slot that the drum-pose code
            // below uses.
            karaChart = KaraokeChart.Get(karaSong, karaDiff, karaSlot == 3);
            karaJudge = new int[karaChart.Count];
            // -1 means not yet judged. The miss scan in UpdateKaraoke sets 0 for a miss and skips
            // anything already at 0 or above.
            for (int i = 0; i < karaJudge.Length; i++) karaJudge[i] = -1;
            karaScore = karaCombo = karaMaxCombo = karaHits = karaMisses = 0;
            karaPartnerScore = 0;
            remoteKaraScore.Clear();
            kBoardY.Clear(); kBoardRank.Clear(); kBoardBump.Clear();
            karaPlaying = true;
            karaResults = false;
            // The 3.2 s lead is the countdown. karaStartT is the song's zero point for
            // KaraSongTime when there is no clip, and the -3.2 passed below gives the audio path
            // the same zero.
            karaStartT = Time.unscaledTime + 3.2f;
            for (int b = 0; b < 4; b++) laneHeld[b] = false;
            StartKaraokeAudioOnly(karaSong, -3.2f);
            if (share)
                ShareKaraoke(3, w => { w.Write((byte)karaSong); w.Write((byte)karaDiff); });
        }

        /// <summary>
        /// songNow is where the song should be right now; a negative value is a countdown. With
        /// -3.2: lead 3.2, startAt 0, and the clip starts from 0 in 3.2 s. With 10 (joining late):
        /// lead 0.15, startAt 10.15, and karaDspStart = dsp − 10, so DSP-derived song time reads 10
        /// now and 10.15 when playback begins. Without an audio source or clip it returns before
        /// kLiveSong is set, so no finale is tied to this song.
        /// </summary>
        void StartKaraokeAudioOnly(int song, float songNow = -3.2f)
        {
            if (karaAudio == null) return;
            karaAudio.Stop();
            karaAudio.clip = KaraokeChart.Clip(song);
            double dsp = AudioSettings.dspTime;
            float lead = songNow < 0f ? -songNow : 0.15f;
            float startAt = songNow < 0f ? 0f : songNow + lead;
            // Picks karaDspStart so that dspTime − karaDspStart equals song time. TickKaraClock
            // relies on this relation.
            karaDspStart = dsp + lead - startAt;
            karaClock = songNow;
            karaClockStamp = Time.realtimeSinceStartup;
            if (karaAudio.clip != null)
            {
                // Keeps the seek inside the clip and at least 0.1 s before its end. For clips
                // shorter than 0.1 s it clamps to 0.
                karaAudio.time = Mathf.Clamp(startAt, 0f, Mathf.Max(0f, karaAudio.clip.length - 0.1f));
                karaAudio.PlayScheduled(dsp + lead);
                kLiveSong = song;
                // Real-time moment the clip should finish: the remaining length (length − songNow)
                // added to now. UpdateKaraoke compares against it to fire the finale.
                kLiveEndT = Time.unscaledTime + (karaAudio.clip.length - songNow);
            }
        }

        /// <summary>
        /// Setting kLiveSong to -1 cancels the pending end-of-song finale. Hotkeys are released
        /// here as well as recomputed every frame in UpdateKaraoke.
        /// </summary>
        void StopKaraokeSong()
        {
            karaPlaying = false;
            kLiveSong = -1;
            InputUtil.BlockHotkeys = false;
            if (karaAudio != null) karaAudio.Stop();
        }

        /// <summary>
        /// Estimates output latency as two DSP buffers. Example: a 1024-sample buffer at 48000 Hz
        /// gives 2048 / 48000 ≈ 0.043 s. The result is capped at 0.15 s, and the sample rate is
        /// floored at 8000 so the division never uses zero.
        /// </summary>
        static float KaraLatency { get
        {
            AudioSettings.GetDSPBufferSize(out int buf, out int num);
            int sr = Mathf.Max(8000, AudioSettings.outputSampleRate);
            return Mathf.Clamp(buf * 2f / sr, 0f, 0.15f);
        } }

        /// <summary>
        /// With a clip, song time is the last smoothed clock value plus the real time since it was
        /// stamped. Without one, it is plain unscaled time since karaStartT, which is negative
        /// during the countdown.
        /// </summary>
        float KaraSongTime => karaAudio != null && karaAudio.clip != null
            ? karaClock + (Time.realtimeSinceStartup - karaClockStamp)
            : Time.unscaledTime - karaStartT;

        /// <summary>
        /// Compares the DSP-based song position (corrected for latency and the user offset in ms)
        /// with the time extrapolated from the last tick. Above 80 ms of error it snaps; otherwise
        /// it moves 12% toward the DSP value. Example: predicted 10.00 and DSP 10.05 gives 10.006;
        /// DSP 10.10 snaps to 10.10. The stamp is then reset so the next prediction starts from
        /// here.
        /// </summary>
        void TickKaraClock()
        {
            if (karaAudio == null || karaAudio.clip == null) return;
            float real = Time.realtimeSinceStartup;
            float dspNow = (float)(AudioSettings.dspTime - karaDspStart) - KaraLatency + KaraOffsetMs / 1000f;
            float predicted = karaClock + (real - karaClockStamp);
            float err = dspNow - predicted;
            karaClock = Mathf.Abs(err) > 0.08f ? dspNow : predicted + err * 0.12f;
            karaClockStamp = real;
        }

        void UpdateKaraoke()
        {
            UpdateKaraStage();
            // Spectators whose music is playing still tick the clock, so KaraSongTime stays
            // current for them.
            if (!karaPlaying && karaAudio != null && karaAudio.isPlaying) TickKaraClock();
            // A performer on an instrument slot broadcasts song, difficulty and current song time
            // every 1.5 s, once 0.5 s into the song. This gives others a position to join at.
            if (karaPlaying && KaraInst(karaSlot) && Time.unscaledTime > kLiveNetT && KaraSongTime > 0.5f)
            {
                kLiveNetT = Time.unscaledTime + 1.5f;
                float st = KaraSongTime;
                ShareKaraoke(7, w => { w.Write((byte)karaSong); w.Write((byte)karaDiff); w.Write(st); });
            }
            if (kLiveSong >= 0 && Time.unscaledTime >= kLiveEndT)
            {
                // The song index is copied before kLiveSong is cleared. The finale only plays for
                // players within 60 flat units of the stage.
                int song = kLiveSong;
                kLiveSong = -1;
                if (player != null && Combat.Flat(player.transform.position - KaraokeCenter).magnitude < 60f)
                    StartCoroutine(KaraFinale(song));
            }
            InputUtil.BlockHotkeys = karaPlaying && KaraInst(karaSlot);
            TickDrumKit(Time.deltaTime);
            if (remoteKaraCombo.Count > 0)
                foreach (var kv in remoteKaraCombo)
                {
                    // Remote auras appear only from a combo of 10 upward. The local player's aura
                    // call below passes any combo.
                    if (kv.Value < 10) continue;
                    KaraAura(RemoteFighter(kv.Key), kv.Value);
                }
            if (VoiceChat.I != null && remoteKara.Count > 0)
                foreach (var kv in remoteKara)
                {
                    // Remote participants with value 2, the number the local code treats as the
                    // mic slot, spawn a floating note card with roughly 6% chance per frame while
                    // voice chat reports them speaking.
                    if (kv.Value != 2 || !VoiceChat.I.IsSpeaking(kv.Key) || UnityEngine.Random.value >= 0.06f) continue;
                    Fighter rf = RemoteFighter(kv.Key);
                    if (rf != null) Fx.ArcanaCard(rf.transform.position + new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f), RuneTrigger, 0f), ArcanaCardFx.NoteId(UnityEngine.Random.Range(0, 4), UnityEngine.Random.Range(0, 4)), 1.6f);
                }
            // Everything below applies only to a local player holding a slot. Death or moving more
            // than 1.5 flat units off the slot spot makes them leave.
            if (karaSlot < 0) return;
            if (player == null || !player.IsAlive) { LeaveKaraoke(); return; }
            if (Combat.Flat(player.transform.position - KSpot(karaSlot)).magnitude > 1.5f) { LeaveKaraoke(); return; }
            player.facing = Vector3.back;
            // The mic slot has its own handler and never reaches note judging.
            if (karaSlot == 2) { UpdateMicPerformance(); return; }
            if (!karaPlaying)
            {
                // Idle animation between songs. The drum slot resets its pose every 10th frame
                // once NarrOut seconds have passed since the last hit; other instruments strum
                // softly every 20th frame.
                if (karaSlot == 3)
                {
                    if (Time.time - kDrumLastHit > NarrOut && Time.frameCount % 10 == 0) DrumPose(-1, false, 8f);
                }
                else if (Time.frameCount % 20 == 0) StrumKara(0.2f + Mathf.Sin(Time.time * 2f) * 0.1f, 8f);
                return;
            }
            if (karaSlot == 3 && Time.time - kDrumLastHit > 0.2f) DrumPose(-1, false, AltarTopR);
            TickKaraClock();
            KaraAura(player, karaCombo);
            float t = KaraSongTime;
            // The hit window narrows with difficulty: 0.14 s, 0.12 s, then 0.10 s.
            float win = karaDiff == 2 ? 0.1f : karaDiff == 1 ? 0.12f : 0.14f;
            // Scans from the start and stops at the first unjudged note that has not expired,
            // which assumes the chart is sorted by time. Example with win 0.12 at t = 5.0: a note
            // at 4.85 is marked missed (4.85 ≤ 4.88), and a note at 4.90 stops the scan.
            for (int i = 0; i < karaChart.Count; i++)
            {
                if (karaJudge[i] >= 0) continue;
                if (karaChart[i].t <= t - win) { karaJudge[i] = 0; KaraMiss(); }
                else break;
            }
            if (karaScoreNetT < Time.unscaledTime)
            {
                karaScoreNetT = Time.unscaledTime + 0.5f;
                // Score and combo go out at most every 0.5 s rather than every frame.
                ShareKaraoke(6, w => { w.Write(karaScore); w.Write(karaCombo); });
            }
            // Without a clip, a 120 s length is assumed.
            float len = karaAudio != null && karaAudio.clip != null ? karaAudio.clip.length : 120f;
            // The song ends once time passes the length plus 0.2 s. It also ends if the audio has
            // stopped more than 4 s into the song and more than 4 s past the start time, which
            // covers a stalled or missing clip.
            if (t > len + 0.2f || (t > 4f && karaAudio != null && !karaAudio.isPlaying && Time.unscaledTime > karaStartT + 4f))
            {
                karaPlaying = false;
                karaResults = true;
                if (karaAudio != null) karaAudio.Stop();
                // Clearing kLiveSong here stops the end-time check above from starting a second
                // finale.
                if (kLiveSong >= 0) { kLiveSong = -1; StartCoroutine(KaraFinale(karaSong)); }
                AddChat("", "Karaokê: " + KaraokeChart.SongNames[karaSong] + " — " + karaScore + " pontos (" + KaraGrade() + ")", Gui.Accent);
                SubmitKaraokeScore(karaScore, karaSong, karaDiff);
                CheckKaraokeEmote(KaraGrade(), karaDiff);
            }
        }

        void UpdateKaraStage()
        {
            // Nothing on the stage animates without the LED grid. Outside the sky area and with no
            // slot, the music is muted.
            if (kLed == null || player == null) return;
            if (!inSky && karaSlot < 0)
            {
                if (karaAudio != null && karaAudio.volume > 0f) karaAudio.volume = 0f;
                return;
            }
            float pd = Combat.Flat(player.transform.position - KaraokeCenter).magnitude;
            // Beyond CpEventR the stage stops updating, and the music volume keeps its last value.
            if (pd > CpEventR) return;
            // Refreshes the leaderboard at most every 45 s while nearby.
            if (Time.unscaledTime - karaTopReqT > 45f) RequestKaraokeTop();
            if (karaAudio != null)
            {
                // Performers always count as distance 0. Others are measured from a point 3 units
                // along z from the stage center.
                float dMic = karaSlot >= 0 ? 0f : Combat.Flat(player.transform.position - (KaraokeCenter + new Vector3(0f, 0f, 3f))).magnitude;
                karaAudio.spatialBlend = 0f;
                // Full volume within 10 units, then a linear fade to zero over TrSpeed more units.
                karaAudio.volume = KaraVol * Mathf.Clamp01(1f - (dMic - 10f) / TrSpeed);
            }
            if (kBoard != null)
            {
                float T = Time.time;
                kBoard.position = KaraokeCenter + KBoardOffset + Vector3.up * Mathf.Sin(T * NormDmg) * 0.12f;
                kBoard.rotation = Quaternion.Euler(Mathf.Sin(T * RollTime) * 2f, Mathf.Sin(T * NarrIn) * 5f, 0f);
                if (T > kBoardMoteT)
                {
                    kBoardMoteT = T + 0.12f;
                    Fx.Mote(kBoard.TransformPoint(new Vector3(UnityEngine.Random.Range(-1.7f, KPersp), UnityEngine.Random.Range(-1.2f, 1.2f), -0.05f)),
                        new Vector3(0f, UnityEngine.Random.Range(NarrOut, RollTime), 0f),
                        new Color(RiftClose, 0.97f, 1f, 0.9f), new Color(0.8f, 0.9f, 1f, 0f), UnityEngine.Random.Range(0.04f, 0.08f), UnityEngine.Random.Range(0.8f, 1.4f), 0f);
                }
            }
            // Hides the ranking board once the player is more than 7 units from it.
            if (showKaraRank && Combat.Flat(player.transform.position - (KaraokeCenter + KBoardOffset)).magnitude > 7f) showKaraRank = false;
            float now = Time.time;
            float dt = Time.deltaTime;
            bool pl = karaAudio != null && karaAudio.isPlaying;
            if (pl)
            {
                karaAudio.GetSpectrumData(kSpec, 0, FFTWindow.BlackmanHarris);
                float bass = 0f;
                // Bass is the sum of spectrum bins 1–7. Bin 0 is left out.
                for (int i = 1; i < 8; i++) bass += kSpec[i];
                for (int b = 0; b < 16; b++)
                {
                    // Bands are spaced on a power-of-two scale, so higher bands cover more bins.
                    // hi is kept at least lo + 1 so that every band reads one bin or more.
                    int lo = Mathf.FloorToInt(Mathf.Pow(2f, b * GalHalfW / FarCell));
                    int hi = Mathf.Max(lo + 1, Mathf.FloorToInt(Mathf.Pow(2f, (b + 1) * GalHalfW / FarCell)));
                    float s = 0f;
                    for (int i = lo; i < Mathf.Min(hi, kSpec.Length); i++) s += kSpec[i];
                    // The factor (1 + 0.6b) lifts the weaker high bands, and the square root
                    // compresses loud peaks before clamping to 0–1.
                    float v = Mathf.Clamp01(Mathf.Sqrt(s * (1f + b * 0.6f)) * 3.2f);
                    // Peak hold: a band jumps up immediately and falls at most 2.4 per second.
                    kBands[b] = Mathf.Max(v, kBands[b] - dt * 2.4f);
                }
                kBassAvg = Mathf.Lerp(kBassAvg, bass, dt * 1.6f);
                kEnergy = Mathf.Lerp(kEnergy, Mathf.Clamp01(kBassAvg * 9f), dt * 2f);
                // A beat is bass above its running average by 35% plus 0.002, with at least 0.24 s
                // between beats.
                if (bass > kBassAvg * 1.35f + 0.002f && now - kBeatT > 0.24f) { kBeatT = now; kBeats++; }
                kBass = bass;
            }
            else
            {
                for (int b = 0; b < 16; b++)
                    kBands[b] = Mathf.Max(0.15f + 0.1f * Mathf.Sin(now * 1.3f + b * 0.5f), kBands[b] - dt * 1.5f);
                kEnergy = Mathf.Lerp(kEnergy, 0f, dt);
                // Without music, a beat is faked every 1.6 s so the lights keep cycling.
                if (now - kBeatT > 1.6f) { kBeatT = now; kBeats++; }
            }
            // The pulse is 1 on a beat and decays as e^(−7Δt); after 0.1 s it is about 0.5.
            kBeatPulse = Mathf.Exp(-(now - kBeatT) * 7f);
            // The pattern changes every 8 beats through modes 0–2 (−1 when idle), and the colors
            // shift every 4 beats.
            int mode = pl ? (kBeats / 8) % 3 : -1;
            Color colA = KPal[(kBeats / 4) % KPal.Length];
            Color colB = KPal[(kBeats / 4 + 2) % KPal.Length];
            if (kMpb == null) kMpb = new MaterialPropertyBlock();
            // Assumes a grid of at least 16 rows by 6 columns. Missing cells are skipped.
            for (int r = 0; r < 16; r++)
                for (int c = 0; c < 6; c++)
                {
                    Renderer rd = kLed[r, c];
                    if (rd == null) continue;
                    float lv;
                    Color pc;
                    if (mode == 0)
                    {
                        // Row r is a bar for band r. With a band of 0.5, lit is 3.1: columns 0–3
                        // are full, column 4 gets 0.1 × 0.6 = 0.06, and the rest stay dark.
                        float lit = kBands[r] * 6.2f;
                        lv = c < lit ? 1f : Mathf.Clamp01(lit - c + 1f) * 0.6f;
                        pc = Color.Lerp(colB, colA, c / 5f);
                    }
                    else if (mode == 1)
                    {
                        // A ring expands from the center at 26 cells per second after each beat.
                        // Column distance counts 1.5× so the ring stretches across the narrow
                        // axis.
                        float d = Mathf.Abs(r - RWallH) + Mathf.Abs(c - 2.5f) * 1.5f;
                        float wave = (now - kBeatT) * 26f;
                        lv = Mathf.Clamp01(1f - Mathf.Abs(d - wave) / RuneTrigger) + kEnergy * AltarStepRise;
                        pc = Color.Lerp(colA, colB, d / 10f);
                    }
                    else if (mode == 2)
                    {
                        // A diagonal band sweeps across r + c in a 0–22 range, faster with more
                        // energy, and the colors alternate in a checkerboard.
                        float sw = Mathf.Repeat(now * (1.5f + kEnergy * 3f), 1f) * 22f;
                        lv = Mathf.Clamp01(1f - Mathf.Abs((r + c) - sw) / 2.5f) * 0.9f + kBeatPulse * 0.5f;
                        pc = ((r + c + kBeats) % 2 == 0) ? colA : colB;
                    }
                    else
                    {
                        lv = 0.35f + 0.2f * Mathf.Sin(now * 1.2f + r * 0.4f + c * RollTime) + kBeatPulse * 0.15f;
                        pc = Color.Lerp(KPal[0], KPal[1], (r + c * 0.5f) / FarCell);
                    }
                    lv = Mathf.Clamp01(lv);
                    // Blends from 12% of the color up to 1.6× it, flashing toward white on beats.
                    // Both _BaseColor and _Color are set so shaders using either name pick up the
                    // color.
                    Color on = Color.Lerp(pc * 0.12f, Color.Lerp(pc, Color.white, kBeatPulse * AltarStepRise) * 1.6f, lv);
                    on.a = 1f;
                    kMpb.SetColor("_BaseColor", on);
                    kMpb.SetColor("_Color", on);
                    rd.SetPropertyBlock(kMpb);
                }
            if (kSpots != null)
                for (int i = 0; i < kSpots.Length; i++)
                {
                    Light sp = kSpots[i];
                    if (sp == null) continue;
                    float spd = 0.8f + kEnergy * RuneTrigger;
                    float aim = Mathf.Sin(now * spd + i * KPersp) * LairRSafe;
                    float pitch = 55f + Mathf.Sin(now * spd * RollTime + i) * AltarTopR;
                    sp.transform.rotation = Quaternion.Euler(pitch, aim, 0f);
                    sp.color = KPal[(i + kBeats) % KPal.Length];
                    // Intensity eases toward its target at a rate of 10 × deltaTime instead of
                    // jumping.
                    sp.intensity = Mathf.Lerp(sp.intensity, pl ? 1.6f + kBeatPulse * RuneTrigger + kEnergy * 1.5f : 1.2f, Time.deltaTime * 10f);
                }
            if (kStageLights != null)
                foreach (Light sl in kStageLights)
                    if (sl != null) sl.intensity = Mathf.Lerp(sl.intensity, 1.2f + kBeatPulse * (pl ? 1.2f : NarrOut), Time.deltaTime * 10f);
        }

        void RequestKaraokeTop()
        {
            // The timestamp is set before branching, so the 45 s throttle holds online and
            // offline.
            karaTopReqT = Time.unscaledTime;
            if (WorldNet.Online && WorldNet.I != null) { karaTopLocal = false; WorldNet.I.SendSocial(PObsidian, null); return; }
            LoadLocalKaraTop();
        }

        /// <summary>
        /// Reads a count byte, then name, int32 score, song byte and difficulty byte per entry. The
        /// field order must match the sender exactly.
        /// </summary>
        void OnKaraokeTop(BinaryReader r)
        {
            karaTop.Clear();
            karaTopLocal = false;
            int n = r.ReadByte();
            for (int i = 0; i < n; i++)
                karaTop.Add(new KRank { name = r.ReadString(), score = r.ReadInt32(), song = r.ReadByte(), diff = r.ReadByte() });
        }

        /// <summary>
        /// Scores of zero or less are ignored. Online, only the send happens; the local list is not
        /// touched.
        /// </summary>
        void SubmitKaraokeScore(int score, int song, int diff)
        {
            if (score <= 0) return;
            if (WorldNet.Online && WorldNet.I != null)
            {
                WorldNet.I.SendSocial(PFine, w => { w.Write(score); w.Write((byte)song); w.Write((byte)diff); });
                return;
            }
            LoadLocalKaraTop();
            string me = Save.charName ?? "Você";
            // Keeps one entry per name and replaces it only when the new score is higher. The list
            // is then sorted descending and trimmed to 10.
            int idx = karaTop.FindIndex(k => k.name == me);
            if (idx >= 0 && karaTop[idx].score >= score) return;
            if (idx >= 0) karaTop.RemoveAt(idx);
            karaTop.Add(new KRank { name = me, score = score, song = song, diff = diff });
            karaTop.Sort((k1, k2) => k2.score.CompareTo(k1.score));
            if (karaTop.Count > 10) karaTop.RemoveRange(10, karaTop.Count - 10);
            var sb = new System.Text.StringBuilder();
            // Each entry is stored as name|score|song|diff; with | and ; removed from names so
            // parsing can't split wrongly. Example: P1|1200|2|1;
            foreach (var k in karaTop) sb.Append(k.name.Replace("|", "").Replace(";", "")).Append('|').Append(k.score).Append('|').Append(k.song).Append('|').Append(k.diff).Append(';');
            PlayerPrefs.SetString("kara.top", sb.ToString());
            PlayerPrefs.Save();
        }

        void LoadLocalKaraTop()
        {
            karaTopLocal = true;
            karaTop.Clear();
            // The trailing ; produces an empty last piece, which fails the field-count check.
            // Entries with a non-numeric score are dropped, and an unparsable song or difficulty
            // becomes 0.
            foreach (string line in PlayerPrefs.GetString("kara.top", "").Split(';'))
            {
                string[] f = line.Split('|');
                if (f.Length >= 4 && int.TryParse(f[1], out int s))
                {
                    int.TryParse(f[2], out int so);
                    int.TryParse(f[3], out int di);
                    karaTop.Add(new KRank { name = f[0], score = s, song = so, diff = di });
                }
            }
            karaTop.Sort((k1, k2) => k2.score.CompareTo(k1.score));
        }

        void DrawKaraTopList(Rect r, float scale, float alpha)
        {
            Gui.RoundRect(r, new Color(0.05f, 0.03f, 0.1f, 0.88f * alpha), TunnelCeil * scale);
            Gui.RoundFrame(r, VoxelFactory.Hex("ff4ad8") * new Color(1, 1, 1, 0.9f * alpha), 2f * scale, TunnelCeil * scale);
            Gui.RoundRect(new Rect(r.x + TunnelCeil * scale, r.y, r.width - 28f * scale, 3f * scale), VoxelFactory.Hex("4ae8ff") * new Color(1, 1, 1, alpha), 2f);
            Gui.Text(new Rect(r.x, r.y + 8f * scale, r.width, 30f * scale), "TOP 10 : DEDOS NERVOSOS", Mathf.RoundToInt(GalHoldZ1 * scale),
                VoxelFactory.Hex("ff4ad8") * new Color(1, 1, 1, alpha), TextAnchor.MiddleCenter, 2);
            float y = r.y + CorruptCrossL * scale;
            float rowH = 25f * scale;
            if (karaTop.Count == 0)
            {
                Gui.Text(new Rect(r.x, y + GalHoldZ1 * scale, r.width, CorruptDonutOuter * scale), "Ninguém no placar ainda.\nSeja o primeiro!", Mathf.RoundToInt(15f * scale),
                    new Color(1, 1, 1, RollTime * alpha), TextAnchor.MiddleCenter, 1);
                return;
            }
            string me = Save.charName ?? "";
            // At most 10 rows are drawn. The row matching the local character name is highlighted,
            // and the top three get medal colors.
            for (int i = 0; i < Mathf.Min(10, karaTop.Count); i++)
            {
                KRank k = karaTop[i];
                Rect rr = new Rect(r.x + 10f * scale, y + i * rowH, r.width - GalHoldZ1 * scale, rowH - 3f * scale);
                bool mine = k.name == me;
                Gui.RoundRect(rr, new Color(1f, 1f, 1f, (mine ? 0.16f : i % 2 == 0 ? 0.06f : 0.02f) * alpha), 6f * scale);
                Color medal = i == 0 ? VoxelFactory.Hex("ffd84a") : i == 1 ? new Color(RiftClose, 0.88f, 0.95f) : i == 2 ? new Color(0.9f, 0.6f, 0.35f) : Color.white;
                Color mcol = medal * new Color(1, 1, 1, alpha);
                int fs = Mathf.RoundToInt(15f * scale);
                Gui.Text(new Rect(rr.x + 6f * scale, rr.y, 30f * scale, rr.height), (i + 1) + ".", fs, mcol, TextAnchor.MiddleLeft, 1);
                // The previous Loc.Suspend value is saved and restored around drawing the name, so
                // the change doesn't leak to other text.
                bool svs = Loc.Suspend;
                Loc.Suspend = true;
                // Names over 14 characters are cut to 14 plus an ellipsis. Song names are cut to
                // 12.
                string name = k.name.Length > 14 ? k.name.Substring(0, 14) + "…" : k.name;
                Gui.Text(new Rect(rr.x + TrSpeed * scale, rr.y, rr.width * 0.5f, rr.height), name, fs, (mine ? Gui.Accent : Color.white) * new Color(1, 1, 1, alpha), TextAnchor.MiddleLeft, 1);
                Loc.Suspend = svs;
                // A song index outside the known names shows no song text.
                string sn = k.song >= 0 && k.song < KaraokeChart.SongNames.Length ? KaraokeChart.SongNames[k.song] : "";
                if (sn.Length > 12) sn = sn.Substring(0, 12) + "…";
                Gui.Text(new Rect(rr.x, rr.y, rr.width - 90f * scale, rr.height), sn, Mathf.RoundToInt(11f * scale), new Color(1, 1, 1, 0.55f * alpha), TextAnchor.MiddleRight, 1);
                Gui.Text(new Rect(rr.x, rr.y, rr.width - 6f * scale, rr.height), k.score.ToString("N0"), fs, mcol, TextAnchor.MiddleRight, 1);
            }
            // Marks the list as the local PlayerPrefs copy when it came from LoadLocalKaraTop.
            if (karaTopLocal) Gui.Text(new Rect(r.x, r.yMax - 22f * scale, r.width, AltarTopR * scale), "(offline: placar deste PC)",
                Mathf.RoundToInt(11f * scale), new Color(1, 1, 1, NarrIn * alpha), TextAnchor.MiddleCenter, 1);
        }
    }
}
