// Stand-in of the outside beat-detection script (AudioProcessor): every frame it reads the
// spectrum of the AudioSource on its object, reports octave band levels to the registered
// callbacks (onSpectrum) and calls onOnbeatDetected when the frame's energy jumps above its
// running average (energy-based beat detection).
using System.Collections.Generic;
using UnityEngine;

public class AudioProcessor : MonoBehaviour
{
    public interface AudioCallbacks
    {
        void onOnbeatDetected();
        void onSpectrum(float[] spectrum);
    }

    const int SpectrumSize = 1024;      // FFT bins read each frame
    const int Bands = 8;                // octave bands, the highest covering the upper half of the bins
    const int History = 43;             // frames of energy kept for the running average
    const float Sensitivity = 1.4f;     // a beat is energy above this multiple of the average
    const float MinBeatInterval = 0.25f; // seconds

    readonly List<AudioCallbacks> m_callbacks = new List<AudioCallbacks>();
    readonly float[] m_spectrum = new float[SpectrumSize];
    readonly float[] m_history = new float[History];
    int m_historyCount, m_historyNext;
    float m_lastBeat = float.NegativeInfinity;
    AudioSource m_source;

    public void addAudioCallback(AudioCallbacks callback)
    {
        if (!m_callbacks.Contains(callback))
            m_callbacks.Add(callback);
    }

    public void removeAudioCallback(AudioCallbacks callback)
    {
        m_callbacks.Remove(callback);
    }

    void Update()
    {
        if (m_source == null)
            m_source = GetComponent<AudioSource>();
        if (m_source == null)
            return;

        m_source.GetSpectrumData(m_spectrum, 0, FFTWindow.BlackmanHarris);

        // Band b covers bins [SpectrumSize >> (Bands - b), SpectrumSize >> (Bands - b - 1)); band 0 also takes the lowest bins.
        float[] bands = new float[Bands];
        float energy = 0;
        for (int b = 0; b < Bands; b++)
        {
            int from = b == 0 ? 0 : SpectrumSize >> (Bands - b);
            int to = SpectrumSize >> (Bands - b - 1);
            float sum = 0;
            for (int i = from; i < to; i++)
            {
                sum += m_spectrum[i];
                energy += m_spectrum[i] * m_spectrum[i];
            }
            bands[b] = sum / (to - from);
        }

        float average = 0;
        for (int i = 0; i < m_historyCount; i++)
            average += m_history[i];
        average = m_historyCount > 0 ? average / m_historyCount : 0;

        bool beat = m_historyCount >= History / 4 && energy > average * Sensitivity && energy > 1e-8f
            && Time.time - m_lastBeat >= MinBeatInterval;
        if (beat)
            m_lastBeat = Time.time;

        m_history[m_historyNext] = energy;
        m_historyNext = (m_historyNext + 1) % History;
        if (m_historyCount < History)
            m_historyCount++;

        foreach (AudioCallbacks callback in m_callbacks.ToArray())
        {
            callback.onSpectrum(bands);
            if (beat)
                callback.onOnbeatDetected();
        }
    }
}
