/*
 * Tests Export into Unity and Cocos Creator project layouts. The Unity tests check the copied
 * files, their .meta settings and the generated loading script, and that an export path outside an
 * Assets folder is refused. The Cocos tests build a minimal project with MakeCocosProject, export
 * into it, then read the JSON meta and scene files through the XML view from
 * JsonReaderWriterFactory. They check the added node and audio source entries and the matching
 * copy in the library imports folder. CocosUtils project and scene recognition is checked on the
 * same project, then on one whose project.json names another engine.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace syleVel.Tests
{
    /// <summary>Jobs 7, 8 and the Cocos part of 19: Unity and Cocos Creator projects.</summary>
    public class EngineTests
    {
        /// <summary>
        /// Each case pairs a script type with the load call expected for each file, formatted with
        /// the file name without extension.
        /// </summary>
        [Theory]
        [InlineData(UnityOptions.ScriptType.CSharp, "Resources.Load<AudioClip>(\"{0}\")")]
        [InlineData(UnityOptions.ScriptType.JavaScript, "Resources.Load(\"{0}\")")]
        public void UnityCopiesTheFilesWithMetaFilesAndAPlayerScript(UnityOptions.ScriptType type, string load)
        {
            string root = TestFiles.NewFolder(), source = TestFiles.NewFolder();
            // The project is only a Game/Assets path. The folders are made with '/', while
            // ExportPath below uses backslashes.
            Directory.CreateDirectory(Path.Combine(root, "Game/Assets/Sounds"));
            string[] files = { TestFiles.Wav(source, "hit.wav"), TestFiles.Wav(source, "miss.wav") };
            UnityOptions options = new UnityOptions { ExportPath = root + "\\Game\\Assets\\Sounds", RunEditorAfterExport = false,
                WriteScript = true, TypeOfScript = type, ScriptPath = Path.Combine(root, "Game/Assets/Player.cs"),
                LoadingType = UnityOptions.LoadType.StreamFromDisc, LoadInBackground = true };
            string error;
            Assert.True(AudioExporter.Export(files, options, out error), error);

            // The files land in a Resources subfolder of the export path, where Unity's
            // Resources.Load finds them.
            string resources = Path.Combine(root, "Game/Assets/Sounds/Resources");
            Assert.True(File.Exists(Path.Combine(resources, "hit.wav")));
            string[] meta = File.ReadAllLines(Path.Combine(resources, "miss.wav.meta"));
            // The meta holds the numeric value of the load type at four-space indent, and the
            // background flag as 1.
            Assert.Contains("    loadType: " + (uint)UnityOptions.LoadType.StreamFromDisc, meta);
            Assert.Contains("  loadInBackground: 1", meta);
            string script = File.ReadAllText(options.ScriptPath);
            // The script names each clip by its file name without extension.
            Assert.Contains(string.Format(load, "hit"), script);
            Assert.Contains(string.Format(load, "miss"), script);
        }

        [Fact]
        public void UnityRefusesAPathOutsideAssets()
        {
            string error;
            // The folder path has no Assets component, so Export must fail and name 'Assets' in
            // its error.
            Assert.False(AudioExporter.Export(new[] { TestFiles.Wav(TestFiles.NewFolder(), "a.wav") },
                new UnityOptions { ExportPath = TestFiles.NewFolder() + "\\Sounds\\", RunEditorAfterExport = false }, out error));
            Assert.Contains("'Assets'", error);
        }

        /// <summary>
        /// The scene's uuid. Its first two characters name the library/imports subfolder.
        /// </summary>
        private const string SceneGuid = "0fb5b4ab-8c11-4d6e-9c4b-5b2f4b43e7f1";

        /// <summary>The smallest Cocos Creator project with one scene, assets/main.fire, that has one node.</summary>
        public static string MakeCocosProject()
        {
            string project = TestFiles.NewFolder();
            Directory.CreateDirectory(Path.Combine(project, "assets"));
            Directory.CreateDirectory(Path.Combine(project, "library/imports/" + SceneGuid.Substring(0, 2)));
            // The engine value is what IsValidProject is later shown to accept.
            File.WriteAllLines(Path.Combine(project, "project.json"), new[] { "{", "  \"engine\": \"cocos-creator-js\",", "  \"packages\": \"packages\"", "}" });
            // Ties the scene uuid to main.fire. The export is then expected to mirror the scene
            // into library/imports/<first two chars>/<uuid>.json.
            File.WriteAllLines(Path.Combine(project, "library/uuid-to-mtime.json"), new[] { "{", "  \"" + SceneGuid + "\": {",
                "    \"asset\": 1500000000000,", "    \"meta\": 1500000000001,", "    \"relativePath\": \"main.fire\"", "  }", "}" });
            // A three-entry array in which __id__ values are indexes: 0 is the SceneAsset pointing
            // at 1, 1 is the Scene with child 2, and 2 is the Canvas node whose parent is 1.
            File.WriteAllLines(Path.Combine(project, "assets/main.fire"), new[] { "[", "  {", "    \"__type__\": \"cc.SceneAsset\",",
                "    \"scene\": {", "      \"__id__\": 1", "    }", "  },", "  {", "    \"__type__\": \"cc.Scene\",", "    \"_children\": [",
                "      {", "        \"__id__\": 2", "      }", "    ]", "  },", "  {", "    \"__type__\": \"cc.Node\",", "    \"_name\": \"Canvas\",",
                "    \"_parent\": {", "      \"__id__\": 1", "    }", "  }", "]" });
            return project;
        }

        private static XElement[] Json(string file)
        {
            // JSON is mapped to XML: array items and object properties become child elements, so
            // Elements() gives the top-level items or keys. Max quotas keep large scenes within
            // reader limits.
            using (XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(File.ReadAllBytes(file), XmlDictionaryReaderQuotas.Max))
                return XElement.Load(reader).Elements().ToArray();
        }

        private static CocosOptions Options(string project, CocosOptions.Objects objects)
        {
            // ResourcesFolder is relative and uses the platform separator. SceneFile starts with a
            // backslash and uses backslashes throughout.
            return new CocosOptions { ExportPath = project, RunEditorAfterExport = false, ResourcesFolder = "assets" + Path.DirectorySeparatorChar + "sounds",
                SceneFile = "\\assets\\main.fire", ObjectsCreated = objects };
        }

        [Fact]
        public void CocosAddsANodeAndAnAudioSourcePerFileToTheScene()
        {
            string project = MakeCocosProject();
            // Two files of one name from two folders, written where the decimal separator is a comma.
            string[] files = { TestFiles.Wav(TestFiles.NewFolder(), "a.wav"), TestFiles.Wav(TestFiles.NewFolder(), "a.wav") };
            CocosOptions options = Options(project, CocosOptions.Objects.OneNodePerAudioAsset);
            options.Volume = 0.5f;
            string error = null;
            // Under de-DE the decimal separator is a comma, yet the volume must still be written
            // as 0.5.
            TestFiles.InCulture("de-DE", () => Assert.True(AudioExporter.Export(files, options, out error), error));

            string sounds = Path.Combine(project, "assets/sounds");
            // The second a.wav is stored as a_2.wav, and each meta's uuid is read in file order.
            string[] uuids = new[] { "a.wav", "a_2.wav" }.Select(f => (string)Json(Path.Combine(sounds, f + ".meta")).Single(e => e.Name == "uuid")).ToArray();
            XElement[] scene = Json(Path.Combine(project, "assets/main.fire"));
            // Three original entries plus a node and an audio source for each file give seven.
            Assert.Equal(7, scene.Length);
            // The new nodes 3 and 5 are added after Canvas as children of the Scene.
            Assert.Equal(new[] { "2", "3", "5" }, scene[1].Element("_children").Elements().Select(c => (string)c.Element("__id__")));
            // Both nodes are named after the source's base name, not the renamed copy.
            Assert.Equal(new[] { "a", "a" }, new[] { scene[3], scene[5] }.Select(n => (string)n.Element("_name")));
            Assert.Equal(uuids, new[] { scene[4], scene[6] }.Select(s => (string)s.Element("_clip").Element("__uuid__")));
            Assert.Equal("0.5", (string)scene[4].Element("_volume"));
            // Each audio source points back at the node just before it.
            Assert.Equal(new[] { "3", "5" }, new[] { scene[4], scene[6] }.Select(s => (string)s.Element("node").Element("__id__")));
            // The library import copy must equal the edited scene text.
            Assert.Equal(File.ReadAllText(Path.Combine(project, "assets/main.fire")),
                         File.ReadAllText(Path.Combine(project, "library/imports/" + SceneGuid.Substring(0, 2) + "/" + SceneGuid + ".json")));
        }

        [Fact]
        public void CocosAudioAssetsOnlyLeavesTheSceneAlone()
        {
            string project = MakeCocosProject();
            // The scene text is captured before export to show it is unchanged after.
            string scene = File.ReadAllText(Path.Combine(project, "assets/main.fire"));
            string error;
            Assert.True(AudioExporter.Export(new[] { TestFiles.Wav(TestFiles.NewFolder(), "a.wav") },
                        Options(project, CocosOptions.Objects.AudioAssetsOnly), out error), error);

            Assert.True(File.Exists(Path.Combine(project, "assets/sounds/a.wav.meta")));
            // The new sounds folder gets its own .meta as well.
            Assert.True(File.Exists(Path.Combine(project, "assets/sounds.meta")));
            Assert.Equal(scene, File.ReadAllText(Path.Combine(project, "assets/main.fire")));
        }

        [Fact]
        public void CocosUtilsRecogniseTheProjectAndItsScenes()
        {
            string project = MakeCocosProject();
            string error;
            Assert.True(CocosUtils.IsValidProject(project, out error), error);
            // GetFullPath evens out the mixed separators before comparing.
            Assert.Equal(new[] { Path.Combine(project, "assets/main.fire") }, CocosUtils.GetSceneFiles(project).Select(Path.GetFullPath));
            Assert.True(CocosUtils.IsValidSceneFile(Path.Combine(project, "assets/main.fire")));

            // Rewrites project.json to name another engine, which must make the project invalid.
            File.WriteAllLines(Path.Combine(project, "project.json"), new[] { "{", "  \"engine\": \"unity\",", "}" });
            Assert.False(CocosUtils.IsValidProject(project, out error));
            // project.json is JSON but not a scene, and must be rejected.
            Assert.False(CocosUtils.IsValidSceneFile(Path.Combine(project, "project.json")));
        }
    }
}
