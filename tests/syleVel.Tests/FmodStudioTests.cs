/*
 * Tests export into an FMOD Studio project built on disk. MakeProject writes one XML file per
 * master object in the Metadata layout, and the tests read those files back through Objects,
 * Property and Relationship to check what Export created and linked. They cover single and multi
 * sound events, a repeat export into existing folders, version detection from the .fspro root
 * attribute, a newer serialization model, and two refusals. The static model field sets the
 * serializationModel that Write puts in each file, so a test that changes it restores it in a
 * finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace syleVel.Tests
{
    /// <summary>Job 2 and the FMOD Studio part of 19: inserting into an existing FMOD Studio 2.0 project.</summary>
    public class FmodStudioTests
    {
        /// <summary>
        /// The model every metadata file must carry after an export.
        /// </summary>
        private const string Model = "Studio.02.00.00";

        /// <summary>
        /// Read by Write; changed only inside a try whose finally restores Model.
        /// </summary>
        private static string model = Model;

        /// <summary>
        /// A '*' in path is replaced by the new object's id, so master objects get id-named files.
        /// The name property is written only when a name is given.
        /// </summary>
        private static void Write(string folder, string path, string objectClass, string name = null)
        {
            // Guid's default format is lowercase, so the braced id matches ToString("B") as used
            // later.
            string id = "{" + Guid.NewGuid() + "}";
            string property = name == null ? "" : "<property name=\"name\"><value>" + name + "</value></property>";
            // For "Game.fspro" the directory name is empty, so the project folder itself is
            // created.
            Directory.CreateDirectory(Path.Combine(folder, Path.GetDirectoryName(path)));
            File.WriteAllText(Path.Combine(folder, path.Replace("*", id)),
                "<objects serializationModel=\"" + model + "\"><object class=\"" + objectClass + "\" id=\"" + id + "\">" + property + "</object></objects>");
        }

        /// <summary>The smallest 2.0 project the exporter accepts; returns the .fspro path.</summary>
        public static string MakeProject(bool withReturn = true)
        {
            string folder = Path.Combine(TestFiles.NewFolder(), "Game");
            Write(folder, "Game.fspro", "Project");
            Write(folder, "Metadata/EventFolder/*.xml", "MasterEventFolder", "Master");
            Write(folder, "Metadata/BankFolder/*.xml", "MasterBankFolder");
            Write(folder, "Metadata/Bank/*.xml", "MasterBank", "Master");
            Write(folder, "Metadata/Asset/*.xml", "MasterAssetFolder");
            Write(folder, "Metadata/Master.xml", "MixerMaster");
            // Leaving out the MixerReturn is what makes the project get refused.
            if (withReturn)
                Write(folder, "Metadata/Return/*.xml", "MixerReturn");
            // Empty folders for Export to fill with event and audio file objects.
            Directory.CreateDirectory(Path.Combine(folder, "Metadata/Event"));
            Directory.CreateDirectory(Path.Combine(folder, "Metadata/AudioFile"));
            // The code spells the folder both "Metadata" and "MetaData", one folder on Windows.
            System.Diagnostics.Process.Start("ln", "-s Metadata \"" + Path.Combine(folder, "MetaData") + "\"").WaitForExit();
            return Path.Combine(folder, "Game.fspro");
        }

        /// <summary>
        /// Loads every XML file in Metadata/&lt;folder&gt; and keeps the roots whose object has the
        /// given class.
        /// </summary>
        private static XElement[] Objects(string project, string folder, string objectClass)
        {
            return Directory.GetFiles(Path.Combine(Path.GetDirectoryName(project), "Metadata", folder), "*.xml")
                .Select(f => XDocument.Load(f).Root).Where(r => (string)r.Element("object").Attribute("class") == objectClass).ToArray();
        }

        private static string Property(XElement root, string name)
        {
            // Single throws if the property is missing or repeated, which fails the calling test.
            return (string)root.Element("object").Elements("property").Single(p => (string)p.Attribute("name") == name).Element("value");
        }

        /// <summary>
        /// Collects the destinations of every relationship with the name, so several links come
        /// back together.
        /// </summary>
        private static string[] Relationship(XElement root, string name)
        {
            return root.Element("object").Elements("relationship").Where(r => (string)r.Attribute("name") == name)
                .SelectMany(r => r.Elements("destination")).Select(d => (string)d).ToArray();
        }

        private static FMODStudioOptions Options(string project, FMODStudioOptions.Mode mode)
        {
            // Sfx, Steps and Foley are the names the assertions later look up.
            return new FMODStudioOptions { ExportPath = project, RunEditorAfterExport = false, GenerationMode = mode,
                BankName = "Sfx", EventFolderName = "Steps", AudioFolderName = "Foley" };
        }

        [Fact]
        public void SingleSoundEventsAreLinkedToTheBankAndFolders()
        {
            string project = MakeProject();
            string source = TestFiles.NewFolder();
            string[] files = { TestFiles.Wav(source, "a.wav"), TestFiles.Wav(source, "b.wav", frames: 22050) };
            string error = null;
            // Under de-DE the sizes and lengths must still be written with '.' decimals.
            TestFiles.InCulture("de-DE", () => Assert.True(AudioExporter.Export(files, Options(project, FMODStudioOptions.Mode.SingleSoundEvents), out error), error));

            string root = Path.GetDirectoryName(project);
            Assert.True(File.Exists(Path.Combine(root, "Assets/Foley/a.wav")));
            Assert.True(File.Exists(Path.Combine(root, "Assets/Foley/b.wav")));
            XElement[] audioFiles = Objects(project, "AudioFile", "AudioFile");
            // Asset paths are relative to the project's Assets folder.
            Assert.Equal(new[] { "Foley/a.wav", "Foley/b.wav" }, audioFiles.Select(a => Property(a, "assetPath")).OrderBy(p => p));
            // 44100 Hz is written in kHz as 44.1.
            Assert.All(audioFiles, a => Assert.Equal("44.1", Property(a, "frequencyInKHz")));
            // b's 22050 frames at 44.1 kHz give 0.5 s; a's default length reads as 0.1.
            Assert.Equal(new[] { "0.1", "0.5" }, audioFiles.Select(a => Property(a, "length")).OrderBy(l => l));
            XElement[] events = Objects(project, "Event", "Event");
            Assert.Equal(2, events.Length);

            // Ids of the created bank and event folder, for checking each event's links.
            string bank = (string)Objects(project, "Bank", "Bank").Single(b => Property(b, "name") == "Sfx").Element("object").Attribute("id");
            string folder = (string)Objects(project, "EventFolder", "EventFolder").Single(f => Property(f, "name") == "Steps").Element("object").Attribute("id");
            // The "B" format gives the braced Guid form used as ids in the XML.
            string assets = FMODStudioUtils.GetAudioFolders(project)["Main Folder"].ToString("B");
            // The master bank has class MasterBank, so the single Bank object is the new one. It
            // must sit under the master bank folder.
            Assert.Equal(FMODStudioUtils.GetBankFolders(project)["MasterBankFolder"].ToString("B"),
                         Relationship(Objects(project, "Bank", "Bank").Single(), "folder").Single());
            // Every event links to exactly one bank and one folder: Sfx and Steps.
            Assert.All(events, e => Assert.Equal(new[] { bank, folder }, new[] { Relationship(e, "banks").Single(), Relationship(e, "folder").Single() }));
            Assert.All(audioFiles, a => Assert.Equal(assets, Relationship(a, "masterAssetFolder").Single()));
            // Files written by Export must carry the project's own model too.
            Assert.All(Directory.GetFiles(Path.Combine(root, "Metadata"), "*.xml", SearchOption.AllDirectories),
                       f => Assert.Equal(Model, (string)XDocument.Load(f).Root.Attribute("serializationModel")));

            // A second export into the same audio folder makes no second folder.
            Assert.True(AudioExporter.Export(files, Options(project, FMODStudioOptions.Mode.SingleSoundEvents), out error), error);
            // One asset folder object after two exports shows that Foley was reused.
            Assert.Single(Objects(project, "Asset", "EncodableAsset"));
            Assert.Equal(new[] { "Foley", "Main Folder" }, FMODStudioUtils.GetAudioFolders(project).Keys);
            Assert.Equal(new[] { "Master", "Sfx" }, FMODStudioUtils.GetBanks(project).Keys);
            Assert.Equal(new[] { "Master", "Steps" }, FMODStudioUtils.GetEventFolders(project).Keys);
        }

        [Fact]
        public void MultiSoundEventHoldsBothSounds()
        {
            string project = MakeProject();
            string source = TestFiles.NewFolder();
            string[] files = { TestFiles.Wav(source, "a.wav"), TestFiles.Wav(source, "b.wav") };
            string error;
            Assert.True(AudioExporter.Export(files, Options(project, FMODStudioOptions.Mode.MultiSoundEvent), out error), error);

            // Both files go into one event.
            XElement ev = Objects(project, "Event", "Event").Single();
            string[] audioFiles = Objects(project, "AudioFile", "AudioFile").Select(a => (string)a.Element("object").Attribute("id")).ToArray();
            // The event's SingleSound objects must reference exactly the created audio files,
            // compared as sorted ids.
            Assert.Equal(audioFiles.OrderBy(a => a), ev.Descendants("object").Where(o => (string)o.Attribute("class") == "SingleSound")
                .SelectMany(o => o.Elements("relationship").Where(r => (string)r.Attribute("name") == "audioFile").Elements("destination")).Select(d => (string)d).OrderBy(a => a));
        }

        [Theory]
        [InlineData("serializationModel=\"Studio.01.03.01\"", "1.4.0")]
        [InlineData("managedObjectVersionString=\"Studio.1.DeveloperPreview.0\"", "1.2.0")]
        [InlineData("serializationModel=\"Studio.01.10.00\"", "1.10.0")]
        public void ProjectVersionIsReadFromTheRootAttribute(string attribute, string version)
        {
            string project = Path.Combine(TestFiles.NewFolder(), "P.fspro");
            // Only the root element is written, so GetProjectVersion needs nothing but its
            // attribute.
            File.WriteAllText(project, "<objects " + attribute + "/>");
            Assert.Equal(new Version(version), FMODStudioUtils.GetProjectVersion(project));
        }

        [Fact]
        public void AProjectNewerThan20IsReadFromItsMetadata()
        {
            // Write now stamps the newer model on every file of the project.
            model = "Studio.02.01.00";
            try
            {
                // Only the master bank exists, and it must still be found under the newer model.
                Assert.Equal(new[] { "Master" }, FMODStudioUtils.GetBanks(MakeProject()).Keys);
            }
            finally { model = Model; }
        }

        [Fact]
        public void AnEventFileThatCannotBeCreatedFailsTheExport()
        {
            string project = MakeProject();
            // Blocking Metadata/Event makes creating the event file fail.
            TestFiles.MakeUnwritable(Path.Combine(Path.GetDirectoryName(project), "Metadata/Event"));

            string error;
            Assert.False(AudioExporter.Export(new[] { TestFiles.Wav(TestFiles.NewFolder(), "a.wav") },
                         Options(project, FMODStudioOptions.Mode.SingleSoundEvents), out error));
            // The error starts with the message for a file that cannot be created.
            Assert.StartsWith("Unable to create the file '", error);
        }

        [Fact]
        public void ProjectWithoutAMixerReturnIsRefused()
        {
            string error;
            Assert.False(AudioExporter.Export(new[] { TestFiles.Wav(TestFiles.NewFolder(), "a.wav") },
                         Options(MakeProject(withReturn: false), FMODStudioOptions.Mode.SingleSoundEvents), out error));
            // A missing MixerReturn gives this exact message, and Export returns false.
            Assert.Equal("Could not find some of the required project information.", error);
        }
    }
}
