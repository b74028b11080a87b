/*
 * Checks that exports into Reaper .RPP text projects and GameMaker .yyp projects write the
 * expected entries, and that both exporters refuse an unusable target. Each test builds its own
 * temporary folder and WAVs through TestFiles, exports through the Export helper, then reads the
 * project back as lines, raw text or through ReaperUtils.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace syleVel.Tests
{
    /// <summary>Jobs 9, 11 and the Reaper part of 19: Reaper and GameMaker projects.</summary>
    public class ProjectFileTests
    {
        /// <summary>
        /// Sets RunEditorAfterExport to false on the caller's own options object before passing it
        /// on, so every export here runs with that flag off.
        /// </summary>
        private static bool Export(string[] files, Options options, out string error)
        {
            options.RunEditorAfterExport = false;
            return AudioExporter.Export(files, options, out error);
        }

        /// <summary>Each line that opens a block (starts with "&lt;") must be closed by a "&gt;" line.</summary>
        private static void AssertBalanced(string[] lines)
        {
            // Counts open blocks: "<REAPER_PROJECT" takes depth to 1, "<TRACK" to 2, its ">" back
            // to 1; a negative depth means a close without an open, and a non-zero end means an
            // unclosed block.
            int depth = 0;
            foreach (string line in lines.Select(l => l.Trim()))
            {
                if (line.StartsWith("<")) depth++;
                else if (line == ">") depth--;
                Assert.True(depth >= 0);
            }
            Assert.Equal(0, depth);
        }

        [Fact]
        public void ReaperNewProjectHasATrackWithOneItemPerFile()
        {
            string folder = TestFiles.NewFolder();
            // At the default 44100 Hz, 22050 frames last 0.5 s and 11025 frames 0.25 s; b is also
            // mono so the NCHAN lines differ.
            string a = TestFiles.Wav(folder, "a.wav", frames: 22050), b = TestFiles.Wav(folder, "b.wav", frames: 11025, channels: 1);
            string project = Path.Combine(folder, "new.RPP");
            string error;
            Assert.True(Export(new[] { a, b }, new ReaperOptions { ExportPath = project }, out error), error);

            string[] lines = File.ReadAllLines(project);
            Assert.StartsWith("<REAPER_PROJECT", lines[0]);
            AssertBalanced(lines);
            // Items appear in file order, LENGTH in seconds, FILE with the full source path in
            // quotes, NCHAN with the channel count.
            Assert.Equal(new[] { "LENGTH 0.5", "LENGTH 0.25" }, lines.Select(l => l.Trim()).Where(l => l.StartsWith("LENGTH")));
            Assert.Equal(new[] { "FILE \"" + a + "\"", "FILE \"" + b + "\"" }, lines.Select(l => l.Trim()).Where(l => l.StartsWith("FILE")));
            Assert.Equal(new[] { "NCHAN 2", "NCHAN 1" }, lines.Select(l => l.Trim()).Where(l => l.StartsWith("NCHAN")));
            // GetTrackNames reports "a" and "b", the file names without their extension.
            Assert.Equal(new[] { "a", "b" }, ReaperUtils.GetTrackNames(project, out error));
        }

        [Fact]
        public void ReaperExportIntoAnExistingProjectKeepsItsTracks()
        {
            string folder = TestFiles.NewFolder();
            string project = Path.Combine(folder, "old.RPP");
            // An existing project with an unnamed track and a track whose name has non-ASCII
            // characters, to be extended rather than replaced.
            File.WriteAllLines(project, new[] { "<REAPER_PROJECT 0.1 \"6.0\" 0", "  RECORD_PATH \"\"", "  <TRACK", "    NAME \"\"", "  >",
                "  <TRACK", "    NAME \"Dialogue \u2013 caf\u00e9\"", "  >", ">" });
            string error, file = TestFiles.Wav(folder, "pi\u00e8ce.wav");
            Assert.True(Export(new[] { file }, new ReaperOptions { ExportPath = project }, out error), error);

            string[] lines = File.ReadAllLines(project);
            AssertBalanced(lines);
            // Old tracks keep their order and the new one comes last; the track with an empty NAME
            // is reported as "Track 1".
            Assert.Equal(new[] { "Track 1", "Dialogue \u2013 caf\u00e9", "pi\u00e8ce" }, ReaperUtils.GetTrackNames(project, out error));
            // Written as UTF-8 without a byte-order mark, so what was there and the new path keep every character.
            Assert.Equal(0x3C, File.ReadAllBytes(project)[0]);
            Assert.Contains("    NAME \"Dialogue \u2013 caf\u00e9\"", lines);
            Assert.Contains("    NAME \"pi\u00e8ce\"", lines);
            Assert.Contains(lines, line => line.Trim() == "FILE \"" + file + "\"");
        }

        [Fact]
        public void ReaperRefusesAFileThatIsNotAProject()
        {
            string folder = TestFiles.NewFolder();
            string project = Path.Combine(folder, "notes.RPP");
            File.WriteAllText(project, "just some text\n");
            string error;
            Assert.False(Export(new[] { TestFiles.Wav(folder, "c.wav") }, new ReaperOptions { ExportPath = project }, out error));
            Assert.Contains("Reaper header", error);
            // The refused export leaves the file exactly as it was.
            Assert.Equal("just some text\n", File.ReadAllText(project));
        }

        [Fact]
        public void GameMakerSoundsAreAddedOnceAsResources()
        {
            string folder = TestFiles.NewFolder();
            // The project sits in a different folder from the WAVs, so the sounds must be copied
            // under the project's own folder.
            string project = Path.Combine(TestFiles.NewFolder(), "Game.yyp");
            // The .yyp text has trailing commas after last members, which the exporter must
            // accept, and one existing room resource that must survive.
            File.WriteAllText(project, "{\n  \"resources\": [\n    {\"id\":{\"name\":\"Room1\",\"path\":\"rooms/Room1/Room1.yy\",},},\n  ],\n  \"name\": \"Game\",\n}\n");
            string[] files = { TestFiles.Wav(folder, "jump 1.wav", sampleRate: 22050, frames: 11025), TestFiles.Wav(folder, "coin.wav") };
            string error;
            Assert.True(Export(files, new GameMakerOptions { ExportPath = project }, out error), error);
            // Exporting the same files twice checks that a second run adds no duplicate resource
            // entries, which the Single assertions below count.
            Assert.True(Export(files, new GameMakerOptions { ExportPath = project }, out error), error);

            string root = Path.GetDirectoryName(project);
            string yyp = File.ReadAllText(project);
            Assert.Contains("rooms/Room1/Room1.yy", yyp);
            // "jump 1" becomes "jump_1": the space is replaced in the folder, .yy and .wav names.
            Assert.Single(Regex.Matches(yyp, Regex.Escape("\"path\":\"sounds/jump_1/jump_1.yy\"")).Cast<Match>());
            Assert.Single(Regex.Matches(yyp, Regex.Escape("\"path\":\"sounds/coin/coin.yy\"")).Cast<Match>());
            Assert.True(File.Exists(Path.Combine(root, "sounds/jump_1/jump_1.wav")));
            string yy = File.ReadAllText(Path.Combine(root, "sounds/jump_1/jump_1.yy"));
            Assert.Contains("\"soundFile\": \"jump_1.wav\",", yy);
            Assert.Contains("\"sampleRate\": 22050,", yy);
            // 11025 frames at 22050 Hz give a duration of 0.5.
            Assert.Contains("\"duration\": 0.5,", yy);
            Assert.Contains("\"path\": \"Game.yyp\",", yy);
            Assert.Contains("\"resourceType\": \"GMSound\",", yy);
        }

        [Fact]
        public void GameMakerRefusesAMissingProject()
        {
            string folder = TestFiles.NewFolder();
            string error;
            Assert.False(Export(new[] { TestFiles.Wav(folder, "a.wav") }, new GameMakerOptions { ExportPath = Path.Combine(folder, "none.yyp") }, out error));
            Assert.Contains("Cannot find", error);
        }
    }
}
