/*
 * Tests AudioUtils reading and writing of WAV and AIFF files, decoding of compressed formats,
 * cancellation through the progress callback, rejection of non-audio files and the extension
 * filter of GetFiles, then the spreadsheet XML listing that AudioExporter.Export writes for
 * ExcelOptions. Each test that makes files works in its own folder from TestFiles.NewFolder, so
 * tests share no files. The compressed-format test instead reads fixtures from a data folder
 * beside the test binaries. The read tests compare GetAudioData with GetAudioHeader, so the two
 * entry points must agree on frame count and format.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace syleVel.Tests
{
    /// <summary>Job 18 (AudioUtils over the audio file stand-in) and job 14 (Excel listing).</summary>
    public class AudioUtilsTests
    {
        /// <summary>
        /// Builds an interleaved two-channel AudioFile, with left and right samples alternating in
        /// Data.
        /// </summary>
        private static AudioFile Stereo(uint frames)
        {
            // Frames times two in uint, so 22050 frames give 44100 floats.
            float[] data = new float[frames * 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = (float)(0.5 * Math.Sin(i * 0.01)) * (i % 2 == 0 ? 1 : -1);
            return new AudioFile { Data = data, Channels = 2, SampleRate = 22050, BitDepth = 16, Frames = frames };
        }

        [Theory]
        [InlineData("w.wav")]
        [InlineData("w.aiff")]
        public void WrittenFileReadsBackWithItsHeaderAndSamples(string name)
        {
            string path = Path.Combine(TestFiles.NewFolder(), name);
            AudioFile written = Stereo(22050);
            bool cancelled;
            // No progress callback is passed, and the write must still succeed and report no
            // cancellation.
            Assert.True(AudioUtils.PutAudioData(path, written, null, out cancelled));
            Assert.False(cancelled);

            AudioFile read = AudioUtils.GetAudioData(path, null, out cancelled);
            AudioFile header = AudioUtils.GetAudioHeader(path);
            foreach (AudioFile file in new[] { read, header })
                Assert.Equal(new uint[] { 22050, 22050, 2, 16 }, new uint[] { file.Frames, file.SampleRate, file.Channels, file.BitDepth });
            // Zip pairs samples up to the shorter array. 1e-3 is far above the 16-bit step of
            // 1/32768 (about 3e-5), so only real errors fail.
            Assert.True(written.Data.Zip(read.Data, (a, b) => Math.Abs(a - b)).Max() < 1e-3);
            // 22050 frames at 22050 Hz are one second, and "N3" formats it under the current
            // culture, as "1.000" or "1,000".
            Assert.Equal(1.ToString("N3") + " s, 22050 Hz, 16-bit, stereo", AudioUtils.BuildWaveInfoString(read));
        }

        [Fact]
        public void ExtensibleWaveReadsLikeAPlainOne()
        {
            // 24-bit mono with the WAVE_FORMAT_EXTENSIBLE tag, as sox and most recorders write it.
            string path = Path.Combine(TestFiles.NewFolder(), "x24.wav");
            // WaveFormatExtensible writes the extensible format tag. Each 3-byte write is one
            // little-endian 24-bit sample of 0x400000, which is half of full scale 0x800000.
            using (var writer = new NAudio.Wave.WaveFileWriter(path, new NAudio.Wave.WaveFormatExtensible(48000, 24, 1)))
                for (int i = 0; i < 4800; i++)
                    writer.Write(new byte[] { 0, 0, 0x40 }, 0, 3);
            bool cancelled;
            AudioFile read = AudioUtils.GetAudioData(path, null, out cancelled);
            Assert.Equal(new uint[] { 4800, 48000, 1, 24 }, new[] { read.Frames, read.SampleRate, read.Channels, read.BitDepth });
            // The last sample must decode to 0.5 to four decimal places.
            Assert.Equal(0.5f, read.Data[4799], 4);
            // 4800 frames at 48000 Hz are 0.1 s, and the header read must count them the same way
            // for the extensible layout.
            Assert.Equal(4800u, AudioUtils.GetAudioHeader(path).Frames);
        }

        [Theory]
        [InlineData("sine.mp3")]
        [InlineData("sine.ogg")]
        public void CompressedFilesAreDecoded(string name)
        {
            // Half a second of a 440 Hz sine peaking at 0.7, at 22050 Hz, mono.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
            bool cancelled;
            // The fixtures are read from disk and not generated, so only sample rate and channel
            // count are checked exactly.
            AudioFile read = AudioUtils.GetAudioData(path, null, out cancelled);
            Assert.Equal(new uint[] { 22050, 1 }, new[] { read.SampleRate, read.Channels });
            // Half a second at 22050 Hz is 11025 frames; the upper bound allows frames added by
            // the decoder.
            Assert.InRange(read.Frames, 11025u, 13000u);
            Assert.InRange(read.Data.Max(), 0.6f, 0.8f);
            // The frame count from the header must match the decoded count exactly, even for
            // compressed files.
            Assert.Equal(read.Frames, AudioUtils.GetAudioHeader(path).Frames);
        }

        [Fact]
        public void ProgressCallbackCancelsAWriteAndLeavesNoFile()
        {
            string path = Path.Combine(TestFiles.NewFolder(), "c.wav");
            bool cancelled;
            // The callback ignores its arguments and always returns true, and the test expects
            // that to cancel the write.
            AudioUtils.PutAudioData(path, Stereo(100000), (percent, task) => true, out cancelled);
            Assert.True(cancelled);
            // A cancelled write must leave no partial file behind.
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void FileThatIsNotAudioGivesNull()
        {
            string path = Path.Combine(TestFiles.NewFolder(), "text.wav");
            // The text file has a .wav name, so the readers must judge by content, not by
            // extension.
            File.WriteAllText(path, "this is not a RIFF file");
            bool cancelled;
            Assert.Null(AudioUtils.GetAudioData(path, null, out cancelled));
            Assert.Null(AudioUtils.GetAudioHeader(path));
        }

        [Fact]
        public void GetFilesListsOnlyAudioExtensions()
        {
            string folder = TestFiles.NewFolder();
            TestFiles.Wav(folder, "a.wav");
            // b.ogg is empty but is still expected in the list, so GetFiles filters on extension
            // only.
            File.WriteAllText(Path.Combine(folder, "b.ogg"), "");
            File.WriteAllText(Path.Combine(folder, "c.txt"), "");
            Assert.Equal(new[] { "a.wav", "b.ogg" }, AudioUtils.GetFiles(folder, SearchOption.TopDirectoryOnly).Select(Path.GetFileName));
        }

        [Fact]
        public void ExcelListingShowsEachFilesAudioFigures()
        {
            string folder = TestFiles.NewFolder();
            // 1000 mono frames at 8000 Hz, against the defaults of 44100 Hz stereo seen for b.
            string a = TestFiles.Wav(folder, "a.wav", frames: 1000, channels: 1, sampleRate: 8000);
            // The é in b's name puts non-ASCII text through the XML. gone is never created.
            string b = TestFiles.Wav(folder, "b \u00e9.wav", frames: 500), gone = Path.Combine(folder, "gone.wav");
            ExcelOptions options = new ExcelOptions { ExportPath = Path.Combine(folder, "list.xml"), RunEditorAfterExport = false,
                ExportAudioInfo = true, ExportFileInfo = true };
            string error;
            // The missing file sits between the two real ones, and Export must still succeed.
            Assert.True(AudioExporter.Export(new[] { a, gone, b }, options, out error), error);

            // SpreadsheetML namespace. Each row becomes the text of its cells.
            XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
            string[][] rows = XDocument.Load(options.ExportPath).Descendants(ss + "Row")
                .Select(r => r.Elements(ss + "Cell").Select(c => c.Value).ToArray()).ToArray();
            // Column 2 is skipped. Both files end in 2000 and 1000: 1000 frames × 1 channel and
            // 500 frames × 2 channels each give 1000 samples, or 2000 bytes at 16 bits.
            Assert.Equal(new[] { a, new FileInfo(a).Length.ToString(), "8000", "16", "1", "2000", "1000" },
                         rows.Single(r => r[0] == a).Where((c, i) => i != 2));
            // Skip(3) drops the path, size and column-2 cells.
            Assert.Equal(new[] { "44100", "16", "2", "2000", "1000" }, rows.Single(r => r[0] == b).Skip(3));
            // A missing file keeps its empty cells, so the next row's figures stay under their headers.
            Assert.Equal(new[] { gone, "", "", "", "", "", "", "" }, rows.Single(r => r[0] == gone));
        }
    }
}
