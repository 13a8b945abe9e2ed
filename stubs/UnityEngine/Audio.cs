// Stand-in for UnityEngine's audio (Unity can't be had here): clips hold real sample buffers, sources keep
// their settings and a play clock that follows the player loop's unscaled time; nothing is heard.
// There is no microphone.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum FFTWindow { BlackmanHarris }
    public enum AudioClipLoadType { DecompressOnLoad }
    public enum AudioDataLoadState { Loaded }
    public enum AudioSourceCurveType { CustomRolloff }

    public class AudioClip : Object
    {
        float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() => true;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("AudioClip.Create: tamanho, canais e frequência precisam ser positivos");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        // O deslocamento é em quadros; o que passar do fim dá a volta para o começo (buffer circular).
        public bool SetData(float[] src, int offsetSamples)
        {
            if (src == null || data.Length == 0) return false;
            int start = (offsetSamples % samples + samples) % samples * channels;
            for (int i = 0; i < src.Length; i++) data[(start + i) % data.Length] = src[i];
            return true;
        }
        public bool GetData(float[] dst, int offsetSamples)
        {
            if (dst == null || data.Length == 0) return false;
            int start = (offsetSamples % samples + samples) % samples * channels;
            for (int i = 0; i < dst.Length; i++) dst[i] = data[(start + i) % data.Length];
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        AudioClip clp;
        bool playing;
        float startPos;       // posição (s) quando começou a tocar
        double startClock;    // relógio em que começou a tocar

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public int priority { get; set; } = 128;

        public AudioClip clip
        {
            get => clp;
            set { if (value != clp) { clp = value; playing = false; startPos = 0f; } }
        }

        static double Clock => Time.unscaledTimeAsDouble;

        // A posição anda com o relógio (vezes o pitch); sem loop, o som acaba no fim do clip.
        float Position()
        {
            if (!playing || clp == null) return startPos;
            float len = clp.length;
            float p = startPos + (float)(Clock - startClock) * pitch;
            if (len <= 0f || p < 0f) return 0f;   // p < 0: agendado (PlayScheduled), ainda não começou
            if (p >= len)
            {
                if (loop) p = (p % len + len) % len;
                else { playing = false; startPos = 0f; return 0f; }
            }
            return p;
        }

        public bool isPlaying { get { Position(); return playing; } }

        public float time
        {
            get => Position();
            set { startPos = clp != null ? Math.Clamp(value, 0f, clp.length) : 0f; startClock = Clock; }
        }
        public int timeSamples
        {
            get => clp != null ? Math.Min(clp.samples - 1, (int)(Position() * clp.frequency)) : 0;
            set => time = clp != null ? (float)value / clp.frequency : 0f;
        }

        public void Play()
        {
            if (clp == null) return;
            if (isPlaying) startPos = 0f;
            playing = true; startClock = Clock;
        }
        // Começa no instante dspTime do relógio de áudio (AudioSettings.dspTime anda com o mesmo relógio).
        public void PlayScheduled(double dspTime)
        {
            if (clp == null) return;
            startPos = 0f; playing = true; startClock = Math.Max(Clock, dspTime);
        }
        public void Stop() { playing = false; startPos = 0f; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }

        // Nada sai no alto-falante: o espectro é silêncio.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);

        AnimationCurve rolloffCurve;
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
        {
            if (type == AudioSourceCurveType.CustomRolloff) rolloffCurve = curve;
        }
    }

    public class AudioListener : Behaviour { }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public static class AudioSettings
    {
        public static double dspTime => Time.unscaledTimeAsDouble;
        public static int outputSampleRate => 48000;
        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers) { bufferLength = 1024; numBuffers = 4; }
    }

    // Nenhum microfone aqui.
    public static class Microphone
    {
        public static string[] devices => new string[0];
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) => null;
        public static void End(string deviceName) { }
        public static bool IsRecording(string deviceName) => false;
        public static int GetPosition(string deviceName) => 0;
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = 0; maxFreq = 0; }
    }
}

namespace UnityEngine.Audio
{
    // O jogo só nomeia o namespace; nada dele é usado.
    internal static class AudioNamespaceMarker { }
}
