using System;
using System.IO;
using System.Text;

namespace syleVel.Tests
{
    /// <summary>Temporary folders and short WAV files made by the tests themselves.</summary>
    static class TestFiles
    {
        public static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "syleVel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Runs the action under the named culture, then puts the thread's own culture back.</summary>
        public static void InCulture(string name, Action action)
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name);
            try
            {
                action();
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        /// <summary>Replaces an empty folder with a link to /proc, where no file can be made, even by root.</summary>
        public static void MakeUnwritable(string folder)
        {
            Directory.Delete(folder);
            System.Diagnostics.Process.Start("ln", "-s /proc \"" + folder + "\"").WaitForExit();
        }

        /// <summary>A 16-bit PCM WAV holding a sine of the given frequency on every channel.</summary>
        public static string Wav(string folder, string name, int frames = 4410, int channels = 2,
                                 int sampleRate = 44100, double frequency = 440, double amplitude = 0.5)
        {
            string path = Path.Combine(folder, name);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                int dataBytes = frames * channels * 2;
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + dataBytes);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt ")); w.Write(16);
                w.Write((short)1); w.Write((short)channels); w.Write(sampleRate);
                w.Write(sampleRate * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(dataBytes);
                for (int i = 0; i < frames; i++)
                    for (int c = 0; c < channels; c++)
                        w.Write((short)Math.Round(amplitude * 32767 * Math.Sin(2 * Math.PI * frequency * i / sampleRate)));
            }
            return path;
        }
    }
}
