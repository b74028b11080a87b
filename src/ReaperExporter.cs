/*
 * Adds sound files to a Reaper project, which it handles as a plain list of text lines. Export
 * loads an existing project or starts a minimal one, then inserts a track block before the
 * project's last ">" line for each file. Each block holds one item pointing at the file and is
 * written as ReaperTrack.WriteStart, WriteItem and ReaperTrack.WriteEnd in that order. The three
 * calls share the list and the insertion index by reference, so each inserted line moves the index
 * forward. ReaperUtils checks the project header and reads the copy-imported-media setting from
 * REAPER.ini and the project's RECORD_PATH, which decide whether files are copied into the
 * project's media folder first. ReaperUtils also reads track names from a project.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace syleVel
{
    /// <summary>
    /// Writes the text that opens and closes one track block. The GUID made in the constructor is
    /// used both on the TRACK line and on the TRACKID line.
    /// </summary>
    public class ReaperTrack
    {
        private Guid m_trackID = Guid.Empty;
        private string m_name = "";
        /// <summary>
        /// The constructor always replaces this default with the channel count it is given.
        /// </summary>
        private uint m_channels = 1; // By default, all tracks are created mono

        public ReaperTrack(string name, uint channels)
        {
            m_name = name;
            m_trackID = Guid.NewGuid();
            m_channels = channels;
        }

        /// <summary>
        /// Inserts the track header and settings at pos and leaves pos just after them. The block
        /// stays open, so the item lines and then WriteEnd must follow at the same pos.
        /// </summary>
        public void WriteStart(ref List<string> lines, ref int pos)
        {
            // Write track
            lines.Insert(pos++, "  " + "<TRACK " + m_trackID.ToString("B"));
            // The name is placed between double quotes exactly as given.
            lines.Insert(pos++, "    " + "NAME \"" + m_name + "\"");
            lines.Insert(pos++, "    " + "PEAKCOL 16576");
            lines.Insert(pos++, "    " + "BEAT -1");
            lines.Insert(pos++, "    " + "AUTOMODE 0");
            lines.Insert(pos++, "    " + "VOLPAN 1 0 -1 -1 1");
            lines.Insert(pos++, "    " + "MUTESOLO 0 0 0");
            lines.Insert(pos++, "    " + "IPHASE 0");
            lines.Insert(pos++, "    " + "ISBUS 0 0");
            lines.Insert(pos++, "    " + "BUSCOMP 0 0");
            lines.Insert(pos++, "    " + "SHOWINMIX 1 0.6667 0.5 1 0.5 0 0 0");
            lines.Insert(pos++, "    " + "FREEMODE 0");
            lines.Insert(pos++, "    " + "SEL 0");
            lines.Insert(pos++, "    " + "REC 0 0 0 0 0 0 0");
            lines.Insert(pos++, "    " + "VU 2");
            lines.Insert(pos++, "    " + "TRACKHEIGHT 0 0 0");
            lines.Insert(pos++, "    " + "INQ 0 0 0 0.5 100 0 0 100");
            // The channel count comes from the audio file's header, so a stereo file gives "NCHAN
            // 2".
            lines.Insert(pos++, "    " + "NCHAN " + m_channels.ToString());
            lines.Insert(pos++, "    " + "FX 1");
            lines.Insert(pos++, "    " + "TRACKID " + m_trackID.ToString("B"));
            lines.Insert(pos++, "    " + "PERF 0");
            lines.Insert(pos++, "    " + "MIDIOUT -1");
            lines.Insert(pos++, "    " + "MAINSEND 1 0");
        }

        /// <summary>
        /// Closes the TRACK block opened by WriteStart, at the track's two-space indent.
        /// </summary>
        public void WriteEnd(ref List<string> lines, ref int pos)
        {
            lines.Insert(pos++, "  " + ">");
        }
    }

    /// <summary>
    /// Adds one track per sound to a Reaper project (.RPP), each holding one item that plays the
    /// file from position 0. A missing project file is written anew.
    /// </summary>
    public class ReaperExporter
    {
        /// <summary>
        /// Returns false with a message in errorText on the first failure. All changes stay in
        /// memory until the final write, so an early return leaves the project file unchanged.
        /// Files already copied into the media folder are not removed.
        /// </summary>
        public bool Export(string[] fileNames, ReaperOptions options, out string errorText)
        {
            AudioExporter.OnNewCompletionPercentage(0);
            string projectFile = options.ExportPath;

            List<string> lines;
            // An existing file must start with the Reaper header before it is loaded. Its lines
            // are kept unchanged and new tracks are added to them.
            if (File.Exists(projectFile))
            {
                if (!ReaperUtils.IsValidProject(projectFile, out errorText))
                    return false;
                lines = File.ReadAllLines(projectFile, new UTF8Encoding(false)).ToList();
            }
            else
            {
                // A new project is just the header line and its closing ">", which gives the
                // insertion point below a line to find.
                lines = new List<string> { "<REAPER_PROJECT 0.1 \"5.0\" 0", ">" };
            }

            // Imported media goes into the project's media path when Reaper is set to copy it.
            bool copyMedia;
            // Copying is done only when REAPER.ini can be read, has copyimpmedia set to 1, and the
            // project file already exists. Otherwise mediaPath stays "" and items refer to the
            // source files where they are.
            string mediaPath = "";
            if (ReaperUtils.GetReaperSettings(out copyMedia, out errorText) && copyMedia && File.Exists(projectFile))
            {
                ReaperUtils.GetMediaPath(projectFile, out mediaPath, out errorText);
                // A relative RECORD_PATH is resolved against the project's folder, so
                // "C:\p\song.rpp" with "Media" gives "C:\p\Media".
                if (mediaPath != "" && !Path.IsPathRooted(mediaPath))
                    mediaPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(projectFile)), mediaPath);
            }

            // The new tracks go in before the project's final ">" line.
            int pos = lines.FindLastIndex(l => l.Trim() == ">");
            // When no line is just ">", the tracks are appended at the end of the list.
            if (pos < 0) pos = lines.Count;

            AudioExporter.OnNewPerformedTask("Adding the sound files to the Reaper project...");
            for (int i = 0; i < fileNames.Length; i++)
            {
                // Checked before each file. A cancel here discards every track added so far,
                // because the list has not been saved.
                if (AudioExporter.Cancelled)
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }

                string fileName = fileNames[i];
                // A file whose header cannot be read stops the whole export rather than being
                // skipped.
                AudioFile header = AudioUtils.GetAudioHeader(fileName);
                if (header == null)
                {
                    errorText = "Could not read the audio file: " + fileName;
                    return false;
                }

                string source = fileName;
                // The copy overwrites any file with the same name in the media folder. The item
                // then points at the copy instead of the original.
                if (copyMedia && mediaPath != "")
                {
                    try
                    {
                        Directory.CreateDirectory(mediaPath);
                        source = Path.Combine(mediaPath, Path.GetFileName(fileName));
                        File.Copy(fileName, source, true);
                    }
                    catch (Exception)
                    {
                        errorText = "Unable to copy the file '" + fileName + "' into '" + mediaPath + "'.";
                        return false;
                    }
                }

                string name = Path.GetFileNameWithoutExtension(fileName);
                ReaperTrack track = new ReaperTrack(name, header.Channels);
                track.WriteStart(ref lines, ref pos);
                // Length in seconds is frames divided by sample rate, done in double, so 96000
                // frames at 48000 Hz gives 2 and 66150 at 44100 gives 1.5.
                WriteItem(ref lines, ref pos, name, source, (double)header.Frames / header.SampleRate);
                track.WriteEnd(ref lines, ref pos);

                // The files share 95% of the progress bar. With 4 files it reports 23.75, 47.5,
                // 71.25 and 95, and the final 5% is reached after the save.
                AudioExporter.OnNewCompletionPercentage((float)(i + 1) * 95 / fileNames.Length);
            }

            try
            {
                // Rewrites the whole project file as UTF-8 without a byte-order mark.
                File.WriteAllLines(projectFile, lines.ToArray(), new UTF8Encoding(false));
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
        /// Inserts one ITEM block at pos, inside the track opened by WriteStart. The item starts at
        /// position 0 and has a SOURCE block that points at the file.
        /// </summary>
        private static void WriteItem(ref List<string> lines, ref int pos, string name, string source, double length)
        {
            string ext = Path.GetExtension(source).ToLower();
            // The extension is lowercased first, so ".MP3" maps to MP3, ".ogg" to VORBIS and
            // ".flac" to FLAC. Any other extension, including ".wav", gives WAVE.
            string type = ext == ".mp3" ? "MP3" : ext == ".ogg" ? "VORBIS" : ext == ".flac" ? "FLAC" : "WAVE";

            lines.Insert(pos++, "    " + "<ITEM");
            lines.Insert(pos++, "      " + "POSITION 0");
            // Invariant culture always writes a "." decimal separator, for example "1.5", whatever
            // the machine's regional settings.
            lines.Insert(pos++, "      " + "LENGTH " + length.ToString(System.Globalization.CultureInfo.InvariantCulture));
            lines.Insert(pos++, "      " + "NAME \"" + name + "\"");
            lines.Insert(pos++, "      " + "IGUID " + Guid.NewGuid().ToString("B"));
            lines.Insert(pos++, "      " + "<SOURCE " + type);
            lines.Insert(pos++, "        " + "FILE \"" + source + "\"");
            lines.Insert(pos++, "      " + ">");
            lines.Insert(pos++, "    " + ">");
        }

        /// <summary>
        /// The track's name, or "Track N" when it has none, as Reaper shows an unnamed track.
        /// </summary>
        public static string GetFriendlyTrackName(string name, uint trackNumber)
        {
            return name == "" ? "Track " + trackNumber.ToString() : name;
        }
    }

    /// <summary> 
    /// This class provides utility functions to validate Reaper projects, to get the tracks and media path from a Reaper project and to get the Reaper settings
    /// </summary>
    public static class ReaperUtils
    {
        /// <summary>
        /// Checks if a file is a Reaper project.
        /// </summary>
        /// <param name="projectFile">File to check.</param>
        /// <param name="errorText">If the test fails, error text will contain a usable error message.</param>
        public static bool IsValidProject(string projectFile, out string errorText)
        {
            // Only the first line is checked. A file whose first line starts with
            // "<REAPER_PROJECT" passes whatever follows it.
            if (!File.Exists(projectFile))
            {
                errorText = "Cannot find the project file. Please make that it was not renamed, moved or deleted and that you have access rights";
                return false;
            }

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(projectFile, Encoding.UTF8);
            }
            catch
            {
                errorText = "Cannot open the project file. Please make sure that you have access rights.";
                return false;
            }

            string firstLine = sr.ReadLine();
            sr.Close();

            // An empty file gives a null first line and is rejected the same way as a wrong
            // header.
            if (firstLine == null || !firstLine.StartsWith("<REAPER_PROJECT"))
            {
                errorText = "Cannot find the Reaper header in the project file. Please make sure this file is a Reaper project.";
                return false;
            }

            errorText = "";
            return true;
        }

        /// <summary>
        /// Retrieves track names contained in a Reaper project.
        /// </summary>
        /// <param name="projectFile">Source project file.</param>
        /// <param name="errorText">If the return value is null, this will contain a usable error message.</param>
        /// <exception cref="IOException">Can throw several exceptions if file access fails.</exception>
        public static List<string> GetTrackNames(string projectFile, out string errorText)
        {
            if (!IsValidProject(projectFile, out errorText))
            {
                return null;
            }

            //
            // Since track names is the only thing we're interested in, we don't do a full parsing and just check
            //  for <TRACK labels, and read the following lines to find the name. The name is the line right after <TRACK.
            List<string> trackNames = new List<string>();
            // Each line containing "<TRACK" counts as one track, and its number is its position
            // among those lines, starting at 1.
            StreamReader sr = new StreamReader(projectFile, Encoding.UTF8);
            string line = "";
            uint trackNumber = 0;
            while ((line = sr.ReadLine()) != null)
            {
                if (line.Contains("<TRACK"))
                {
                    trackNumber++;

                    // Assumes that the next line is the NAME line. After trimming, "NAME" (4
                    // characters) is removed, then spaces and quotes, so NAME "Drums" gives Drums.
                    // NAME "" gives an empty name, which becomes, for example, "Track 3".
                    string trackName = sr.ReadLine().Trim();
                    trackName = trackName.Remove(0, 4);
                    trackName = trackName.Trim(new char[] { ' ', '"' });
                    trackName = ReaperExporter.GetFriendlyTrackName(trackName, trackNumber);
                    trackNames.Add(trackName);
                }
            }
            sr.Close();
            errorText = "";
            return trackNames;
        }

        /// <summary>
        /// Returns false only when REAPER.ini cannot be read. A missing copyimpmedia key still
        /// returns true, with copyImportedMedia set to false.
        /// </summary>
        public static bool GetReaperSettings(out bool copyImportedMedia, out string errorText)
        {
            // Get path to Reaper.ini
            string reaperIniPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\REAPER\\REAPER.ini";

            // Open and read the .ini
            copyImportedMedia = false;
            string[] reaperIniContents = null;
            try
            {
                // The file is REAPER.ini in the REAPER folder under the user's roaming application
                // data folder.
                reaperIniContents = File.ReadAllLines(reaperIniPath);
            }
            catch
            {
                errorText = "Could not read Reaper settings file.";
                return false;
            }

            for (int i = 0; i < reaperIniContents.Count(); i++)
            {
                string line = reaperIniContents[i];
                // Only the first matching line counts. The flag is set only when the text after
                // "=" is exactly "1" once trimmed, so "copyimpmedia=0" or any other value leaves
                // it false.
                if (line.StartsWith("copyimpmedia"))
                {
                    if (line.Split('=')[1].Trim() == "1")
                    {
                        copyImportedMedia = true;
                    }
                    break;
                }
            }

            errorText = "";
            return true;
        }

        /// <summary>
        /// Returns true whenever the project is valid, even when it has no RECORD_PATH line. In
        /// that case mediaPath stays "", and Export then skips copying.
        /// </summary>
        public static bool GetMediaPath(string projectFile, out string mediaPath, out string errorText)
        {
            errorText = "";
            mediaPath = "";

            if (!ReaperUtils.IsValidProject(projectFile, out errorText))
            {
                return false;
            }

            StreamReader sr = new StreamReader(projectFile, Encoding.UTF8);
            string line = "";
            while ((line = sr.ReadLine()) != null)
            {
                if (line.Contains("RECORD_PATH"))
                {
                    // After trimming, the 11 characters of "RECORD_PATH" are removed, then spaces
                    // and quotes, so RECORD_PATH "Media" gives Media. Only the first line
                    // containing the key is used.
                    mediaPath = line.Trim().Remove(0, 11);
                    mediaPath = mediaPath.Trim(new char[] { ' ', '"' });
                    break;
                }
            }
            sr.Close();
            return true;
        }
    }
}
