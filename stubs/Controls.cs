// Stand-in for the maker's display library (namespace cylerel.Controls), which is not in this
// project and is not served. A renderer is not rebuilt: each Render draws its data in the simplest
// way on a new bitmap of the rectangle's size. The Graphics argument is not used and may be null.
using System;
using System.Drawing;
using System.Linq;

namespace cylerel.Controls
{
    public class Signal
    {
        public Signal(float[] data, float sampleRate) { Data = data; SampleRate = sampleRate; }
        public float[] Data { get; set; }
        public float SampleRate { get; set; }
    }

    public class SignalDisplayParameters
    {
        public enum Preset { White, Sharp }
        public Signal[] Signals { get; set; }
        public Preset ColorPreset { get; set; }
    }

    public class SpectrogramDisplayParameters
    {
        public enum Mode { Standard }
        public enum Preset { Default }
        public Spectrogram Spectrogram { get; set; }
        public int MinFrame { get; set; }
        public int MaxFrame { get; set; }
        public Mode DisplayMode { get; set; }
        public Preset ColorPreset { get; set; }
    }

    public class SpectralBandsDisplayParameters
    {
        public enum Preset { Default }
        public class Settings { public int NumBands { get; set; } }
        public Spectrogram Spectrogram { get; set; }
        public Settings AnalysisSettings { get; } = new Settings();
        public Preset ColorPreset { get; set; }
    }

    public static class SignalDisplayRenderer
    {
        /// <summary>The first signal as a line, its minimum and maximum per pixel column.</summary>
        public static Bitmap Render(Graphics graphics, ref Rectangle rect, ref SignalDisplayParameters parameters)
        {
            Bitmap bmp = new Bitmap(rect.Width, rect.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                bool white = parameters.ColorPreset == SignalDisplayParameters.Preset.White;
                g.Clear(white ? Color.White : Color.Black);
                float[] data = parameters.Signals[0].Data;
                Pen pen = white ? Pens.Black : Pens.Lime;
                float mid = rect.Height / 2f;
                for (int x = 0; x < rect.Width && data.Length > 0; x++)
                {
                    int from = (int)((long)x * data.Length / rect.Width);
                    int to = Math.Max(from + 1, (int)((long)(x + 1) * data.Length / rect.Width));
                    float min = 0, max = 0;
                    for (int i = from; i < to && i < data.Length; i++)
                    {
                        min = Math.Min(min, data[i]);
                        max = Math.Max(max, data[i]);
                    }
                    g.DrawLine(pen, x, mid - max * mid, x, mid - min * mid + 1);
                }
            }
            return bmp;
        }
    }

    public static class SpectrogramDisplayRenderer
    {
        /// <summary>The frames from MinFrame to MaxFrame as grey levels, low frequencies at the bottom.</summary>
        public static Bitmap Render(Graphics graphics, ref Rectangle rect, ref SpectrogramDisplayParameters parameters, int zoom)
        {
            Bitmap bmp = new Bitmap(rect.Width, rect.Height);
            Spectrum[] frames = parameters.Spectrogram.Frames;
            int first = Math.Max(0, parameters.MinFrame), count = Math.Min(frames.Length - 1, parameters.MaxFrame) - first + 1;
            float max = frames.Skip(first).Take(count).SelectMany(f => f.Magnitudes).DefaultIfEmpty(0).Max();
            for (int x = 0; x < rect.Width && count > 0; x++)
            {
                float[] mags = frames[first + (int)((long)x * count / rect.Width)].Magnitudes;
                for (int y = 0; y < rect.Height; y++)
                {
                    float m = mags[(int)((long)(rect.Height - 1 - y) * mags.Length / rect.Height)];
                    int level = max > 0 ? (int)(255 * Math.Sqrt(m / max)) : 0;
                    bmp.SetPixel(x, y, Color.FromArgb(level, level, level));
                }
            }
            return bmp;
        }
    }

    public static class SpectralBandsDisplayRenderer
    {
        /// <summary>One bar per band: the band's mean magnitude over all frames.</summary>
        public static Bitmap Render(Graphics graphics, ref Rectangle rect, ref SpectralBandsDisplayParameters parameters)
        {
            Bitmap bmp = new Bitmap(rect.Width, rect.Height);
            Spectrum[] frames = parameters.Spectrogram.Frames;
            int bands = Math.Max(1, parameters.AnalysisSettings.NumBands), bins = frames[0].Magnitudes.Length;
            double[] levels = new double[bands];
            for (int b = 0; b < bands; b++)
                levels[b] = frames.Average(f => f.Magnitudes.Skip(b * bins / bands).Take(Math.Max(1, bins / bands)).DefaultIfEmpty(0).Average());
            double max = levels.Max();
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                int width = rect.Width / bands;
                for (int b = 0; b < bands; b++)
                {
                    int height = max > 0 ? (int)(rect.Height * levels[b] / max) : 0;
                    g.FillRectangle(Brushes.SteelBlue, b * width + 1, rect.Height - height, width - 2, height);
                }
            }
            return bmp;
        }
    }
}
