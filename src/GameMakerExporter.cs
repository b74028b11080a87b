/*
 * Registers audio files as sound resources of an existing GameMaker project. Each file is copied
 * into the project's sounds folder, a small .yy description is written next to it, and an entry is
 * inserted into the project file's resources list. The project text is read once, edited in memory
 * for every file and written back only after all files are done. An error or a cancellation
 * partway therefore leaves the project file as it was, though files already copied stay on disk.
 * Progress goes out through AudioExporter's static helpers, and AudioExporter.Cancelled is polled
 * before each file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace syleVel
{
    /// <summary>
    /// Adds the sounds as GMSound resources to an existing GameMaker project (.yyp, GameMaker Studio
    /// 2.3 and later): each file is copied into sounds/name/, described by a name.yy file, and
    /// listed in the project's "resources".
    /// </summary>
    class GameMakerExporter
    {
        public bool Export(string[] fileNames, GameMakerOptions options, out string errorText)
        {
            AudioExporter.OnNewCompletionPercentage(0);

            string projectFile = options.ExportPath;
            // ExportPath must name the .yyp file itself, not its folder.
            if (!File.Exists(projectFile))
            {
                errorText = "Cannot find the GameMaker project file: " + projectFile;
                return false;
            }

            string project;
            try
            {
                project = File.ReadAllText(projectFile);
            }
            catch (Exception)
            {
                errorText = "Cannot read the GameMaker project file: " + projectFile;
                return false;
            }

            // The list is found by text search, with no JSON parsing: it is the first '[' after
            // the first "resources". A project lacking that key, or with no '[' after it, is
            // rejected before anything is copied.
            int resources = project.IndexOf("\"resources\"");
            int listStart = resources < 0 ? -1 : project.IndexOf('[', resources);
            if (listStart < 0)
            {
                errorText = "The file '" + projectFile + "' is not a valid GameMaker project.";
                return false;
            }

            // Sounds go under the folder that holds the .yyp, and the project file name without
            // its extension becomes each sound's parent in its .yy.
            string projectFolder = Path.GetDirectoryName(Path.GetFullPath(projectFile));
            string projectName = Path.GetFileNameWithoutExtension(projectFile);

            AudioExporter.OnNewPerformedTask("Adding the sound files to the GameMaker project...");
            for (int i = 0; i < fileNames.Length; i++)
            {
                if (AudioExporter.Cancelled)
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }

                string fileName = fileNames[i];
                // Every character other than an ASCII letter, digit or underscore becomes an
                // underscore, so "My Sound-1.wav" gives the name My_Sound_1 and the copy
                // My_Sound_1.wav. Two sources that differ only in such characters map to the same
                // folder, and the later one overwrites the earlier.
                string name = Regex.Replace(Path.GetFileNameWithoutExtension(fileName), "[^A-Za-z0-9_]", "_");
                string soundFile = name + Path.GetExtension(fileName);
                string resourcePath = "sounds/" + name + "/" + name + ".yy";

                // The header supplies only the sample rate and frame count for the .yy. An
                // unreadable file stops the export before anything is copied for it.
                AudioFile header = AudioUtils.GetAudioHeader(fileName);
                if (header == null)
                {
                    errorText = "Could not read the audio file: " + fileName;
                    return false;
                }

                try
                {
                    string soundFolder = Path.Combine(Path.Combine(projectFolder, "sounds"), name);
                    Directory.CreateDirectory(soundFolder);
                    // Overwrite is on, so exporting the same sound again replaces the earlier copy
                    // and its .yy file.
                    File.Copy(fileName, Path.Combine(soundFolder, soundFile), true);
                    File.WriteAllText(Path.Combine(soundFolder, name + ".yy"),
                                      BuildSoundResource(name, soundFile, projectName, header));
                }
                catch (Exception)
                {
                    errorText = "Unable to add the file '" + fileName + "' to the project folder '" + projectFolder + "'.";
                    return false;
                }

                // A sound already listed in the project is not added twice.
                if (!project.Contains("\"path\":\"" + resourcePath + "\""))
                {
                    // Each entry is inserted right after the '[', so new entries appear in reverse
                    // input order. listStart stays valid because every insertion lies after it.
                    project = project.Insert(listStart + 1, "\n    {\"id\":{\"name\":\"" + name + "\",\"path\":\"" + resourcePath + "\",},},");
                }

                // The per-file steps fill 0 to 95 percent, leaving the rest for the final write.
                // With 4 files, the second file reports 2 * 95 / 4 = 47.5.
                AudioExporter.OnNewCompletionPercentage((float)(i + 1) * 95 / fileNames.Length);
            }

            try
            {
                File.WriteAllText(projectFile, project);
            }
            catch (Exception)
            {
                errorText = "Could not write the file: " + projectFile;
                return false;
            }

            AudioExporter.OnNewCompletionPercentage(100);
            errorText = "Export successful.";
            return true;
        }

        /// <summary>
        /// Builds the .yy text by string concatenation, keeping trailing commas in objects.
        /// Compression, volume, bitRate, bitDepth and the audio group are fixed values; only the
        /// sample rate, duration, file name, sound name and parent vary.
        /// </summary>
        private static string BuildSoundResource(string name, string soundFile, string projectName, AudioFile header)
        {
            StringBuilder yy = new StringBuilder();
            yy.AppendLine("{");
            yy.AppendLine("  \"compression\": 0,");
            yy.AppendLine("  \"volume\": 1.0,");
            yy.AppendLine("  \"preload\": false,");
            yy.AppendLine("  \"bitRate\": 128,");
            yy.AppendLine("  \"sampleRate\": " + header.SampleRate + ",");
            yy.AppendLine("  \"type\": 0,");
            yy.AppendLine("  \"bitDepth\": 1,");
            yy.AppendLine("  \"audioGroupId\": {");
            yy.AppendLine("    \"name\": \"audiogroup_default\",");
            yy.AppendLine("    \"path\": \"audiogroups/audiogroup_default\",");
            yy.AppendLine("  },");
            yy.AppendLine("  \"soundFile\": \"" + soundFile + "\",");
            // The duration in seconds is frames divided by rate, formatted with the invariant
            // culture so the decimal point does not depend on locale. For example, 66150 frames at
            // 44100 Hz give 1.5.
            yy.AppendLine("  \"duration\": " + ((double)header.Frames / header.SampleRate).ToString(CultureInfo.InvariantCulture) + ",");
            yy.AppendLine("  \"parent\": {");
            yy.AppendLine("    \"name\": \"" + projectName + "\",");
            yy.AppendLine("    \"path\": \"" + projectName + ".yyp\",");
            yy.AppendLine("  },");
            yy.AppendLine("  \"resourceVersion\": \"1.0\",");
            yy.AppendLine("  \"name\": \"" + name + "\",");
            yy.AppendLine("  \"tags\": [],");
            yy.AppendLine("  \"resourceType\": \"GMSound\",");
            yy.AppendLine("}");
            return yy.ToString();
        }
    }
}
