// Stand-in for the maker's DSP library (namespaces cylerel and cylerel.DSP.Window), which is not in
// this project and is not served. It holds only the members the PDF and HTML exporters call; the
// FFT and the window come from MathNet.Numerics.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.IntegralTransforms;
using cylerel.DSP.Window;

namespace cylerel.DSP.Window
{
    public enum WindowType { Hamming }
}

namespace cylerel
{
    public static class Converter
    {
        /// <summary>One sample per frame: the mean of the frame's channels.</summary>
        public static float[] MultiChannelToMono(float[] interleaved, int channels)
        {
            float[] mono = new float[interleaved.Length / channels];
            for (int frame = 0; frame < mono.Length; frame++)
            {
                float sum = 0;
                for (int c = 0; c < channels; c++)
                    sum += interleaved[frame * channels + c];
                mono[frame] = sum / channels;
            }
            return mono;
        }
    }

    /// <summary>Short-time spectrum: frames of frameSize samples every hopSize samples, windowed.</summary>
    public class Spectrogram
    {
        public Spectrogram(float[] data, int frameSize, int hopSize, WindowType window, float sampleRate)
        {
            SampleRate = sampleRate;
            double[] weights = MathNet.Numerics.Window.Hamming(frameSize);
            int count = data.Length <= frameSize ? 1 : (data.Length - frameSize + hopSize - 1) / hopSize + 1;
            Frames = new Spectrum[count];
            for (int f = 0; f < count; f++)
            {
                System.Numerics.Complex[] bins = new System.Numerics.Complex[frameSize];
                for (int i = 0; i < frameSize; i++)
                {
                    int index = f * hopSize + i;
                    bins[i] = index < data.Length ? data[index] * weights[i] : 0.0;
                }
                Fourier.Forward(bins, FourierOptions.NoScaling);
                Frames[f] = new Spectrum(bins.Take(frameSize / 2).Select(b => (float)b.Magnitude).ToArray(), sampleRate);
            }
        }

        public Spectrum[] Frames { get; private set; }
        public float SampleRate { get; set; }
    }

    public class Spectrum
    {
        public enum PeakPickingMethod { SortedMagnitude }

        public class SpectralPeak
        {
            /// <summary>In dB.</summary>
            public float magnitude;
            /// <summary>In Hz.</summary>
            public float frequency;
        }

        private readonly float m_sampleRate;

        public Spectrum(float[] magnitudes, float sampleRate)
        {
            Magnitudes = magnitudes;
            m_sampleRate = sampleRate;
        }

        /// <summary>Linear magnitudes of the bins from 0 Hz up to Nyquist.</summary>
        public float[] Magnitudes { get; private set; }

        /// <summary>The local maxima between the two frequencies, strongest first.</summary>
        public List<SpectralPeak> GetPeaks(float minFrequency, float maxFrequency, int maxPeaks, PeakPickingMethod method)
        {
            float binWidth = m_sampleRate / 2 / Magnitudes.Length;
            List<SpectralPeak> peaks = new List<SpectralPeak>();
            for (int i = 1; i < Magnitudes.Length - 1; i++)
            {
                float frequency = i * binWidth;
                if (frequency < minFrequency || frequency > maxFrequency) continue;
                if (Magnitudes[i] > Magnitudes[i - 1] && Magnitudes[i] >= Magnitudes[i + 1])
                    peaks.Add(new SpectralPeak { magnitude = (float)(20 * Math.Log10(Magnitudes[i])), frequency = frequency });
            }
            return peaks.OrderByDescending(p => p.magnitude).Take(maxPeaks).ToList();
        }
    }
}
