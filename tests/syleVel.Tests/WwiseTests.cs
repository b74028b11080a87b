/*
 * Builds a minimal Wwise project on disk and checks how AudioExporter writes sound effects, events
 * and dialogue into it as .wwu XML work units, copying the source WAVs under Originals.
 * MakeProject lays out the folders, the .wproj with its languages, a mixer work unit holding two
 * busses and a conversion settings unit; each test exports into a fresh project and reads the
 * result back with LINQ to XML. The fixed bus and work unit IDs let assertions check which
 * references the exporter resolved.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace syleVel.Tests
{
    /// <summary>Jobs 3, 4 and the Wwise part of 19: sound effects and dialogue into a Wwise project.</summary>
    public class WwiseTests
    {
        /// <summary>
        /// Fixed IDs written into the mixer work unit by MakeProject, compared against the
        /// OutputBus references the exporter writes.
        /// </summary>
        private const string MasterBus = "{11111111-1111-1111-1111-111111111111}";
        private const string MusicBus = "{22222222-2222-2222-2222-222222222222}";
        private const string MixerUnit = "{33333333-3333-3333-3333-333333333333}";

        /// <summary>The smallest 2019.1 project the exporter accepts; returns the .wproj path.</summary>
        public static string MakeProject()
        {
            string folder = TestFiles.NewFolder();
            // Creates the folders the exporter writes into or reads from; Actor-Mixer Hierarchy
            // and Events start empty.
            foreach (string sub in new[] { "Actor-Mixer Hierarchy", "Events", "Originals/sfx", "Master-Mixer Hierarchy", "Conversion Settings" })
                Directory.CreateDirectory(Path.Combine(folder, sub));
            // Default language English(US) plus French(France) and SFX; UtilsReadTheProject
            // expects GetLanguages to list only the first two and GetProjectVersion to give 2019.1
            // for this file.
            File.WriteAllText(Path.Combine(folder, "Game.wproj"),
                "<WwiseDocument Type=\"Project\" ID=\"{44444444-4444-4444-4444-444444444444}\" SchemaVersion=\"94\"><ProjectInfo><Project Name=\"Game\">" +
                "<PropertyList><Property Name=\"DefaultLanguage\" Type=\"string\" Value=\"English(US)\"/></PropertyList>" +
                "<LanguageList><Language Name=\"English(US)\"/><Language Name=\"French(France)\"/><Language Name=\"SFX\"/></LanguageList></Project></ProjectInfo></WwiseDocument>");
            // Music sits inside Master Audio Bus, and the tests expect both to be found by name.
            File.WriteAllText(Path.Combine(folder, "Master-Mixer Hierarchy/Default Work Unit.wwu"),
                "<WwiseDocument Type=\"WorkUnit\" ID=\"" + MixerUnit + "\" SchemaVersion=\"94\"><Busses><WorkUnit Name=\"Default Work Unit\" ID=\"" + MixerUnit + "\"><ChildrenList>" +
                "<Bus Name=\"Master Audio Bus\" ID=\"" + MasterBus + "\"><ChildrenList><Bus Name=\"Music\" ID=\"" + MusicBus + "\"/></ChildrenList></Bus>" +
                "</ChildrenList></WorkUnit></Busses></WwiseDocument>");
            File.WriteAllText(Path.Combine(folder, "Conversion Settings/Default Work Unit.wwu"),
                "<WwiseDocument Type=\"WorkUnit\" ID=\"{55555555-5555-5555-5555-555555555555}\" SchemaVersion=\"94\"><Conversions><WorkUnit Name=\"Default Work Unit\">" +
                "<ChildrenList><Conversion Name=\"Default Conversion Settings\" ID=\"{66666666-6666-6666-6666-666666666666}\"/></ChildrenList></WorkUnit></Conversions></WwiseDocument>");
            return Path.Combine(folder, "Game.wproj");
        }

        private static XElement Load(string project, string path)
        {
            // Resolves the path against the project's folder and returns the root element.
            return XDocument.Load(Path.Combine(Path.GetDirectoryName(project), path)).Root;
        }

        [Fact]
        public void SoundEffectsGoIntoAContainerWithEventsAndTheChosenBus()
        {
            string project = MakeProject();
            string source = TestFiles.NewFolder();
            // The "&" in a file name must be escaped in the .wwu XML; loading it and reading "step
            // & 1" back checks that.
            string[] files = { TestFiles.Wav(source, "step & 1.wav"), TestFiles.Wav(source, "step2.wav") };
            WWiseOptions options = new WWiseOptions { ExportPath = project, RunEditorAfterExport = false, NewWorkUnitName = "Steps",
                ContainerName = "Footsteps", TypeOfContainer = WWiseOptions.ContainerType.RandomContainer, CreateEvents = true, BusName = "Music" };
            string error;
            Assert.True(AudioExporter.Export(files, options, out error), error);

            XElement unit = Load(project, "Actor-Mixer Hierarchy/Steps.wwu");
            XElement workUnit = unit.Descendants("WorkUnit").Single();
            // The document's own ID must equal the ID of the WorkUnit element it holds.
            Assert.Equal((string)unit.Attribute("ID"), (string)workUnit.Attribute("ID"));
            // RandomContainer is written as a RandomSequenceContainer element, and Single requires
            // exactly one.
            XElement container = unit.Descendants("RandomSequenceContainer").Single();
            Assert.Equal("Footsteps", (string)container.Attribute("Name"));
            XElement[] sounds = container.Descendants("Sound").ToArray();
            Assert.Equal(new[] { "step & 1", "step2" }, sounds.Select(s => (string)s.Attribute("Name")));
            Assert.Equal("step & 1.wav", (string)sounds[0].Descendants("AudioFile").Single());
            // Every element carrying a ShortID must have a non-zero one.
            Assert.All(unit.Descendants().Where(e => e.Attribute("ShortID") != null), e => Assert.NotEqual("0", (string)e.Attribute("ShortID")));
            // BusName "Music" must resolve to the nested Music bus's ID.
            Assert.Equal(MusicBus, (string)container.Descendants("Reference").First(r => (string)r.Attribute("Name") == "OutputBus").Element("ObjectRef").Attribute("ID"));
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(project), "Originals/sfx/step & 1.wav")));

            // The event file has one ObjectRef, targeting the container by its ID and the
            // actor-mixer work unit by WorkUnitID.
            XElement target = Load(project, "Events/Steps.wwu").Descendants("ObjectRef").Single();
            Assert.Equal((string)container.Attribute("ID"), (string)target.Attribute("ID"));
            Assert.Equal((string)workUnit.Attribute("ID"), (string)target.Attribute("WorkUnitID"));
        }

        [Fact]
        public void AWorkUnitThatCannotBeCreatedFailsTheExport()
        {
            string project = MakeProject();
            // Replaces the empty Events folder with a link to /proc, so writing Events/One.wwu
            // fails; this depends on ln and /proc being present.
            TestFiles.MakeUnwritable(Path.Combine(Path.GetDirectoryName(project), "Events"));

            string error;
            Assert.False(AudioExporter.Export(new[] { TestFiles.Wav(TestFiles.NewFolder(), "a.wav") },
                new WWiseOptions { ExportPath = project, RunEditorAfterExport = false, NewWorkUnitName = "One", CreateEvents = true }, out error));
            // The failure comes back through the return value and error text, not an exception.
            Assert.StartsWith("Unable to create the file '", error);
        }

        [Fact]
        public void ShortIDIsTheFnv1HashOfTheObjectsGuid()
        {
            string project = MakeProject();
            WWiseOptions options = new WWiseOptions { ExportPath = project, RunEditorAfterExport = false, NewWorkUnitName = "One" };
            string error;
            Assert.True(AudioExporter.Export(new[] { TestFiles.Wav(TestFiles.NewFolder(), "a.wav") }, options, out error), error);

            XElement sound = Load(project, "Actor-Mixer Hierarchy/One.wwu").Descendants("Sound").Single();
            // FNV-1 over 32 bits: start from the offset basis, then for each byte multiply by the
            // prime, wrapping modulo 2^32 in unchecked, and XOR in the byte. The bytes follow
            // Guid.ToByteArray order, and the result is compared as an unsigned decimal string.
            uint hash = 2166136261;
            foreach (byte b in System.Guid.Parse((string)sound.Attribute("ID")).ToByteArray())
                hash = unchecked(hash * 16777619) ^ b;
            Assert.Equal(hash.ToString(), (string)sound.Attribute("ShortID"));
            // Without a BusName the sound goes to the Master Audio Bus of the mixer work unit.
            XElement bus = sound.Descendants("Reference").First(r => (string)r.Attribute("Name") == "OutputBus").Element("ObjectRef");
            Assert.Equal(new[] { MasterBus, MixerUnit }, new[] { (string)bus.Attribute("ID"), (string)bus.Attribute("WorkUnitID") });
        }

        [Fact]
        public void DialogueHasOneSoundPerLineWithASourcePerLanguage()
        {
            string project = MakeProject();
            string en = TestFiles.NewFolder(), fr = TestFiles.NewFolder();
            // Two languages with two files each; the test expects two sounds, each holding one
            // source per language.
            Dictionary<string, List<string>> files = new Dictionary<string, List<string>> {
                { "English(US)", new List<string> { TestFiles.Wav(en, "hello_en.wav"), TestFiles.Wav(en, "bye_en.wav") } },
                { "French(France)", new List<string> { TestFiles.Wav(fr, "hello_fr.wav"), TestFiles.Wav(fr, "bye_fr.wav") } } };
            // One empty FileExtraData per file, in the same shape as files.
            Dictionary<string, List<FileExtraData>> extra = files.ToDictionary(f => f.Key, f => f.Value.Select(v => new FileExtraData()).ToList());
            WWiseOptions options = new WWiseOptions { ExportPath = project, RunEditorAfterExport = false, NewWorkUnitName = "Lines" };
            string error;
            Assert.True(AudioExporter.ExportDialogue(files, extra, options, out error), error);

            XElement unit = Load(project, "Actor-Mixer Hierarchy/Lines.wwu");
            Assert.Equal((string)unit.Attribute("ID"), (string)unit.Descendants("WorkUnit").Single().Attribute("ID"));
            XElement[] sounds = unit.Descendants("Sound").ToArray();
            Assert.Equal(2, sounds.Length);
            foreach (XElement sound in sounds)
            {
                XElement[] sources = sound.Descendants("AudioFileSource").ToArray();
                // Sources follow the dictionary's language order, and each is named by an
                // ActiveSource with the same Name and ID, in the same order.
                Assert.Equal(new[] { "English(US)", "French(France)" }, sources.Select(s => (string)s.Element("Language")));
                XElement[] active = sound.Descendants("ActiveSource").ToArray();
                Assert.Equal(sources.Select(s => (string)s.Attribute("Name") + (string)s.Attribute("ID")),
                             active.Select(a => (string)a.Attribute("Name") + (string)a.Attribute("ID")));
            }
            // Dialogue files are copied per language under Originals/Voices.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(project), "Originals/Voices/French(France)/bye_fr.wav")));

            // Exporting again into the existing Lines work unit is refused with an "already
            // exists" error.
            Assert.False(AudioExporter.ExportDialogue(files, extra, options, out error));
            Assert.Contains("already exists", error);
        }

        [Fact]
        public void UtilsReadTheProject()
        {
            string project = MakeProject();
            WWiseOptions options = new WWiseOptions { ExportPath = project, RunEditorAfterExport = false, NewWorkUnitName = "Fx" };
            string error;
            Assert.True(AudioExporter.Export(new[] { TestFiles.Wav(TestFiles.NewFolder(), "a.wav") }, options, out error), error);

            Assert.Equal(new System.Version(2019, 1), WwiseUtils.GetProjectVersion(project));
            // GetWorkUnits returns file paths; only Fx exists, since MakeProject leaves that
            // folder empty.
            Assert.Equal(new[] { "Fx" }, WwiseUtils.GetWorkUnits(project, "Actor-Mixer Hierarchy").Select(Path.GetFileName));
            // Both busses are listed as keys, including the nested Music.
            Assert.Equal(new[] { "Master Audio Bus", "Music" }, WwiseUtils.GetBusses(project).Keys.OrderBy(k => k));
            string reference;
            Assert.Equal(new[] { "English(US)", "French(France)" }, WwiseUtils.GetLanguages(project, out reference));
            // The reference language matches the DefaultLanguage property in MakeProject's .wproj.
            Assert.Equal("English(US)", reference);
        }
    }
}
