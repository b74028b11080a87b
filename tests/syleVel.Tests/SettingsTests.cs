/*
 * Round-trips every Options subclass through its XML Write and Read under two cultures, and checks
 * that handlers on AudioExporter's static events can cancel an export and that ExportFinished
 * fires only on success. Each test detaches its handlers in finally blocks so none reaches a later
 * test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xunit;

// The export events are static, so a test's cancel handler must not reach another test's export.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace syleVel.Tests
{
    /// <summary>Jobs 16 and 17: settings written and read back; progress, task, finish and cancel events.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Wraps whatever the options write in a Settings element; Flush pushes the writer's
        /// buffered output into the StringWriter before its text is taken.
        /// </summary>
        private static string Write(Options options)
        {
            StringWriter text = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(text);
            writer.WriteStartElement("Settings");
            options.Write(ref writer);
            writer.WriteEndElement();
            writer.Flush();
            return text.ToString();
        }

        /// <summary>Gives every settable plain property a value other than its default, in the nested settings objects too.</summary>
        private static void SetValues(object target)
        {
            foreach (PropertyInfo p in target.GetType().GetProperties().Where(p => p.CanWrite && p.CanRead))
            {
                Type t = p.PropertyType;
                // Picks a non-default value by type: strings become "v" plus the property name,
                // bools are flipped, enums take their last value, Version becomes 2019.1, float
                // and double 0.5, other primitives 3; any other type yields null.
                object value = t == typeof(string) ? "v" + p.Name
                    : t == typeof(bool) ? (object)!(bool)p.GetValue(target)
                    : t.IsEnum ? Enum.GetValues(t).Cast<object>().Last()
                    : t == typeof(Version) ? new Version(2019, 1)
                    : t == typeof(float) || t == typeof(double) ? Convert.ChangeType(0.5, t)
                    : t.IsPrimitive ? Convert.ChangeType(3, t)
                    : null;
                // With no value chosen, a non-null property whose type is a class in the syleVel
                // namespace is filled in recursively; other types keep their defaults.
                if (value != null)
                    p.SetValue(target, value);
                else if (t.IsClass && t.Namespace == "syleVel" && p.GetValue(target) != null)
                    SetValues(p.GetValue(target));
            }
        }

        [Fact]
        public void EveryOptionsClassReadsBackWhatItWrote()
        {
            Type[] classes = typeof(Options).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Options))).OrderBy(t => t.Name).ToArray();
            // Pins the number of Options subclasses, so adding or removing one fails this test
            // until the count is changed.
            Assert.Equal(13, classes.Length);
            foreach (Type type in classes)
            {
                // Saved where the decimal separator is a comma, loaded where it is a dot.
                Options written = (Options)Activator.CreateInstance(type);
                string xml = null;
                // Values are set and written under de-DE, where 0.5 formats as "0,5", then read
                // and rewritten under en-US, so the string comparison catches any
                // culture-dependent number format.
                TestFiles.InCulture("de-DE", () => { SetValues(written); xml = Write(written); });
                XmlDocument document = new XmlDocument();
                document.LoadXml(xml);

                Options read = (Options)Activator.CreateInstance(type);
                string reread = null;
                // Read is handed the first child of Settings, the element that Write put there.
                TestFiles.InCulture("en-US", () => { read.Read(document.DocumentElement.FirstChild); reread = Write(read); });
                Assert.Equal(xml, reread);
                // Only string and primitive properties declared on the type itself are compared by
                // value; inherited and nested ones are covered by the XML comparison above.
                foreach (PropertyInfo p in type.GetProperties().Where(p => p.CanWrite && p.DeclaringType == type && (p.PropertyType == typeof(string) || p.PropertyType.IsPrimitive)))
                    Assert.True(Equals(p.GetValue(written), p.GetValue(read)), type.Name + "." + p.Name);
            }
        }

        [Fact]
        public void CancelFromATaskHandlerStopsTheExportAndFinishIsRaisedOnSuccessOnly()
        {
            int finished = 0;
            AudioExporter.ExportFinishedEventHandler onFinish = (sender, e) => finished++;
            // Sets Cancel on every task event, so the export must stop before any file lands in
            // Originals/sfx.
            AudioExporter.NewPerformedTaskEventHandler cancel = (sender, e) => e.Cancel = true;
            string project = WwiseTests.MakeProject();
            string wav = TestFiles.Wav(TestFiles.NewFolder(), "a.wav");
            string error;
            AudioExporter.ExportFinished += onFinish;
            try
            {
                AudioExporter.NewPerformedTask += cancel;
                try
                {
                    Assert.False(AudioExporter.Export(new[] { wav }, new WWiseOptions { ExportPath = project, RunEditorAfterExport = false, NewWorkUnitName = "U" }, out error));
                }
                finally { AudioExporter.NewPerformedTask -= cancel; }
                Assert.Equal("Export cancelled by the user.", error);
                Assert.Empty(Directory.GetFiles(Path.Combine(Path.GetDirectoryName(project), "Originals/sfx")));
                Assert.Equal(0, finished);

                // With the cancel handler removed, the same export succeeds and raises
                // ExportFinished exactly once.
                Assert.True(AudioExporter.Export(new[] { wav }, new WWiseOptions { ExportPath = project, RunEditorAfterExport = false, NewWorkUnitName = "U" }, out error), error);
                Assert.Equal(1, finished);
            }
            finally { AudioExporter.ExportFinished -= onFinish; }
        }

        [Fact]
        public void CancelFromAProgressHandlerLeavesAClosedListing()
        {
            string folder = TestFiles.NewFolder();
            string[] files = { TestFiles.Wav(folder, "a.wav"), TestFiles.Wav(folder, "b.wav"), TestFiles.Wav(folder, "c.wav") };
            // Cancels on the first progress report above 50 percent, partway through the three
            // files.
            AudioExporter.NewCompletionPercentageEventHandler cancel = (sender, e) => e.Cancel = e.Percentage > 50;
            XMLOptions options = new XMLOptions { ExportPath = Path.Combine(folder, "list.xml"), RunEditorAfterExport = false };
            string error;
            AudioExporter.NewCompletionPercentage += cancel;
            try
            {
                Assert.False(AudioExporter.Export(files, options, out error));
            }
            finally { AudioExporter.NewCompletionPercentage -= cancel; }
            Assert.Equal("Export cancelled by the user.", error);
            XmlDocument written = new XmlDocument();
            written.Load(options.ExportPath);
            // The listing still loads as XML and holds two entries, so a cancelled export leaves
            // the entries written so far inside a closed root element.
            Assert.Equal(2, written.DocumentElement.ChildNodes.Count);
        }
    }
}
