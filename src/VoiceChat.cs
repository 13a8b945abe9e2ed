using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Voz das partes no online. Microfone reamostrado para 16 kHz mono, com gate e ganho
    /// automático, em quadros de 1600 amostras (100 ms), enviados em ADPCM. Cada remoto toca
    /// num clipe em loop de 2 s com buffer de jitter; a atenuação por distância é feita no ganho.
    /// </summary>
    public class VoiceChat : MonoBehaviour
    {
        /// <summary>
        /// Singleton, assigned in Awake; the static entry points (OnVoice, DrawHud, the MicName
        /// setter, SetMuted) check it for null before touching instance state.
        /// </summary>
        public static VoiceChat I;

        /// <summary>
        /// Every stage after resampling runs at this rate: the frame, the gate, the codec buffers
        /// and the Speaker clips.
        /// </summary>
        public const int Rate = 16000;
        /// <summary>
        /// When set and Mode is not off, Update keeps a local 2D Speaker, and Emit decodes its own
        /// encoded frames into it, even while not online.
        /// </summary>
        public static bool Loopback;
        /// <summary>
        /// 1600 samples, which is 100 ms at 16 kHz.
        /// </summary>
        public const int Frame = Rate / 10;
        public const float HearDistance = 35f;
        /// <summary>
        /// 320 samples (20 ms). A Frame splits into exactly five of these for gate analysis, and
        /// LeadSamples rounds up to multiples of it.
        /// </summary>
        const int Sub = 20 * Rate / 1000;
        /// <summary>
        /// After the last loud sub-block, ProcessFrame subtracts FrameSec per frame from the hang,
        /// so the gate stays open for roughly four more frames.
        /// </summary>
        const float HangTime = 0.4f;
        /// <summary>
        /// Traced: while T is held pttHang is 0.25; after release it drops to 0.15, then 0.05, so
        /// two more frames are sent before it goes negative.
        /// </summary>
        const float PttRelease = 0.25f;
        /// <summary>
        /// Target RMS of active speech for automatic gain; 0.1 linear is −20 dBFS.
        /// </summary>
        const float AgcTarget = 0.1f;
        const float AgcMaxGain = 6.0f, AgcMinGain = 0.5f;
        /// <summary>
        /// 0.1 s; the time step for the gate hang, the PTT hang and Speaker's expected send times.
        /// </summary>
        const float FrameSec = Frame / (float)Rate;

        // ── preferências ────────────────────────────────────────────────────
        public const int ModeOff = 0, ModePushToTalk = 1, ModeOpenMic = 2;
        /// <summary>
        /// Indexed by the ModeOff, ModePushToTalk and ModeOpenMic constants.
        /// </summary>
        public static readonly string[] ModeNames = { "Desligado", "Apertar para falar (T)", "Microfone aberto" };
        /// <summary>
        /// Values written are clamped to 0..2 and saved at once; push-to-talk is the default when
        /// nothing is stored.
        /// </summary>
        public static int Mode { get => PlayerPrefs.GetInt("voice.mode", ModePushToTalk); set { PlayerPrefs.SetInt("voice.mode", Mathf.Clamp(value, 0, 2)); PlayerPrefs.Save(); } }
        public static bool Hear { get => PlayerPrefs.GetInt("voice.hear", 1) == 1; set { PlayerPrefs.SetInt("voice.hear", value ? 1 : 0); PlayerPrefs.Save(); } }
        /// <summary>Master 0..2.</summary>
        public static float Volume { get => Mathf.Clamp(PlayerPrefs.GetFloat("voice.vol", 1f), 0f, 2f); set => PlayerPrefs.SetFloat("voice.vol", Mathf.Clamp(value, 0f, 2f)); }
        /// <summary>
        /// Read into userGain at the start of each Update and multiplied into every sample in
        /// PushSample, after the high-pass.
        /// </summary>
        public static float MicGain { get => Mathf.Clamp(PlayerPrefs.GetFloat("voice.micgain", 1f), 0f, 2f); set => PlayerPrefs.SetFloat("voice.micgain", Mathf.Clamp(value, 0f, 2f)); }
        public static bool AutoGain { get => PlayerPrefs.GetInt("voice.agc", 1) == 1; set { PlayerPrefs.SetInt("voice.agc", value ? 1 : 0); PlayerPrefs.Save(); } }
        /// <summary>Limiar do gate, 0..1, mapeado em −60..−15 dB.</summary>
        public static float Gate { get => PlayerPrefs.GetFloat("voice.gate", 0.3f); set => PlayerPrefs.SetFloat("voice.gate", Mathf.Clamp01(value)); }
        /// <summary>
        /// Maps the 0..1 Gate to decibels; for the default 0.3: −60 + 0.3 × 45 = −46.5 dB.
        /// </summary>
        public static float GateDb => Mathf.Lerp(-60f, -15f, Gate);
        /// <summary>
        /// Linear meter scale: −60 dB gives 0, −15 dB gives 1, and −37.5 dB gives 0.5.
        /// </summary>
        public static float MeterOf(float db) { return Mathf.Clamp01((db + 60f) / 45f); }
        /// <summary>Dispositivo preferido. Vazio usa o padrão do SO.</summary>
        public static string MicName
        {
            // An empty value makes StartMic pass null, which selects the system default device.
            get => PlayerPrefs.GetString("voice.mic", "");
            set
            {
                // Null is stored as empty, so the getter never returns null.
                PlayerPrefs.SetString("voice.mic", value ?? "");
                PlayerPrefs.Save();
                // Stops the running capture and clears the retry delay, so the next Update's
                // StartMic opens the new choice immediately.
                if (I != null) { I.StopMic(); I.micRetry = 0; }
            }
        }
        /// <summary>
        /// Cycles through the devices with the default at the end. For devices [A, B]: "" goes to
        /// A, A to B, and B back to "". A saved name that is no longer present also goes to the
        /// first device.
        /// </summary>
        public static void NextMic()
        {
            string[] devs = Microphone.devices;
            if (devs == null || devs.Length == 0) { MicName = ""; return; }
            string cur = MicName;
            int i = Array.IndexOf(devs, cur);
            MicName = i < 0 ? devs[0] : i + 1 < devs.Length ? devs[i + 1] : "";
        }

        // ── volume por jogador ──────────────────────────────────────────────
        static HashSet<string> muted;
        /// <summary>
        /// Loaded lazily on first access from a newline-separated list; empty lines are skipped.
        /// </summary>
        static HashSet<string> Muted
        {
            get
            {
                if (muted == null)
                {
                    muted = new HashSet<string>();
                    foreach (string n in PlayerPrefs.GetString("voice.muted", "").Split('\n'))
                        if (n.Length > 0) muted.Add(n);
                }
                return muted;
            }
        }
        public static bool IsMuted(string name) => !string.IsNullOrEmpty(name) && Muted.Contains(name);
        /// <summary>
        /// Updates the in-memory set and rewrites the whole newline-joined list to PlayerPrefs.
        /// </summary>
        public static void SetMuted(string name, bool on)
        {
            if (string.IsNullOrEmpty(name)) return;
            if (on) Muted.Add(name); else Muted.Remove(name);
            PlayerPrefs.SetString("voice.muted", string.Join("\n", Muted));
            PlayerPrefs.Save();
            // On mute, matching Speakers drop their queued audio at once; later packets from that
            // name are rejected in OnVoice.
            if (on && I != null)
                foreach (Speaker s in I.speakers.Values) if (s.name == name) s.Clear();
        }

        static Dictionary<string, float> playerVols;
        /// <summary>
        /// Parsed lazily from lines of the form name, tab, value.
        /// </summary>
        static Dictionary<string, float> PlayerVols
        {
            get
            {
                if (playerVols == null)
                {
                    playerVols = new Dictionary<string, float>();
                    // Uma entrada por linha "nome\tvalor"; o último tab separa o valor.
                    foreach (string kv in PlayerPrefs.GetString("voice.pvol", "").Split('\n'))
                    {
                        // Splitting at the last tab lets the name itself contain tabs. A line with
                        // no tab, a tab in first position or an unparsable value is skipped;
                        // parsed values are clamped to 0..2.
                        int tab = kv.LastIndexOf('\t');
                        float v;
                        if (tab > 0 && float.TryParse(kv.Substring(tab + 1),
                            NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                            playerVols[kv.Substring(0, tab)] = Mathf.Clamp(v, 0f, 2f);
                    }
                }
                return playerVols;
            }
        }
        public static float PlayerVolume(string name)
        {
            float v;
            // A player with no stored entry plays at unity volume.
            return string.IsNullOrEmpty(name) || !PlayerVols.TryGetValue(name, out v) ? 1f : v;
        }
        /// <param name="save">false durante o arrasto do controle; ao soltar, o slider salva.</param>
        public static void SetPlayerVolume(string name, float v, bool save)
        {
            if (string.IsNullOrEmpty(name)) return;
            v = Mathf.Clamp(v, 0f, 2f);
            // Values within 0.005 of 1 are stored as no entry, so 1.003 removes the player from
            // the map instead of saving it.
            if (Mathf.Abs(v - 1f) < 0.005f) PlayerVols.Remove(name); else PlayerVols[name] = v;
            if (save) SavePlayerVolumes();
        }
        /// <summary>
        /// Writes one line per entry with the invariant culture and up to three decimals; 1.23456
        /// becomes "1.235" and 0.75 stays "0.75".
        /// </summary>
        public static void SavePlayerVolumes()
        {
            var sb = new StringBuilder();
            foreach (var kv in PlayerVols)
            {
                if (sb.Length > 0) sb.Append('\n');
                sb.Append(kv.Key).Append('\t')
                  .Append(kv.Value.ToString("0.###", CultureInfo.InvariantCulture));
            }
            PlayerPrefs.SetString("voice.pvol", sb.ToString());
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Set once per processed frame by ProcessFrame and cleared by StopMic or by leaving the
        /// online mode.
        /// </summary>
        public bool Transmitting { get; private set; }
        /// <summary>
        /// Stays true for 0.3 s after the last transmitted frame; DrawHud uses it for the local
        /// head icon.
        /// </summary>
        public bool TalkingNow => Time.unscaledTime - lastTalk < 0.3f;

        /// <summary>Nível do quadro atual, 0..1, suavizado.</summary>
        public float MicLevel { get; private set; }
        /// <summary>Pico do quadro na escala do MeterOf; sobe na hora e desce devagar.</summary>
        public float MicMeter { get; private set; }
        /// <summary>Gate aberto agora.</summary>
        public bool MicOpen { get; private set; }

        public bool MicRunning => mic != null;

        /// <summary>Erro do microfone, ou null.</summary>
        public string MicError { get; private set; }

        /// <summary>
        /// Returns the existing instance; on the server process it creates nothing and returns
        /// null; otherwise it makes a GameObject that survives scene loads, and its Awake sets I.
        /// </summary>
        public static VoiceChat Ensure()
        {
            if (I != null) return I;
            if (WorldServer.IsServerProcess()) return null;
            var go = new GameObject("VoiceChat");
            DontDestroyOnLoad(go);
            return go.AddComponent<VoiceChat>();
        }

        void Awake() { I = this; }

        void OnDestroy() { StopMic(); }

        void OnApplicationPause(bool paused)
        {
            // Empties the queues and zeroes the clips, so looping clips do not replay stale audio
            // when the app resumes.
            if (paused) SilenceAll();
        }
        void OnApplicationFocus(bool focus)
        {
            // The same reset applies on focus loss, but only when the app does not keep running in
            // the background.
            if (!focus && !Application.runInBackground) SilenceAll();
        }

        /// <summary>Esvazia as filas e zera os clipes de todos os alto-falantes.</summary>
        void SilenceAll()
        {
            // Clear drops queued samples; Reprime zeroes the clip and forces the next Tick to
            // re-anchor write positions to the playhead.
            foreach (Speaker s in speakers.Values) { s.Clear(); s.Reprime(); }
            if (loop != null) { loop.Clear(); loop.Reprime(); }
        }

        /// <summary>
        /// Caps of 0 and 0 mean the device accepts any rate. Otherwise 48 kHz is preferred, then 16
        /// kHz, else 48 kHz clamped into range. A range of 8000..44100 gives 16000; a range of
        /// 22050..44100 gives 44100.
        /// </summary>
        static int PickRate(int minF, int maxF)
        {
            if (minF == 0 && maxF == 0) return 48000;
            if (48000 >= minF && 48000 <= maxF) return 48000;
            if (Rate >= minF && Rate <= maxF) return Rate;
            return Mathf.Clamp(48000, minF, maxF);
        }

        void StartMic()
        {
            // Does nothing while capture is running, or before micRetry after a failure.
            if (mic != null || Time.unscaledTime < micRetry) return;
            MicError = null;
            try
            {
                string[] devs = Microphone.devices;
                // With no devices it reports an error and waits 3 s before trying again.
                if (devs == null || devs.Length == 0) { MicError = "Nenhum microfone encontrado"; micRetry = Time.unscaledTime + 3f; return; }
                string want = MicName;
                // The saved device is used only if it is still listed; otherwise null selects the
                // default.
                micDevice = !string.IsNullOrEmpty(want) && Array.IndexOf(devs, want) >= 0 ? want : null;
                int minF, maxF;
                Microphone.GetDeviceCaps(micDevice, out minF, out maxF);
                int rate = PickRate(minF, maxF);
                // Records into a 2-second looping clip that ReadMic reads as a ring buffer.
                mic = Microphone.Start(micDevice, true, 2, rate);
                if (mic == null) { MicError = "Microfone indisponível"; micRetry = Time.unscaledTime + 3f; return; }
                // Uses the clip's real frequency when it reports one, since the device may not
                // honour the requested rate.
                micRate = mic.frequency > 0 ? mic.frequency : rate;
                // Read size is about 10 ms. The loop shrinks it until it divides the clip length,
                // so a read never straddles the wrap: 48 kHz gives 480 (96000 / 480 = 200) and
                // 44.1 kHz gives 441.
                micChunk = Mathf.Max(16, micRate / 100);
                while (micChunk > 16 && mic.samples % micChunk != 0) micChunk--;
                if (chunkBuf.Length != micChunk) chunkBuf = new float[micChunk];
                micPos = 0;
                // Resets filters, the resampler, the gate and AGC state for the new rate.
                ResetCapture();
            }
            catch (Exception e) { MicError = "Microfone indisponível"; Debug.LogWarning("[voz] " + e.Message); mic = null; micRetry = Time.unscaledTime + 3f; }
        }

        /// <summary>
        /// Builds fresh filter objects, which discards their internal state, and restarts the
        /// frame, gate and AGC state.
        /// </summary>
        void ResetCapture()
        {
            frameFill = 0;
            prevValid = sending = false;
            hang = pttHang = 0f;
            agc = 1f;
            MicOpen = false;
            // The 90 Hz high-pass runs at 16 kHz because PushSample applies it after resampling.
            hp = Biquad.HighPass(Rate, 90f, 0.7071f);
            // The anti-alias filters are built only for downsampling. The three Q values cascade
            // into one sixth-order Butterworth response.
            if (micRate > Rate)
            {
                // Butterworth de 6ª ordem em 6,5 kHz antes de decimar para 16 kHz.
                aa0 = Biquad.LowPass(micRate, 6500f, 0.5176f);
                aa1 = Biquad.LowPass(micRate, 6500f, 0.7071f);
                aa2 = Biquad.LowPass(micRate, 6500f, 1.9319f);
            }
            // Input samples per output sample; at 48 kHz this is 3, so one output is produced for
            // every third input.
            rsStep = micRate / (double)Rate;
            // Starting at 1 makes the very first input sample produce an output.
            rsT = 1.0;
            rsPrev = 0f;
        }

        void StopMic()
        {
            if (mic == null) return;
            // Exceptions from ending the device are ignored, so the state below is always reset.
            try { Microphone.End(micDevice); } catch { }
            mic = null;
            frameFill = 0; prevValid = sending = false;
            Transmitting = MicOpen = false;
            // micRetry is left alone, so a retry delay already in force still applies.
            MicMeter = meterRaw = 0f;
        }

        /// <summary>
        /// Initial size matches 48 kHz; StartMic reallocates it whenever micChunk differs.
        /// </summary>
        float[] chunkBuf = new float[480];
        float userGain = 1f;

        void Update()
        {
            // Exponential average of frame time, with each sample capped at 0.1 s; LeadSamples
            // sizes the write-ahead from it.
            dtSmooth = Mathf.Lerp(dtSmooth, Mathf.Min(Time.unscaledDeltaTime, 0.1f), 0.05f);
            if (!WorldMode.Active)
            {
                // Runs only on the first Update after leaving the online mode: stops capture and
                // destroys every Speaker together with its clip.
                if (wasOnline)
                {
                    StopMic();
                    foreach (Speaker s in speakers.Values) s.Destroy();
                    speakers.Clear();
                }
                if (loop != null) { loop.Destroy(); loop = null; }
                wasOnline = false;
                Transmitting = false;
                return;
            }
            wasOnline = true;

            // A gap over 1.2 s between frames means the clip playheads moved an unknown number of
            // loops, so every Speaker is reprimed below.
            bool wake = Time.unscaledDeltaTime > 1.2f;

            userGain = MicGain;

            // Push-to-talk cannot be used without focus, so capture stops then; open mic keeps
            // recording without focus.
            if (Mode == ModeOff || (!Application.isFocused && Mode == ModePushToTalk)) StopMic();
            else { StartMic(); ReadMic(); }
            // Peak-hold meter: it jumps up at once and falls toward the new value at 1.5 units per
            // second.
            MicMeter = meterRaw > MicMeter ? meterRaw : Mathf.MoveTowards(MicMeter, meterRaw, Time.unscaledDeltaTime * 1.5f);

            int lead = LeadSamples();
            float master = Sfx.VolMaster;
            float mine = Volume;
            // The listener for distance gain is the player, else the main camera, else the origin.
            Vector3 listen = WorldMode.I != null && WorldMode.I.player != null
                ? WorldMode.I.player.transform.position
                : (Camera.main != null ? Camera.main.transform.position : Vector3.zero);
            // The list is reused across frames to avoid allocating; it is created on first need.
            gone?.Clear();
            foreach (KeyValuePair<uint, Speaker> kv in speakers)
            {
                Speaker s = kv.Value;
                WorldNet.Remote r = null;
                // A Speaker whose remote has left is queued for removal and not ticked.
                if (WorldNet.I == null || !WorldNet.I.remotes.TryGetValue(kv.Key, out r)) { (gone ?? (gone = new List<uint>())).Add(kv.Key); continue; }
                s.name = r.name;
                Transform ft = r.f != null ? r.f.transform : null;
                s.Follow(ft);
                // Party members, and senders with no fighter, get no distance attenuation.
                float dist = s.party || ft == null ? 1f : DistGain(Vector3.Distance(ft.position, listen));
                // For example, Volume 1, player volume 0.5 and 28 m (DistGain 0.5) give 0.25;
                // muted players get 0.
                s.gainWant = IsMuted(r.name) ? 0f : mine * PlayerVolume(r.name) * dist;
                if (wake) s.Reprime();
                s.Tick(lead, master);
                // A Speaker that has received nothing for 20 s is removed.
                if (Time.unscaledTime - s.lastHeard > 20) (gone ?? (gone = new List<uint>())).Add(kv.Key);
            }
            // Removal happens after the loop because the dictionary cannot change while being
            // enumerated.
            if (gone != null) foreach (uint k in gone) { speakers[k].Destroy(); speakers.Remove(k); }

            if (Loopback && Mode != ModeOff)
            {
                // Created as id 0 with party spatialisation and then made fully 2D; the camera
                // placement is kept for completeness.
                if (loop == null) { loop = new Speaker(0, transform); loop.SetParty(true); loop.Make2D(); }
                if (Camera.main != null) loop.Place(Camera.main.transform.position);
                // Loopback uses only the master voice Volume, with no per-player or distance
                // factor.
                loop.gainWant = mine;
                if (wake) loop.Reprime();
                loop.Tick(lead, master);
            }
            else if (loop != null) { loop.Destroy(); loop = null; }
        }

        /// <summary>
        /// Starts at 60 fps until the average settles.
        /// </summary>
        static float dtSmooth = 1f / 60f;

        /// <summary>Quanto escrever à frente do playhead: 40 ms mais 1,5 frame, alinhado ao sub-bloco.</summary>
        static int LeadSamples()
        {
            // At 60 fps: 0.04 + 1.5/60 = 0.065 s, or 1040 samples, which is within 960..4800;
            // rounded up to 320 it becomes 1280 (80 ms).
            return (Mathf.Clamp((int)(Rate * (0.04f + 1.5f * dtSmooth)), 60 * Rate / 1000,
                300 * Rate / 1000) + Sub - 1) / Sub * Sub;
        }

        /// <summary>
        /// Keyed by the sender's remote id from OnVoice.
        /// </summary>
        Dictionary<uint, Speaker> speakers = new Dictionary<uint, Speaker>();
        /// <summary>
        /// Gain applied at the end of the previous frame; the next frame ramps from it.
        /// </summary>
        float agc = 1f;

        readonly float[] frame = new float[Frame];
        /// <summary>
        /// Holds the last processed frame, sent with a fade-in as pre-roll when transmission
        /// starts.
        /// </summary>
        readonly float[] prev = new float[Frame];
        /// <summary>
        /// A faded copy of the frame being encoded, so the source arrays stay untouched.
        /// </summary>
        readonly float[] sendBuf = new float[Frame];

        /// <summary>
        /// Full volume up to 10 m, a smooth fall to 0.5 at 28 m, then linear to 0 at 36 m. At 19 m
        /// SmoothStep(0.5) gives 0.75; at 32 m it is 0.25.
        /// </summary>
        static float DistGain(float d)
        {
            if (d <= 10f) return 1f;
            if (d <= 28f) return Mathf.Lerp(1f, 0.5f, Mathf.SmoothStep(0f, 1f, (d - 10f) / 18f));
            return Mathf.Lerp(0.5f, 0f, Mathf.Clamp01((d - 28f) / 8f));
        }

        /// <summary>
        /// Second-order filter with standard low- or high-pass coefficients normalised by a0, run
        /// in transposed direct form II.
        /// </summary>
        sealed class Biquad
        {
            public static Biquad LowPass(float fs, float fc, float q) { return Make(fs, fc, q, false); }
            public static Biquad HighPass(float fs, float fc, float q) { return Make(fs, fc, q, true); }
            static Biquad Make(float fs, float fc, float q, bool high)
            {
                // The cutoff is limited to 0.45 of the sample rate, which keeps w below Nyquist.
                float w = 2 * Mathf.PI * Mathf.Min(fc, fs * 0.45f) / fs;
                float cs = Mathf.Cos(w), sn = Mathf.Sin(w);
                float alpha = sn / (2 * q), a0 = 1 + alpha;
                Biquad b = new Biquad();
                if (high) { b.b0 = (1 + cs) / 2; b.b1 = -(1 + cs); b.b2 = (1 + cs) / 2; }
                else { b.b0 = (1 - cs) / 2; b.b1 = 1 - cs; b.b2 = (1 - cs) / 2; }
                b.a1 = -2 * cs; b.a2 = 1 - alpha;
                b.b0 /= a0; b.b1 /= a0; b.b2 /= a0; b.a1 /= a0; b.a2 /= a0;
                return b;
            }
            /// <summary>
            /// z1 and z2 carry state between calls, so each instance must process only one
            /// continuous stream.
            /// </summary>
            float b0, b1, b2, a1, a2, z1, z2;
            public float Run(float x)
            {
                float y = b0 * x + z1;
                z1 = b1 * x - a1 * y + z2;
                z2 = b2 * x - a2 * y;
                return y;
            }
        }

        /// <summary>
        /// Pulls all complete chunks recorded since micPos and pushes their samples one by one;
        /// whole frames are processed and sent inside this call.
        /// </summary>
        void ReadMic()
        {
            if (mic == null) return;
            // If recording has stopped, for example when the device is unplugged, it reports that
            // and waits 2 s before StartMic tries again.
            if (!Microphone.IsRecording(micDevice)) { StopMic(); MicError = "Microfone desconectado"; micRetry = Time.unscaledTime + 2f; return; }
            int pos = Microphone.GetPosition(micDevice), len = mic.samples;
            if (pos < 0 || len <= 0) return;             // dispositivo recém-religado
            // Circular distance from the read position to the write head. With len 96000, micPos
            // 95520 and pos 480 it is 960.
            int avail = pos - micPos;
            if (avail < 0) avail += len;
            // Atraso acima de meio buffer: pula para a posição atual em vez de processar o atraso.
            if (avail > len / 2)
            {
                // Jumps to the write head aligned down to a chunk, dropping the partial frame and
                // the pre-roll so nothing stale is joined.
                micPos = pos / micChunk * micChunk;
                if (micPos >= len) micPos = 0;
                frameFill = 0; prevValid = false;
                return;
            }
            while (avail >= micChunk)
            {
                // Keeps the read inside the clip; chunk alignment normally makes this unneeded.
                if (micPos + micChunk > len) micPos = 0;
                mic.GetData(chunkBuf, micPos);
                for (int i = 0; i < micChunk; i++) InputSample(chunkBuf[i]);
                // Advances the position with wrap-around.
                micPos += micChunk; if (micPos >= len) micPos -= len;
                avail -= micChunk;
            }
        }

        // Reamostragem por interpolação linear para 16 kHz.
        double rsT, rsStep;
        /// <summary>
        /// Previous input sample, the left end of the interpolation segment.
        /// </summary>
        float rsPrev;

        void InputSample(float x)
        {
            // At exactly 16 kHz samples pass straight through, with no filtering or interpolation.
            if (micRate == Rate) { PushSample(x); return; }
            if (micRate > Rate)
            {
                // Anti-alias antes de decimar.
                x = aa2.Run(aa1.Run(aa0.Run(x)));
            }
            // Emits outputs at fractional positions rsT between rsPrev and x. At step 3 one of
            // every three inputs yields x itself; at 8 kHz (step 0.5) each input yields a midpoint
            // and then x.
            while (rsT <= 1)
            {
                PushSample(rsPrev + (x - rsPrev) * (float)rsT);
                rsT += rsStep;
            }
            // Carries the fractional position into the next input interval.
            rsT -= 1; rsPrev = x;
        }

        void PushSample(float x)
        {
            // High-pass first, then the user gain; a full frame is processed immediately and
            // filling restarts at 0.
            frame[frameFill++] = hp.Run(x) * userGain;
            if (frameFill >= Frame) { frameFill = 0; ProcessFrame(); }
        }

        float meterRaw;

        /// <summary>
        /// Measures the frame, updates the gate and meters, applies ramped AGC with soft clipping,
        /// decides whether to transmit, and sends with pre-roll or a fade-out at the edges.
        /// </summary>
        void ProcessFrame()
        {
            bool ptt = Mode == ModePushToTalk;
            float th = GateDb;
            // Hysteresis: once open, the gate closes only 4 dB lower, so −46.5 dB becomes −50.5
            // dB.
            float dn = MicOpen ? th - 4f : th;
            // Push-to-talk sends whatever the gate says, so AGC measures any sub-block above
            // min(threshold, −45 dB); for a −30 dB threshold, that is −45.
            float gateDn = ptt ? Mathf.Min(th, -45f) : dn;
            float peakDb = -120f, activeSum = 0f;
            int activeN = 0;
            bool above = false;
            for (int s = 0; s < Frame; s += Sub)
            {
                float sum = 0f;
                for (int j = s; j < s + Sub; j++) sum += frame[j] * frame[j];
                float rms = Mathf.Sqrt(sum / Sub);
                // The small offset avoids the log of zero and puts silence near −120 dB.
                float db = 20f * Mathf.Log10(rms + 1e-6f);
                if (db > peakDb) peakDb = db;
                // One loud 20 ms sub-block is enough to open the gate.
                if (db > dn) above = true;
                if (db > gateDn) { activeSum += sum; activeN += Sub; }
            }
            meterRaw = MeterOf(peakDb);
            // Linear peak times 8, clamped, then moved halfway toward it each frame; −30 dB peaks
            // give 0.0316 × 8 ≈ 0.25.
            MicLevel = Mathf.Lerp(MicLevel, Mathf.Clamp01(Mathf.Pow(10f, peakDb / 20f) * 8f), 0.5f);
            // Each loud frame restarts the hang; each quiet frame removes 0.1 s.
            if (above) hang = HangTime; else hang -= FrameSec;
            MicOpen = hang > 0;

            float target = 1f;
            if (AutoGain)
            {
                // With no active sub-blocks the gain stays where it was, so silence does not pump
                // it up.
                target = agc;
                if (activeN > 0)
                {
                    float rmsA = Mathf.Sqrt(activeSum / activeN);
                    // RMS 0.02 wants gain 5; RMS 0.01 would want 10 but is clamped to 6.
                    float desired = Mathf.Clamp(AgcTarget / Mathf.Max(rmsA, 1e-5f), AgcMinGain, AgcMaxGain);
                    // Cuts happen fast (halfway per frame) and boosts slowly (12% per frame); from
                    // 1 toward 5 the next gain is 1.48.
                    target = Mathf.Lerp(agc, desired, desired < agc ? 0.5f : 0.12f);
                }
            }
            float applied = agc;
            // Ramps from the old gain to the new one across the frame to avoid a step, then
            // soft-clips.
            for (int i = 0; i < Frame; i++)
                frame[i] = SoftClip(frame[i] * (applied + (target - applied) * (i / (float)Frame)));
            agc = target;

            bool tx;
            if (ptt)
            {
                // The T key counts only when no GUI control holds keyboard focus, so typing in a
                // text field does not transmit, and only when the app is focused.
                if (InputUtil.KeyHeld(AVKey.T)
                    && GUIUtility.keyboardControl == 0 && Application.isFocused)
                    pttHang = PttRelease;
                else pttHang -= FrameSec;
                tx = pttHang > 0;
            }
            else tx = MicOpen;

            if (tx)
            {
                // At the start of transmission, the previous 100 ms goes out first with a fade-in,
                // so the first syllable is not cut.
                if (!sending && prevValid) Emit(prev, 1);
                Emit(frame, 0);
            }
            else if (sending) Emit(frame, 2);
            sending = tx;
            Transmitting = tx;
            if (tx) lastTalk = Time.unscaledTime;
            // Every processed frame becomes the pre-roll candidate, whether or not it was sent.
            Array.Copy(frame, prev, Frame);
            prevValid = true;
        }

        /// <summary>
        /// fade 1: silent for the first 640 samples (40 ms), then a linear ramp over the last 960.
        /// fade 2: a ramp down over 800 samples (50 ms), then silence. 0 leaves the frame as is.
        /// </summary>
        void Emit(float[] src, int fade)
        {
            for (int i = 0; i < Frame; i++)
            {
                float k = 1f;
                if (fade == 1) k = i < 640 ? 0f : (i - 640) / (float)(Frame - 640);
                else if (fade == 2) k = i < 800 ? 1f - i / 800f : 0f;
                sendBuf[i] = src[i] * k;
            }
            bool online = WorldNet.I != null && WorldNet.Online;
            // Offline without an active loopback, nothing is encoded and seq does not advance.
            if (!online) { if (!Loopback || loop == null) return; }
            byte[] enc = Adpcm.Encode(sendBuf);
            if (online)
            {
                // Em grupo, só o grupo recebe; sem grupo, vai para todos.
                List<uint> group = WorldMode.I != null ? WorldMode.I.PartyOthers() : null;
                // A null recipient list means every player receives the frame.
                WorldNet.I.SendVoice(seq, enc, group != null && group.Count > 0 ? group : null);
            }
            if (Loopback && loop != null)
            {
                // Loopback decodes the same bytes that were sent, so what is heard includes the
                // codec's effect.
                int n = Adpcm.Decode(enc, decodeBuf);
                loop.Push(decodeBuf, n, seq);
            }
            // seq is a ushort and wraps after 65535; Speaker.Push compares sequence numbers with
            // ushort subtraction.
            seq++;
        }

        /// <summary>Identidade até |x|=0.6; acima, compressão suave que nunca passa de 1.0.</summary>
        static float SoftClip(float x)
        {
            float ax = Mathf.Abs(x);
            if (ax <= 0.6f) return x;
            // Traced: x = 1.0 gives q = 1 and y = 0.8; larger inputs approach 1.0.
            float q = (ax - 0.6f) / 0.4f;
            float y = 0.6f + 0.4f * q / (1 + q);
            return x < 0 ? -y : y;
        }

        // ── Receber ─────────────────────────────────────────────────────────────
        public static void OnVoice(uint from, ushort sq, byte[] data, bool party)
        {
            // Drops packets when there is no instance, hearing is off, or the payload is shorter
            // than 4 bytes.
            if (I == null || !Hear || data == null || data.Length < 4) return;
            WorldNet.Remote r;
            // Packets from ids not present in the remotes table are ignored.
            if (WorldNet.I == null || !WorldNet.I.remotes.TryGetValue(from, out r)) return;
            // Filtro no cliente: recebeu o pacote, mas não toca.
            if (IsMuted(r.name)) return;
            // Em grupo, só toca a voz de quem é do grupo.
            List<uint> group = WorldMode.I != null ? WorldMode.I.PartyOthers() : null;
            bool inGroup = group != null && group.Count > 0;
            // While in a party, voices from outside it are not played.
            if (inGroup && !group.Contains(from)) return;
            Speaker s;
            // The first packet from a sender creates its Speaker.
            if (!I.speakers.TryGetValue(from, out s)) { s = new Speaker(from, I.transform); I.speakers[from] = s; }
            s.name = r.name;
            // Party status lowers the spatial blend, and Update then skips distance attenuation.
            s.SetParty(party || inGroup);
            // decodeBuf is a shared static buffer of 8000 samples; Decode returns how many it
            // filled.
            int n = Adpcm.Decode(data, decodeBuf);
            s.Push(decodeBuf, n, sq);
        }

        /// <summary>Está falando agora? Usa o timeout de FALA, não o de expulsão.</summary>
        public bool IsSpeaking(uint id)
        {
            Speaker s;
            // True if a packet arrived within 0.35 s, or if queued audio is still playing.
            return speakers.TryGetValue(id, out s) && (Time.unscaledTime - s.lastHeard < 0.35f || s.Playing);
        }

        /// <summary>
        /// Plays one sender: Push appends decoded samples to a ring queue, and Tick writes them
        /// through FillBlock into a looping 2-second clip just ahead of the playhead, holding a
        /// jitter buffer before playback starts.
        /// </summary>
        class Speaker
        {
            /// <summary>
            /// 320 samples (20 ms); clip writes and zeroing happen in these units.
            /// </summary>
            public const int Block = 320;
            // Fila e clipe na mesma taxa de 16 kHz.
            const int ClipLen = Rate * 2;
            /// <summary>
            /// 96 samples (6 ms) of fade-in after playback starts, a drop or a write jump.
            /// </summary>
            const int FadeLen = 96;
            static float[] zeroClip;
            public uint id; public string name = ""; public float lastHeard = -99; public bool party;
            GameObject go; AudioSource src; AudioClip clip;
            /// <summary>
            /// The queue holds up to 2 s; Push discards the oldest samples on overflow.
            /// </summary>
            readonly float[] q = new float[ClipLen];
            int qRead, qWrite, qCount;
            bool playing;
            ushort uttSeq; float bufferSince = -1;
            float jitter = 0.04f, uttTime = -99, lastArrive = -99;
            ushort lastSeq; float underrunAt = -1;
            float frac, lastSample, speed = 1f;
            int fadeIn = FadeLen;
            /// <summary>
            /// Absolute sample counts that never wrap; clip positions are these counts modulo
            /// ClipLen.
            /// </summary>
            long playAbs, writeAbs, clearAbs;
            int lastTs;
            bool primed;
            float gainCur;
            public bool Playing => playing;
            public float gainWant = 1f;
            /// <summary>
            /// Queue depth needed before playback. With jitter 0.04: 0.03 + 0.048 = 0.078 s, or
            /// 1248 samples; with lead 1280 that gives 1600 + 1280 + 1248 = 4128.
            /// </summary>
            int Target(int lead)
            {
                return Frame + lead + (int)(Rate * Mathf.Clamp(0.03f + jitter * 1.2f, 0.05f, 0.3f));
            }
            public Speaker(uint id, Transform parent)
            {
                this.id = id;
                go = new GameObject("Voice_" + id);
                go.transform.SetParent(parent, false);
                src = go.AddComponent<AudioSource>();
                // Mostly 3D by default; SetParty lowers it to 0.25 for party members.
                src.spatialBlend = 0.75f;
                src.rolloffMode = AudioRolloffMode.Custom;
                // Flat curve: the AudioSource itself does not attenuate with distance.
                src.SetCustomCurve(AudioSourceCurveType.CustomRolloff, Flat);
                // Curva plana: a atenuação por distância é feita no ganho (DistGain).
                src.minDistance = 1f; src.maxDistance = 500f; src.spread = 40f;
                // In Unity a lower priority value means the source is less likely to be culled.
                src.dopplerLevel = 0f; src.reverbZoneMix = 0f; src.priority = 16;
                src.loop = true; src.playOnAwake = false;
                // A non-streamed 2-second mono clip at 16 kHz; it starts playing at once, and Tick
                // writes into it while it loops.
                clip = AudioClip.Create("voice" + id, ClipLen, 1, Rate, false);
                src.clip = clip;
                src.Play();
            }
            public void Make2D()
            {
                if (src != null) src.spatialBlend = 0f;
            }
            public void Place(Vector3 p) { if (go != null) go.transform.position = p; }
            /// <summary>
            /// Places the source 1.6 m above the sender's fighter. A party member without a fighter
            /// is placed at the camera; anyone else without one has their queue cleared.
            /// </summary>
            public void Follow(Transform t)
            {
                if (go == null) return;
                if (t != null) go.transform.position = t.position + Vector3.up * 1.6f;
                else if (party) { if (Camera.main != null) go.transform.position = Camera.main.transform.position; }
                else Clear();
            }
            public void SetParty(bool on)
            {
                // Changes the spatial blend only when party status actually flips.
                if (party == on || src == null) return;
                party = on;
                src.spatialBlend = on ? 0.25f : 0.75f;
            }
            public void Push(float[] pcm, int n, ushort sq)
            {
                // Underrun logo antes de chegar o pacote seguinte: o jitter estava curto, aumenta.
                float me = Time.unscaledTime;
                // Lower-case comment aside, the growth applies only when the new packet directly
                // follows the previous one, and jitter is capped at 250 ms.
                if (underrunAt > 0 && me - underrunAt < 0.35f && sq == (ushort)(lastSeq + 1))
                    jitter = Mathf.Min(0.25f, jitter + 0.03f);
                underrunAt = -1;
                lastSeq = sq;
                // A gap over 0.5 s starts a new utterance and resets the timing reference to this
                // packet.
                if (me - lastArrive > 0.5f) { uttTime = me; uttSeq = sq; }
                else
                {
                    // Drifts the reference by 0.2 ms per packet.
                    uttTime += 0.0002f;
                    // Expected send time from the sequence distance. Five frames after uttSeq
                    // means uttTime + 0.5 s; arriving at +0.58 makes late 0.08, which raises
                    // jitter from 0.04 to 0.08.
                    float sent = uttTime + (ushort)(sq - uttSeq) * FrameSec;
                    float late = me - sent;
                    // An early packet moves the reference earlier instead of counting as negative
                    // lateness.
                    if (late < 0) { uttTime += late; late = 0; }
                    // Jitter rises at once to the measured lateness (capped at 0.25 s) and
                    // otherwise decays 1.5 ms per packet, never below 20 ms.
                    jitter = late > jitter ? Mathf.Min(late, 0.25f) : Mathf.Max(0.02f, jitter - 0.0015f);
                }
                lastArrive = me;
                // On overflow the read index advances past the oldest samples, keeping the newest.
                if (qCount + n > q.Length) { int drop = qCount + n - q.Length; qRead = (qRead + drop) % q.Length; qCount -= drop; }
                // Marks when buffering began, used by Tick's timeout, only while idle and nearly
                // empty.
                if (!playing && qCount < Block / 2) bufferSince = me;
                for (int i = 0; i < n; i++) { q[qWrite++] = pcm[i]; if (qWrite >= q.Length) qWrite = 0; }
                qCount += n;
                lastHeard = me;
            }
            /// <summary>
            /// Stops playback and drops queued audio; the clip keeps its samples until written or
            /// zeroed.
            /// </summary>
            public void Clear() { qRead = qWrite = qCount = 0; playing = false; }

            /// <summary>Reescreve todo o clipe com zero.</summary>
            public void Reprime()
            {
                if (clip == null) return;
                if (zeroClip == null) zeroClip = new float[ClipLen];
                // Zeroes the whole clip and forces the next Tick to re-anchor write positions to
                // the playhead.
                clip.SetData(zeroClip, 0);
                primed = false; lastSample = 0;
            }

            /// <summary>
            /// Rounds up to a Block multiple; 1000 becomes 1280.
            /// </summary>
            static long AlignUp(long x) { return (x + Block - 1) / Block * Block; }

            /// <summary>Escreve no clipe em loop à frente do playhead e controla o buffer de jitter.</summary>
            public void Tick(int lead, float master)
            {
                if (src == null || clip == null) return;
                // Clip volume carries only the master level. Per-speaker gain, up to 2 × 2, is
                // applied to the samples in FillBlock and bounded by SoftClip.
                src.volume = Mathf.Clamp01(master);
                // Restarts the source if something stopped it, so timeSamples keeps advancing.
                if (!src.isPlaying) src.Play();
                int ts = src.timeSamples;
                if (!primed)
                {
                    primed = true;
                    // Priming anchors the absolute counters to the current playhead; the first
                    // write lands at least one Block ahead, aligned to a Block.
                    lastTs = ts; playAbs = ts;
                    writeAbs = clearAbs = AlignUp(playAbs + Block);
                    gainCur = gainWant;
                }
                // Playhead advance with wrap: lastTs 31800 and ts 200 give d = 400. This assumes
                // less than one full loop per Update; longer gaps are handled by the wake reprime.
                int d = ts - lastTs; if (d < 0) d += ClipLen; lastTs = ts;
                playAbs += d;

                float now = Time.unscaledTime;
                int target = Target(lead);
                // Playback starts with at least half a Block queued, once the target is reached or
                // after waiting (target − Frame)/Rate seconds. For target 4128 the wait is 2528 /
                // 16000 ≈ 0.158 s.
                if (!playing && qCount >= Block / 2 && (qCount >= target || now - bufferSince >= (target - Frame) / (float)Rate))
                {
                    playing = true; fadeIn = 0; frac = 0;
                }

                // More than 9600 samples (600 ms) over target: the excess is discarded down to
                // target, with a fresh fade-in.
                if (qCount > target + 9600) { int drop = qCount - target; qRead = (qRead + drop) % q.Length; qCount -= drop; fadeIn = 0; }
                // Plays 5% faster once the queue is more than 150 ms over target, and returns to
                // normal speed only when it is back at target.
                if (qCount > target + Frame + 800) speed = 1.05f;
                else if (qCount <= target) speed = 1f;

                // If the playhead has reached unwritten audio, writing jumps ahead of it with a
                // fade-in, instead of writing behind the playhead.
                if (writeAbs < playAbs + Block) { writeAbs = AlignUp(playAbs + Block); fadeIn = 0; }
                long end = playAbs + lead;
                // Writes Block by Block until lead samples ahead of the playhead; each block ramps
                // from the previous gain to gainWant.
                while (writeAbs < end)
                {
                    float g1 = gainWant;
                    FillBlock(gainCur, g1, now);
                    gainCur = g1;
                    // ClipLen (32000) is a multiple of Block and writeAbs stays Block-aligned, so
                    // a block never straddles the clip's end.
                    clip.SetData(block, (int)(writeAbs % ClipLen));
                    writeAbs += Block;
                }
                // Zera a volta anterior do clipe 1,4 s à frente da escrita, em blocos de 20 ms,
                // para o loop não repetir áudio velho.
                if (clearAbs < writeAbs) clearAbs = writeAbs;
                // 22400 samples is 1.4 s; with a 2 s clip, that region holds audio from the
                // previous loop.
                long far = writeAbs + 22400;
                while (clearAbs < far)
                {
                    clip.SetData(zeros, (int)(clearAbs % ClipLen));
                    clearAbs += Block;
                }
            }

            void FillBlock(float g0, float g1, float now)
            {
                for (int i = 0; i < Block; i++)
                {
                    float o;
                    // Two queued samples are needed to interpolate between q[qRead] and the next
                    // one.
                    if (playing && qCount >= 2)
                    {
                        int i1 = qRead + 1; if (i1 >= q.Length) i1 = 0;
                        // Linear interpolation at frac; at speed 1.05 the read position advances
                        // slightly faster than output, shrinking the queue.
                        o = q[qRead] + (q[i1] - q[qRead]) * frac;
                        frac += speed;
                        while (frac >= 1f)
                        {
                            frac -= 1f;
                            if (++qRead >= q.Length) qRead = 0;
                            qCount--;
                        }
                        // Fade-in counts per output sample across blocks until FadeLen is reached.
                        if (fadeIn < FadeLen)
                        {
                            o *= fadeIn / (float)FadeLen;
                            fadeIn++;
                        }
                        lastSample = o;
                    }
                    else
                    {
                        // An underrun stops playback, restarts buffering, and records the time so
                        // Push can widen the jitter buffer.
                        if (playing) { playing = false; bufferSince = now; underrunAt = now; }
                        // Sem dados: o último sample decai até zero, sem degrau.
                        lastSample *= 0.96f; o = lastSample;
                    }
                    // Linear ramp from the gain of the previous block to the current one across
                    // this block.
                    float g = g0 + (g1 - g0) * (i / (float)Block);
                    block[i] = SoftClip(o * g);
                }
            }

            public void Destroy()
            {
                // Speaker some quando o remoto sumiu, no timeout de 20 s ou ao sair do mundo;
                // o clipe vai junto.
                if (go != null) UnityEngine.Object.Destroy(go);
                if (clip != null) UnityEngine.Object.Destroy(clip);
            }

            /// <summary>
            /// A rolloff of 1 at every distance.
            /// </summary>
            static readonly AnimationCurve Flat = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
            static readonly float[] zeros = new float[Block];
            readonly float[] block = new float[Block];
        }

        /// <summary>
        /// 8000 samples (0.5 s), shared by OnVoice and loopback; each decode is consumed at once by
        /// Push, which copies it into the queue.
        /// </summary>
        static readonly float[] decodeBuf = new float[Rate / 2];

        float lastTalk = -99;
        bool wasOnline;
        /// <summary>
        /// Local loopback speaker, created and destroyed by Update.
        /// </summary>
        Speaker loop;
        /// <summary>
        /// Ids to remove, filled during Update's speaker loop.
        /// </summary>
        List<uint> gone;

        // ── Captura ──────────────────────────────────────────────────────────
        AudioClip mic;
        /// <summary>
        /// Null selects the system default device.
        /// </summary>
        string micDevice;
        /// <summary>
        /// micPos is the next read offset in the mic clip; micChunk is the read size chosen in
        /// StartMic.
        /// </summary>
        int micRate, micPos, micChunk;
        /// <summary>
        /// Earliest unscaled time at which StartMic may try again after a failure.
        /// </summary>
        float micRetry;
        Biquad hp, aa0, aa1, aa2;
        /// <summary>
        /// Next write index in frame; a full frame triggers ProcessFrame.
        /// </summary>
        int frameFill;
        /// <summary>
        /// prevValid means prev holds a full processed frame; sending means the last frame was
        /// transmitted.
        /// </summary>
        bool prevValid, sending;
        float hang, pttHang;
        /// <summary>
        /// Packet sequence number, incremented after each emitted frame.
        /// </summary>
        ushort seq;

        // ── HUD de voz ──────────────────────────────
        public static void DrawHud(Camera cam)
        {
            if (I == null || !WorldMode.Active) return;
            if (cam != null)
            {
                Fighter me = WorldMode.I.player;
                // The local player's head icon shows while TalkingNow is true.
                if (me != null && I.TalkingNow) HeadMic(cam, me);
                // Remote head icons appear only online, for speakers that IsSpeaking reports and
                // that have a fighter.
                if (WorldNet.I != null && WorldNet.Online)
                    foreach (KeyValuePair<uint, Speaker> kv in I.speakers)
                        if (I.IsSpeaking(kv.Key)) { WorldNet.Remote rem; if (WorldNet.I.remotes.TryGetValue(kv.Key, out rem) && rem.f != null) HeadMic(cam, rem.f); }
            }
            int mode = Mode;
            var r = new Rect(24, Gui.H - 64, 300, 40);
            // With voice off, the mic box is skipped, but head icons have already been drawn.
            if (mode == ModeOff) return;
            bool tx = I.Transmitting;
            Gui.RoundRect(new Rect(r.x, r.y, 40, 40),
                new Color(0.04f, 0.05f, 0.10f, tx ? 0.8f : 0.5f), 10);
            DrawMicIcon(new Rect(r.x + 8f, r.y + 6f, 24f, 28f),
                tx ? new Color(0.55f, 1f, 0.65f) : new Color(1f, 1f, 1f, 0.45f));
            // Meter bar up to 28 px wide, at least 2 px; green while the gate is open or
            // transmitting.
            if (I.MicRunning)
                Gui.RoundRect(new Rect(r.x + 6, r.y + 35, Mathf.Max(2, 28 * I.MicMeter), 3),
                    (I.MicOpen || tx) ? new Color(0.55f, 1f, 0.65f, 0.9f) : new Color(1, 1, 1, 0.35f), 1.5f);
            // A mic error replaces the usual hint.
            string hint = I.MicError ?? (tx ? "Falando..."
                : mode == ModePushToTalk ? "Segure T para falar"
                : "Microfone aberto");
            Gui.Text(new Rect(r.x + 48, r.y + 8, 260, 26), hint, 14,
                tx ? new Color(0.6f, 1f, 0.7f) : new Color(1, 1, 1, 0.55f),
                UnityEngine.TextAnchor.MiddleLeft);
        }

        /// <summary>Microfone acima da cabeça de quem fala, com leve balanço.</summary>
        static void HeadMic(Camera cam, Fighter f)
        {
            // Uses the character controller height when present, else 2 m, and lifts the icon at
            // least 1.75 m above the model's head.
            float h = f.cc != null ? f.cc.height : 2f;
            float y = f.transform.position.y + h + 1.35f;
            if (f.model != null && f.model.head != null) y = Mathf.Max(y, f.model.head.position.y + 1.75f);
            Vector3 p = f.transform.position; p.y = y;
            Vector3 s = cam.WorldToScreenPoint(p);
            // Points behind the camera are not drawn.
            if (s.z <= 0) return;
            // Screen coordinates have their y axis flipped and are divided by Gui.Scale to get GUI
            // units.
            float cx = s.x / Gui.Scale, cy = (Screen.height - s.y) / Gui.Scale;
            float bob = Mathf.Sin(Time.unscaledTime * 3f) * 2f;
            var tag = new Rect(cx - 15, cy - 17 + bob, 30, 34);
            Gui.RoundRect(tag, new Color(0.03f, 0.08f, 0.06f, 0.8f), 9);
            Gui.RoundFrame(tag, new Color(0.55f, 1f, 0.65f, 0.9f), 1.5f, 9f);
            float pulse = 0.8f + 0.2f * Mathf.Sin(Time.unscaledTime * 10f);
            DrawMicIcon(new Rect(tag.x + 3, tag.y + 3, 24, 28), new Color(0.6f, 1f, 0.7f, pulse));
        }

        /// <summary>Ícone de alto-falante com ondas pulsando.</summary>
        static void DrawSpeakerIcon(Rect r, Color c)
        {
            Gui.RoundRect(r, new Color(0.03f, 0.05f, 0.08f, 0.75f), r.width / 2);
            float ox = r.x + r.width * 0.36f, cy = r.center.y;
            // caixinha do alto-falante
            Gui.Rect(new Rect(ox - 5, cy - 3, 4, 6), c);
            Gui.Rect(new Rect(ox - 1, cy - 6, 3, 12), c);
            // ondas sonoras com respiração
            float t = Time.unscaledTime * 6f;
            for (int i = 0; i < 2; i++)
            {
                // Two wave bars pulse with a phase offset of 1 radian.
                float pulse = 0.5f + 0.5f * Mathf.Sin(t - i);
                Gui.Rect(new Rect(ox + 5 + i * 4, cy - 3 - i * 2, 2, 6 + i * 4),
                    new Color(c.r, c.g, c.b, pulse));
            }
        }

        /// <summary>Microfone pulsando na plaquinha de nome de quem está falando.</summary>
        public static void DrawNameMic(Rect r)
        {
            float pulse = 0.75f + 0.25f * Mathf.Sin(Time.unscaledTime * 10f);
            Gui.RoundRect(r, new Color(0.03f, 0.06f, 0.05f, 0.7f), 6);
            // Icon scale k = r.height / 30, since DrawMicIcon draws about 27 units tall at k = 1.
            DrawMicIcon(new Rect(r.x + 4, r.y + 2, r.width - 8f, r.height - 4f),
                new Color(0.55f, 1f, 0.65f, pulse), r.height / 30f);
        }

        /// <summary>
        /// Draws the microphone from rectangles in units of k, centred on r; the capsule, U-shaped
        /// mount, stem and base fill 27k vertically.
        /// </summary>
        static void DrawMicIcon(Rect r, Color c, float k = 1f)
        {
            float cx = r.center.x;
            // cápsula
            Gui.RoundRect(new Rect(cx - 5 * k, r.y, 10 * k, 16 * k), c, 5 * k);
            // suporte em U
            Gui.Rect(new Rect(cx - 8 * k, r.y + 12 * k, 2 * k, 6 * k), c);
            Gui.Rect(new Rect(cx + 6 * k, r.y + 12 * k, 2 * k, 6 * k), c);
            Gui.Rect(new Rect(cx - 8 * k, r.y + 18 * k, 16 * k, 2 * k), c);
            // haste e base
            Gui.Rect(new Rect(cx - 1 * k, r.y + 20 * k, 2 * k, 5 * k), c);
            Gui.Rect(new Rect(cx - 6 * k, r.y + 25 * k, 12 * k, 2 * k), c);
        }

        /// <summary>Remotos com lutador, do mais perto ao mais longe da câmera, no máximo max.</summary>
        public static List<WorldNet.Remote> Nearby(int max)
        {
            var list = new List<WorldNet.Remote>();
            if (WorldNet.I == null || !WorldNet.Online) return list;
            // Distances are measured from the main camera, or from the origin when there is none.
            Vector3 me = Camera.main != null ? Camera.main.transform.position : Vector3.zero;
            foreach (WorldNet.Remote r in WorldNet.I.remotes.Values)
                if (r.f != null) list.Add(r);
            // Sorts by squared distance, which gives the same order as true distance without a
            // square root.
            list.Sort((a, b) =>
            {
                Vector3 da = a.f.transform.position - me, db = b.f.transform.position - me;
                return da.sqrMagnitude.CompareTo(db.sqrMagnitude);
            });
            // Keeps only the first max entries.
            if (list.Count > max) list.RemoveRange(max, list.Count - max);
            return list;
        }
    }
}
