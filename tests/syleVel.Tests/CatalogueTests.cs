/*
 * Checks the PDF and HTML catalogues that AudioExporter.Export produces. PDF output is read back
 * through PdfPig, and HTML output is read from disk. PageTexts flattens each PDF page to its words
 * joined by spaces, so the PDF assertions match substrings and regular expressions, not layout.
 * Every test exports generated WAV files from a new folder and passes Export's error text as the
 * assertion message.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using Xunit;

namespace syleVel.Tests
{
    /// <summary>Jobs 12 and 13: PDF and HTML catalogues.</summary>
    public class CatalogueTests
    {
        /// <summary>
        /// Returns one string per page, in page order, with words separated by single spaces.
        /// </summary>
        private static string[] PageTexts(string pdf)
        {
            using (PdfDocument document = PdfDocument.Open(pdf))
                return document.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToArray();
        }

        [Fact]
        public void PdfWaveformCatalogueHasHeaderListingAndSamplePages()
        {
            string folder = TestFiles.NewFolder();
            // Five files, s1.wav to s5.wav, in one folder.
            string[] files = Enumerable.Range(1, 5).Select(i => TestFiles.Wav(folder, "s" + i + ".wav")).ToArray();
            PDFOptions options = new PDFOptions { ExportPath = Path.Combine(folder, "c.pdf"), RunEditorAfterExport = false,
                Type = PDFOptions.DocumentType.Waveforms, SamplesPerPage = 4, Title = "Catalogue" };
            string error;
            Assert.True(AudioExporter.Export(files, options, out error), error);

            string[] pages = PageTexts(options.ExportPath);
            // Five files at four per page give a title page, a listing page, then sample pages
            // holding four files and one file.
            Assert.Equal(4, pages.Length);
            Assert.Contains("Catalogue", pages[0]);
            // f[f.Length - 5] is the digit before ".wav", so every name s1 to s5 must appear on
            // the listing page.
            Assert.All(files, f => Assert.Contains("s" + f[f.Length - 5], pages[1]));
            // The fifth file falls on the second sample page.
            Assert.Contains("s5", pages[3]);
        }

        [Fact]
        public void PdfAnalysesReportThePeakAndCentroidOfEachSine()
        {
            string folder = TestFiles.NewFolder();
            string low = TestFiles.Wav(folder, "low.wav", frames: 22050, channels: 1, frequency: 1000);
            string high = TestFiles.Wav(folder, "high.wav", frames: 22050, channels: 1, frequency: 4000);
            PDFOptions options = new PDFOptions { ExportPath = Path.Combine(folder, "a.pdf"), RunEditorAfterExport = false,
                Type = PDFOptions.DocumentType.Analyses, DisplayListing = false };
            string error;
            Assert.True(AudioExporter.Export(new[] { low, high }, options, out error), error);

            // Takes two numbers from each analysis page: the frequency after "dB at" (the peak)
            // and after "centroid at". They are parsed with the invariant culture, so the PDF must
            // print '.' decimals.
            float[][] figures = PageTexts(options.ExportPath).Skip(1).Select(text => new[] { @"dB at ([0-9.]+) Hz", @"centroid at ([0-9.]+) Hz" }
                .Select(pattern => float.Parse(Regex.Match(text, pattern).Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).ToArray();
            // One analysis page per file, in export order: low, then high.
            Assert.Equal(2, figures.Length);
            // The peak must be within 40 Hz of the tone.
            Assert.InRange(figures[0][0], 960, 1040);
            Assert.InRange(figures[1][0], 3960, 4040);
            // Hamming leakage over all bins lifts the centroid above the tone.
            Assert.InRange(figures[0][1], 1000, 1500);
            // The tones are 3000 Hz apart, and the centroids must keep roughly that gap.
            Assert.InRange(figures[1][1] - figures[0][1], 2500, 3100);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void HtmlCatalogueHasAnIndexPagesPicturesAndCopies(bool copy)
        {
            string source = TestFiles.NewFolder(), target = TestFiles.NewFolder();
            // h1.wav and h1.aif share a base name, and H3.WAV has an upper-case extension.
            string[] files = new[] { "h1.wav", "h1.aif", "H3.WAV" }.Select(n => TestFiles.Wav(source, n)).ToArray();
            // Three files at two per page give two pages plus the index.
            HTMLOptions options = new HTMLOptions { ExportPath = target, RunEditorAfterExport = false, SamplesPerPage = 2, CopyFilesLocally = copy };
            string error;
            Assert.True(AudioExporter.Export(files, options, out error), error);

            Assert.Equal(new[] { "index.htm", "page1.htm", "page2.htm" }, Directory.GetFiles(target, "*.htm").Select(Path.GetFileName).OrderBy(n => n));
            // Two files of one base name get a picture each.
            Assert.Equal(new[] { "h1.jpg", "h1_2.jpg", "H3.jpg" }, Directory.GetFiles(Path.Combine(target, "Images")).Select(Path.GetFileName).OrderBy(n => n.ToLower()));
            // The two h1 files differ by extension, so their copies keep their names.
            if (copy)
                Assert.Equal(new[] { "h1.aif", "h1.wav", "H3.WAV" }, Directory.GetFiles(Path.Combine(target, "Audio")).Select(Path.GetFileName).OrderBy(n => n.ToLower()));
            // The second page holds the third file, H3.
            string page2 = File.ReadAllText(Path.Combine(target, "page2.htm"));
            Assert.Contains("H3.jpg", page2);
            // The download link and the player name the same file, the copy or else the source.
            string link = Regex.Match(page2, "<a href=\"([^\"]*)\"><b>").Groups[1].Value;
            Assert.Equal(link, Regex.Match(page2, "<source src=\"([^\"]+)\" type=\"audio/wav\" />").Groups[1].Value);
            Assert.EndsWith("H3.WAV", link);
            // Without copying, the link is the source path exactly as passed to Export.
            if (!copy)
                Assert.Equal(files[2], link);
        }
    }
}
