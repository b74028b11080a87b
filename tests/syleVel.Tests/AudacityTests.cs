using System.IO;
using Xunit;

namespace syleVel.Tests
{
    public class AudacityTests
    {
        [Fact]
        public void Smoke()
        {
            string folder = TestFiles.NewFolder();
            string a = TestFiles.Wav(folder, "a.wav", frames: 44100);
            string b = TestFiles.Wav(folder, "b.wav");
            AudacityOptions options = new AudacityOptions { ExportPath = Path.Combine(folder, "s.txt"), RunEditorAfterExport = false,
                OffsetType = AudacityOptions.OffsetMode.AfterSampleEnd, Offset = 0.5f };
            string error;
            Assert.True(AudioExporter.Export(new[] { a, b }, options, out error), error);
            string[] lines = File.ReadAllLines(options.ExportPath);
            Assert.Equal("file \"" + b + "\" offset 1.5", lines[2]);
        }
    }
}
