/*
 * xUnit tests that build a small CRI ADX2 project on disk, run AudioExporter.Export or
 * ExportDialogue with ADX2Options, then read back the written XML and check the copied audio
 * files. MakeProject writes a V2 project with a project file, a material-info file, global
 * settings holding one language and one category, and a work unit "Old" with a single cue. Each
 * test calls it, or TestFiles.NewFolder, for a fresh folder, so no test sees another's files.
 * Several tests export a second time to check how the exporter treats files the first export
 * wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace syleVel.Tests
{
    /// <summary>Jobs 5, 6 and the ADX2 part of 19: CRI ADX2 projects.</summary>
    public class Adx2Tests
    {
        /// <summary>
        /// Prefix of every OrcaType value the tests write and match; OfType compares against Core
        /// plus a short type name.
        /// </summary>
        private const string Core = "CriMw.CriAtomCraft.AcCore.";

        /// <summary>The smallest V2 project the exporter accepts, with one work unit "Old" that uses the global materials.</summary>
        public static string MakeProject()
        {
            // The project lives in its own sub-folder P, named like the P.* files written below.
            string folder = Path.Combine(TestFiles.NewFolder(), "P");
            Directory.CreateDirectory(Path.Combine(folder, "Materials"));
            Directory.CreateDirectory(Path.Combine(folder, "WorkUnits/Old"));
            File.WriteAllText(Path.Combine(folder, "P.atmcprj"),
                "<OrcaTrees><OrcaTree OrcaName=\"(no name)\"><Orca OrcaName=\"P\" VersionInfo=\"Ver.2.30.00\" OrcaType=\"" + Core + "AcOoProjectV2\"/></OrcaTree></OrcaTrees>");
            // The waveform folder name contains a non-ASCII é. The second test expects it back
            // unchanged inside LinkWaveform paths.
            File.WriteAllText(Path.Combine(folder, "P.materialinfo"), "<OrcaTrees>\n<OrcaTree OrcaName=\"(no name)\">\n" +
                "<Orca OrcaName=\"P_MaterialInfo\" OrcaType=\"" + Core + "AcOoMaterialInfoFile\">\n" +
                "<Orca OrcaName=\"Mat\u00e9riaux\" OrcaType=\"" + Core + "AcOoWaveformFolder\"/>\n</Orca>\n</OrcaTree>\n</OrcaTrees>\n");
            // Declares language English with suffix _en and category Sfx under group Group. The
            // first test uses Sfx as CueCategory and expects the path .../Categories/Group/Sfx.
            File.WriteAllText(Path.Combine(folder, "P.atmcglobal"), "<OrcaTrees><OrcaTree OrcaName=\"(no name)\"><Orca OrcaName=\"GlobalSettings\">" +
                "<Orca OrcaName=\"Languages\" OrcaType=\"" + Core + "AcOoLanguageSettingFolder\"><Orca OrcaName=\"English\" Suffix=\"_en\" OrcaType=\"" + Core + "AcOoLanguageSetting\"/></Orca>" +
                "<Orca OrcaName=\"Categories\"><Orca OrcaName=\"Group\" OrcaType=\"" + Core + "AcOoCategoryGroup\"><Orca OrcaName=\"Sfx\" OrcaType=\"" + Core + "AcOoCategory\"/></Orca></Orca>" +
                "</Orca></OrcaTree></OrcaTrees>");
            // The single cue "first" with CueID 4 is what the second test's new cue ID 5 follows.
            // The second and third tests confirm that Old's materials go to the project's own
            // Materials folder and P.materialinfo.
            File.WriteAllText(Path.Combine(folder, "WorkUnits/Old/Old.atmcunit"), "<OrcaTrees><OrcaTree OrcaName=\"(no name)\">" +
                "<Orca OrcaName=\"Old\" VersionInfo=\"Ver.2.30.00\" UsedMaterialFlag=\"False\" OrcaType=\"" + Core + "AcOoWorkUnit\">" +
                "<Orca OrcaName=\"CueSheetFolder\" OrcaType=\"" + Core + "AcOoCueSheetFolder\">" +
                "<Orca OrcaName=\"Sheet\" OrcaType=\"" + Core + "AcOoCueSheet\"><Orca OrcaName=\"first\" CueID=\"4\" OrcaType=\"" + Core + "AcOoCueSynthCue\"/></Orca>" +
                "</Orca></Orca></OrcaTree></OrcaTrees>");
            return Path.Combine(folder, "P.atmcprj");
        }

        private static XElement[] OfType(string file, string type)
        {
            // Loads the file afresh on every call, so checks after a second export see the
            // rewritten file. Returns matches in document order.
            return XDocument.Load(file).Descendants("Orca").Where(o => (string)o.Attribute("OrcaType") == Core + type).ToArray();
        }

        private static ADX2Options Options(string project, string workUnit, ADX2Options.CueOrganization organization)
        {
            return new ADX2Options { ExportPath = project, RunEditorAfterExport = false, WorkUnitName = workUnit, Organization = organization };
        }

        [Fact]
        public void OneCuePerSoundInANewWorkUnitWritesACueTrackAndWaveformPerFile()
        {
            string project = MakeProject();
            string source = TestFiles.NewFolder();
            string[] files = { TestFiles.Wav(source, "a.wav"), TestFiles.Wav(source, "b.wav") };
            ADX2Options options = Options(project, "New", ADX2Options.CueOrganization.OneCuePerSound);
            options.CueCategory = "Sfx";
            string error;
            // Work unit New does not exist yet, so this export must create WorkUnits/New with its
            // own .atmcunit, .materialinfo and Materials folder, all of which the checks below
            // read.
            Assert.True(AudioExporter.Export(files, options, out error), error);

            string folder = Path.Combine(Path.GetDirectoryName(project), "WorkUnits/New");
            string unit = Path.Combine(folder, "New.atmcunit");
            XElement[] cues = OfType(unit, "AcOoCueSynthCue");
            // OneCuePerSound yields one cue per file, named after the file without its extension,
            // in input order.
            Assert.Equal(new[] { "a", "b" }, cues.Select(c => Path.GetFileNameWithoutExtension((string)c.Attribute("OrcaName"))));
            Assert.All(cues, c => Assert.Equal("/CriAtomCraftV2Root/GlobalSettings/Categories/Group/Sfx", (string)c.Attribute("Category0")));
            // Each cue has exactly one waveform (Single), and it links into the new work unit's
            // own material root, not the project's P_MaterialInfo.
            Assert.Equal(new[] { "/CriAtomCraftV2Root/WorkUnits/New_MaterialInfo/MaterialRootFolder/a.wav", "/CriAtomCraftV2Root/WorkUnits/New_MaterialInfo/MaterialRootFolder/b.wav" },
                         cues.Select(c => (string)c.Descendants("Orca").Single(o => (string)o.Attribute("OrcaType") == Core + "AcOoCueSynthWaveform").Attribute("LinkWaveform")));
            Assert.True(File.Exists(Path.Combine(folder, "Materials/a.wav")));
            Assert.Equal(new[] { "a.wav", "b.wav" }, OfType(Path.Combine(folder, "New.materialinfo"), "AcOoWaveform").Select(w => (string)w.Attribute("OrcaName")));

            // The work unit now exists with its own materials; a second export puts its file in a sub-folder.
            options.MaterialsSubFolder = "sfx";
            // Only c.wav is passed, and the checks below expect it added beside a and b in the
            // existing work unit.
            Assert.True(AudioExporter.Export(new[] { TestFiles.Wav(source, "c.wav") }, options, out error), error);
            Assert.True(File.Exists(Path.Combine(folder, "Materials/sfx/c.wav")));
            // Within a work unit's own materials, SrcFilePath is relative to its Materials folder,
            // so the sub-folder gives sfx/c.wav.
            Assert.Equal("sfx/c.wav", (string)OfType(Path.Combine(folder, "New.materialinfo"), "AcOoWaveform").Single(w => (string)w.Attribute("OrcaName") == "c.wav").Attribute("SrcFilePath"));
            // Last relies on c's cue being written after those of a and b.
            Assert.Equal("/CriAtomCraftV2Root/WorkUnits/New_MaterialInfo/MaterialRootFolder/sfx/c.wav",
                         (string)OfType(unit, "AcOoCueSynthWaveform").Last().Attribute("LinkWaveform"));
        }

        [Fact]
        public void OneCueForAllSoundsInAnExistingWorkUnitLinksTheGlobalMaterials()
        {
            string project = MakeProject();
            string source = TestFiles.NewFolder();
            string[] files = { TestFiles.Wav(source, "a.wav"), TestFiles.Wav(source, "b.wav") };
            // Old already exists, so the cue must go into its existing cue sheet "Sheet", next to
            // "first".
            ADX2Options options = Options(project, "Old", ADX2Options.CueOrganization.OneCueForAllSounds);
            options.CueSheetName = "Sheet";
            string error;
            Assert.True(AudioExporter.Export(files, options, out error), error);

            string unit = Path.Combine(Path.GetDirectoryName(project), "WorkUnits/Old/Old.atmcunit");
            // All sounds share one cue, found as the only cue not named "first".
            XElement cue = OfType(unit, "AcOoCueSynthCue").Single(c => (string)c.Attribute("OrcaName") != "first");
            // The new cue takes ID 5, following the existing cue's ID 4.
            Assert.Equal("5", (string)cue.Attribute("CueID"));
            string root = "/CriAtomCraftV2Root/P_MaterialInfo/Mat\u00e9riaux/";
            Assert.Equal(new[] { root + "a.wav", root + "b.wav" },
                         cue.Descendants("Orca").Where(o => o.Attribute("LinkWaveform") != null).Select(o => (string)o.Attribute("LinkWaveform")));
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(project), "Materials/b.wav")));
            // For project-level materials SrcFilePath starts with a slash, unlike the work-unit
            // path sfx/c.wav in the first test.
            Assert.Equal(new[] { "/a.wav", "/b.wav" }, OfType(Path.ChangeExtension(project, ".materialinfo"), "AcOoWaveform").Select(w => (string)w.Attribute("SrcFilePath")));
            // Exporting into Old must not add a work unit.
            Assert.Equal(new[] { "Old" }, ADX2Utils.GetWorkUnitNames(project));

            // A work unit whose cue IDs cannot be read is left as it was, and the export fails.
            File.WriteAllText(unit, File.ReadAllText(unit).Replace("CueID=\"4\"", "CueID=\"x\""));
            // A CueID of x cannot be read as a number. The first 32 characters checked are exactly
            // the fixed text before the work unit's name; a shorter error would make Substring
            // throw.
            Assert.False(AudioExporter.Export(files, options, out error));
            Assert.Equal("Unable to update the work unit '", error.Substring(0, 32));
        }

        [Fact]
        public void MaterialsOnlyAddsMaterialsAndNoCue()
        {
            string project = MakeProject();
            string error;
            Assert.True(AudioExporter.Export(new[] { TestFiles.Wav(TestFiles.NewFolder(), "a.wav") },
                        Options(project, "Old", ADX2Options.CueOrganization.MaterialsOnly), out error), error);

            string root = Path.GetDirectoryName(project);
            // Single passes only while "first" is still the only cue, so MaterialsOnly must add no
            // cue.
            Assert.Single(OfType(Path.Combine(root, "WorkUnits/Old/Old.atmcunit"), "AcOoCueSynthCue"));
            // The material is registered once in the project-level P.materialinfo and copied to
            // the project's Materials folder.
            Assert.Equal("/a.wav", (string)OfType(Path.Combine(root, "P.materialinfo"), "AcOoWaveform").Single().Attribute("SrcFilePath"));
            Assert.True(File.Exists(Path.Combine(root, "Materials/a.wav")));
        }

        [Fact]
        public void V1NewProjectHoldsACueSheetWithTheSounds()
        {
            // The .acf file does not exist yet. Mode New with Version 1.30 has the exporter create
            // a V1 project at that path, with an empty work unit name.
            string project = Path.Combine(TestFiles.NewFolder(), "Old.acf");
            ADX2Options options = Options(project, "", ADX2Options.CueOrganization.OneCuePerSound);
            options.Version = new Version(1, 30);
            options.Mode = ADX2Options.ProjectMode.New;
            // A non-ASCII sheet name, read back again after the file is rewritten below.
            options.CueSheetName = "D\u00e9but caf\u00e9";
            string source = TestFiles.NewFolder();
            string error;
            Assert.True(AudioExporter.Export(new[] { TestFiles.Wav(source, "a.wav"), TestFiles.Wav(source, "b.wav") }, options, out error), error);

            Assert.True(ADX2Utils.IsValidProject(project));
            Assert.Equal(new[] { 1, 30 }, new[] { ADX2Utils.GetProjectVersion(project).Major, ADX2Utils.GetProjectVersion(project).Minor });
            XElement sheet = OfType(project, "AcOoCueSheet").Single();
            // Only children carrying a CueID count as cues, so other child elements of the sheet
            // are skipped.
            Assert.Equal(new[] { "a", "b" }, sheet.Elements("Orca").Where(c => c.Attribute("CueID") != null).Select(c => (string)c.Attribute("OrcaName")));
            string materials = Path.Combine(Path.GetDirectoryName(project), "Materials");
            // V1 waveforms hold an absolute path: the Materials folder, a forward slash and the
            // file name, unlike the V2 relative paths.
            Assert.Equal(new[] { materials + "/a.wav", materials + "/b.wav" }, OfType(project, "AcOoWaveform").Select(w => (string)w.Attribute("SrcFilePath")));

            // Inserting into it, saved without a byte-order mark, keeps the non-ASCII names already there.
            File.WriteAllText(project, File.ReadAllText(project));
            // Insert with a new sheet name must add a second cue sheet to the existing project
            // instead of replacing it.
            options.Mode = ADX2Options.ProjectMode.Insert;
            options.CueSheetName = "Neu";
            Assert.True(AudioExporter.Export(new[] { TestFiles.Wav(source, "c.wav") }, options, out error), error);
            XElement[] sheets = OfType(project, "AcOoCueSheet");
            // Neu comes first in document order, and the earlier sheet's accented name must
            // survive the rewrite.
            Assert.Equal(new[] { "Neu", "D\u00e9but caf\u00e9" }, sheets.Select(c => (string)c.Attribute("OrcaName")));
            // sheets[0] is Neu, and it holds only c, so the earlier cues stayed in their own
            // sheet.
            Assert.Equal(new[] { "c" }, sheets[0].Elements("Orca").Where(c => c.Attribute("CueID") != null).Select(c => (string)c.Attribute("OrcaName")));
        }

        [Fact]
        public void DialogueAddsTheLanguagesAndCopiesEachLanguagesFiles()
        {
            string project = MakeProject();
            string en = TestFiles.NewFolder(), jp = TestFiles.NewFolder();
            // Both languages use the same file name, hi.wav, in separate folders, so the copies
            // differ only by each language's prefix and suffix.
            Dictionary<string, List<string>> files = new Dictionary<string, List<string>> {
                { "English", new List<string> { TestFiles.Wav(en, "hi.wav") } },
                { "Japanese", new List<string> { TestFiles.Wav(jp, "hi.wav") } } };
            // One empty FileExtraData per file, matching the shape of files key by key.
            Dictionary<string, List<FileExtraData>> extra = files.ToDictionary(f => f.Key, f => f.Value.Select(v => new FileExtraData()).ToList());
            ADX2Options options = Options(project, "Voices", ADX2Options.CueOrganization.OneCuePerSound);
            // The project's global settings hold only English, so Japanese must be added. The last
            // two arguments, vo_ and _jp, appear below as the prefix and suffix of the copied
            // name.
            options.LanguageSettings = new List<LanguageSetting> { new LanguageSetting("English", "en", "", "", "", "_en"), new LanguageSetting("Japanese", "jp", "", "", "vo_", "_jp") };
            string error;
            Assert.True(AudioExporter.ExportDialogue(files, extra, options, out error), error);

            // English, already present, is listed once, and Japanese follows it.
            Assert.Equal(new[] { "English", "Japanese" }, ADX2Utils.GetGlobalSettings(project).LanguageSettings.Select(l => l.Language));
            // Voices is a new work unit, so the copies go to its own Materials folder.
            string materials = Path.Combine(Path.GetDirectoryName(project), "WorkUnits/Voices/Materials");
            Assert.True(File.Exists(Path.Combine(materials, "hi_en.wav")));
            Assert.True(File.Exists(Path.Combine(materials, "vo_hi_jp.wav")));

            // A file that cannot be copied fails the export.
            files["Japanese"][0] = Path.Combine(jp, "gone.wav");
            // gone.wav is never created, so its copy fails, and the error text starts with the
            // fixed message followed by that path.
            Assert.False(AudioExporter.ExportDialogue(files, extra, options, out error));
            Assert.StartsWith("Unable to copy file from: " + files["Japanese"][0], error);
        }
    }
}
