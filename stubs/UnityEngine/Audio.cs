// Stand-in of the Unity engine (UnityEngine): audio clips (PCM WAV), sources that play for the clip's length
// on the simulated clock, spectrum and output data computed from the clip's samples. No sound device.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }
    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }

    public sealed class AudioClip : Object
    {
        internal float[] m_data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        /// <summary>
        /// In this stub loadState is fixed at Loaded and both LoadAudioData and UnloadAudioData do
        /// nothing and return true, unlike Unity, where the state follows whether the clip's audio
        /// data has been loaded.
        /// </summary>
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
        public bool LoadAudioData() { return true; }
        public bool UnloadAudioData() { return true; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = Math.Max(1, channels), frequency = frequency, m_data = new float[lengthSamples * Math.Max(1, channels)] };
        }
        public bool GetData(float[] data, int offsetSamples)
        {
            if (m_data.Length == 0) return false;
            for (int i = 0; i < data.Length; i++) data[i] = m_data[(offsetSamples * channels + i) % m_data.Length];
            return true;
        }
        public bool SetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length && offsetSamples * channels + i < m_data.Length; i++) m_data[offsetSamples * channels + i] = data[i];
            return true;
        }
        internal float Sample(long frame, int channel)
        {
            if (frame < 0 || frame >= samples) return 0f;
            return m_data[frame * channels + Math.Min(channel, channels - 1)];
        }

        internal static AudioClip FromWav(string name, byte[] b)
        {
            try
            {
                if (b.Length < 12 || b[0] != 'R' || b[1] != 'I' || b[2] != 'F' || b[3] != 'F' || b[8] != 'W' || b[9] != 'A') return null;
                int pos = 12, fmt = 1, ch = 1, rate = 44100, bits = 16;
                while (pos + 8 <= b.Length)
                {
                    string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
                    int size = BitConverter.ToInt32(b, pos + 4), body = pos + 8;
                    if (id == "fmt ")
                    {
                        fmt = BitConverter.ToInt16(b, body); ch = BitConverter.ToInt16(b, body + 2);
                        rate = BitConverter.ToInt32(b, body + 4); bits = BitConverter.ToInt16(b, body + 14);
                        if (fmt == -2 && size >= 26) fmt = BitConverter.ToInt16(b, body + 24);
                    }
                    else if (id == "data")
                    {
                        int bytes = bits / 8, n = Math.Min(size, b.Length - body) / bytes;
                        float[] data = new float[n - n % Math.Max(1, ch)];
                        for (int i = 0; i < data.Length; i++)
                        {
                            int o = body + i * bytes;
                            if (fmt == 3 && bits == 32) data[i] = BitConverter.ToSingle(b, o);
                            else if (bits == 8) data[i] = (b[o] - 128) / 128f;
                            else if (bits == 16) data[i] = BitConverter.ToInt16(b, o) / 32768f;
                            else if (bits == 24) data[i] = ((b[o] | (b[o + 1] << 8) | ((sbyte)b[o + 2] << 16))) / 8388608f;
                            else if (bits == 32) data[i] = BitConverter.ToInt32(b, o) / 2147483648f;
                        }
                        return new AudioClip { name = name, channels = Math.Max(1, ch), frequency = rate, samples = data.Length / Math.Max(1, ch), m_data = data };
                    }
                    pos = body + size + (size & 1);
                }
            }
            catch (Exception e) { Debug.LogWarning("Unreadable WAV '" + name + "': " + e.Message); }
            return null;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> s_sources = new List<AudioSource>();
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, panStereo;
        public bool loop, mute, playOnAwake = true;
        bool m_playing, m_paused;
        double m_time;

        public bool isPlaying { get { return m_playing && !m_paused; } }
        public float time { get { return (float)m_time; } set { m_time = Math.Max(0, value); } }

        public void Play()
        {
            // An inactive or disabled source silently stays stopped in this stub, unlike Unity,
            // which logs a warning that a disabled audio source cannot play.
            if (clip == null || !isActiveAndEnabled) return;
            if (!m_paused) m_time = 0;
            m_playing = true; m_paused = false;
        }
        public void Stop() { m_playing = m_paused = false; m_time = 0; }
        public void Pause() { if (m_playing) m_paused = true; }

        internal override void EngineAttach() { s_sources.Add(this); }
        internal override void EngineDetach() { s_sources.Remove(this); }
        internal override void EngineEnable() { if (playOnAwake) Play(); }
        internal override void EngineDisable() { m_playing = m_paused = false; m_time = 0; }
        internal override void EngineCloned(Component original) { m_playing = m_paused = false; m_time = 0; }
        internal static void Reset() { s_sources.Clear(); }

        internal static void Tick(float dt)
        {
            foreach (AudioSource s in s_sources.ToArray())
            {
                if (!s.isPlaying || s.clip == null) continue;
                s.m_time += dt * Math.Abs(s.pitch);
                float len = s.clip.length;
                if (s.m_time < len) continue;
                if (s.loop && len > 0) s.m_time %= len;
                else s.Stop();
            }
        }

        float[] Window(int n, int channel)
        {
            float[] w = new float[n];
            if (!isPlaying || clip == null || mute) return w;
            long end = (long)(m_time * clip.frequency);
            float g = volume;
            for (int i = 0; i < n; i++)
            {
                long f = end - n + i;
                if (loop && clip.samples > 0) f = ((f % clip.samples) + clip.samples) % clip.samples;
                w[i] = clip.Sample(f, channel) * g;
            }
            return w;
        }

        public void GetOutputData(float[] samples, int channel)
        {
            float[] w = Window(samples.Length, channel);
            Array.Copy(w, samples, samples.Length);
        }

        /// <summary>
        /// This stub accepts any array length and rounds the transform size up to a power of two at
        /// least twice that length, unlike Unity, which reports an error unless the length is a
        /// power of two from 64 to 8192.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            int n = 1;
            while (n < samples.Length * 2) n <<= 1;
            float[] x = Window(n, channel);
            double[] re = new double[n], im = new double[n];
            for (int i = 0; i < n; i++) re[i] = x[i] * WindowWeight(window, i, n);
            Fft(re, im);
            for (int k = 0; k < samples.Length; k++) samples[k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) * 2.0 / n);
        }

        static double WindowWeight(FFTWindow w, int i, int n)
        {
            double t = 2 * Math.PI * i / (n - 1);
            switch (w)
            {
                case FFTWindow.Triangle: return 1 - Math.Abs((i - (n - 1) / 2.0) / ((n - 1) / 2.0));
                case FFTWindow.Hamming: return 0.54 - 0.46 * Math.Cos(t);
                case FFTWindow.Hanning: return 0.5 - 0.5 * Math.Cos(t);
                case FFTWindow.Blackman: return 0.42 - 0.5 * Math.Cos(t) + 0.08 * Math.Cos(2 * t);
                case FFTWindow.BlackmanHarris: return 0.35875 - 0.48829 * Math.Cos(t) + 0.14128 * Math.Cos(2 * t) - 0.01168 * Math.Cos(3 * t);
                default: return 1;
            }
        }

        static void Fft(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j ^= bit;
                if (i < j) { double t = re[i]; re[i] = re[j]; re[j] = t; t = im[i]; im[i] = im[j]; im[j] = t; }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double a = -2 * Math.PI / len, wr = Math.Cos(a), wi = Math.Sin(a);
                for (int i = 0; i < n; i += len)
                {
                    double cr = 1, ci = 0;
                    for (int k = 0; k < len / 2; k++)
                    {
                        int p = i + k, q = p + len / 2;
                        double tr = re[q] * cr - im[q] * ci, ti = re[q] * ci + im[q] * cr;
                        re[q] = re[p] - tr; im[q] = im[p] - ti; re[p] += tr; im[p] += ti;
                        double nr = cr * wr - ci * wi; ci = cr * wi + ci * wr; cr = nr;
                    }
                }
            }
        }
    }
}
