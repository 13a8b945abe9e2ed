// Stand-in for UnityEngine's audio (Unity can't be had here): clips hold real sample buffers, sources keep
// their settings and a play clock that follows the player loop's unscaled time; nothing is heard.
// The microphone is an input device: none by default; a driver (a test, or the host with -mic) plugs one in by name
// (Microphone.Plug) and feeds it what it hears (Microphone.Feed). While it records, Microphone.Start's clip is a
// capture buffer that fills at its rate as the unscaled clock passes (in a loop, if asked).
using System;
using System.Collections.Generic;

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
        internal Action beforeRead;   // o microfone grava até agora antes de cada leitura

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
            beforeRead?.Invoke();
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

    // Microfones que um driver pluga; nenhum por padrão. Nome null ou vazio = o primeiro plugado (o padrão do SO).
    public static class Microphone
    {
        sealed class Device
        {
            public int rate;                                         // a taxa do que ele ouve (a que GetDeviceCaps responde)
            public readonly Queue<float> heard = new Queue<float>(); // o que foi alimentado e ainda não gravado
            public float[] loop; public int loopAt;                  // som repetido quando a fila acaba (senão, silêncio)
            public AudioClip clip; public bool looping, recording;
            public double start; public long written, taken; public float cur;

            float Next()
            {
                if (heard.Count > 0) return heard.Dequeue();
                if (loop == null || loop.Length == 0) return 0f;
                if (loopAt >= loop.Length) loopAt = 0;
                return loop[loopAt++];
            }
            // Grava no clipe o que o relógio sem escala já passou desde o Start, na taxa do clipe.
            public void Fill()
            {
                if (!recording) return;
                long due = (long)((Time.unscaledTimeAsDouble - start) * clip.frequency);
                if (!looping) due = Math.Min(due, clip.samples);
                var one = new float[1];
                for (; written < due; written++)
                {
                    long s = written * rate / clip.frequency;   // a amostra do dispositivo nesse instante
                    while (taken <= s) { cur = Next(); taken++; }
                    one[0] = cur;
                    clip.SetData(one, (int)(written % clip.samples));
                }
                if (!looping && written >= clip.samples) recording = false;
            }
        }
        static readonly List<(string name, Device dev)> plugged = new List<(string, Device)>();

        static Device Find(string deviceName)
        {
            foreach (var p in plugged) if (string.IsNullOrEmpty(deviceName) || p.name == deviceName) return p.dev;
            return null;
        }

        public static string[] devices { get { var a = new string[plugged.Count]; for (int i = 0; i < a.Length; i++) a[i] = plugged[i].name; return a; } }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            var d = Find(deviceName);
            if (d == null || lengthSec <= 0 || frequency <= 0) return null;
            d.clip = AudioClip.Create(deviceName ?? "", lengthSec * frequency, 1, frequency, false);
            d.clip.beforeRead = d.Fill;
            d.looping = loop; d.recording = true;
            d.start = Time.unscaledTimeAsDouble; d.written = d.taken = 0; d.cur = 0f;
            return d.clip;
        }
        public static void End(string deviceName) { var d = Find(deviceName); if (d != null) { d.Fill(); d.recording = false; } }
        public static bool IsRecording(string deviceName) { var d = Find(deviceName); d?.Fill(); return d != null && d.recording; }
        public static int GetPosition(string deviceName)
        {
            var d = Find(deviceName);
            if (d == null || d.clip == null) return 0;
            d.Fill();
            return (int)(d.written % d.clip.samples);
        }
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            var d = Find(deviceName);
            minFreq = maxFreq = d != null ? d.rate : 0;
        }

        // ---- driver ----
        // Pluga um microfone que ouve rate amostras por segundo; gravando em outra taxa, pega a amostra mais próxima.
        public static void Plug(string name, int rate = 48000)
        {
            Unplug(name);
            plugged.Add((name, new Device { rate = rate }));
        }
        // Desplugado, para de gravar (o jogo vê IsRecording falso).
        public static void Unplug(string name)
        {
            var d = Find(name);
            if (d != null) { d.recording = false; plugged.RemoveAll(p => p.dev == d); }
        }
        // O que ele ouve, na taxa dele, depois do que já foi alimentado; loop: repete essas amostras quando a fila
        // acaba, até o próximo Feed com loop. O que é alimentado espera a gravação.
        public static void Feed(string name, float[] samples, bool loop = false)
        {
            var d = Find(name);
            if (d == null || samples == null) return;
            d.Fill();
            if (loop) { d.loop = (float[])samples.Clone(); d.loopAt = 0; }
            else foreach (var x in samples) d.heard.Enqueue(x);
        }
    }
}

namespace UnityEngine.Audio
{
    // O jogo só nomeia o namespace; nada dele é usado.
    internal static class AudioNamespaceMarker { }
}
