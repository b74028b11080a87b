using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Windows.Forms;

namespace syleVel
{
    /// <summary>
    /// Builds a line-based import script for Audacity: a "# " header line, then one "file" line per
    /// sound, placed one after another on the timeline.
    /// </summary>
    class AudacityExporter
    {
        private AudacityOptions m_options;

        public bool Export(string[] fileNames, AudacityOptions options, out string errorText)
        {
            // reset progress bar.
            AudioExporter.OnNewCompletionPercentage(0);

            // store the export options.
            m_options = options;

            // build a list of lines.
            List<string> lines = new List<string>();

            // add the header.
            lines.Add("# " + options.HeaderText);

            // for each selected audio asset
            float fPosition = options.StartPosition;
            // Order of fileNames is the order on the timeline; an empty array writes only the
            // header line.
            foreach (string fileName in fileNames)
            {
                // if a new window is required..
                if (m_options.ProjectType == AudacityOptions.ProjectMode.OneWindowPerSound)
                {
                    // The "window" line goes before its "file" line, so each sound lands in its
                    // own new window.
                    lines.Add("window");
                }

                // Invariant culture keeps a dot as the decimal separator, so 1.5 seconds is always
                // written "1.5" whatever the user's locale.
                lines.Add("file \"" + fileName + "\" offset " + fPosition.ToString(CultureInfo.InvariantCulture));
                
                // set position of next clip..
                if (options.OffsetType == AudacityOptions.OffsetMode.FromSampleStart)
                {
                    // Start-to-start spacing: with start 0 and offset 2, clips start at 0, 2, 4 no
                    // matter how long they are.
                    fPosition += options.Offset;
                }
                else
                {
                    // get the duration of the file.
                    float fDuration = 0;
                    // The header only has to be read in AfterSampleEnd mode; FromSampleStart never
                    // opens the audio files.
                    try
                    {
                        AudioFile file = AudioUtils.GetAudioHeader(fileName);
                        // Duration in seconds is frames divided by rate: 88200 frames at 44100 Hz
                        // gives 2.0 s.
                        fDuration = (float)file.Frames / (float)file.SampleRate;
                    }
                    catch
                    {
                        // One unreadable file stops the whole export before anything is written,
                        // so no partial script is left.
                        errorText = "Could not read duration of file: " + fileName;
                        return false;
                    }

                    // End-to-start spacing: a 2.0 s clip at 0 with offset 0.5 puts the next clip
                    // at 2.5.
                    fPosition += fDuration + options.Offset;
                }
            }

            // write out the .txt file.
            try
            {
                // WriteAllLines replaces any existing file at ExportPath.
                File.WriteAllLines(m_options.ExportPath, lines.ToArray());
            }
            catch (Exception)
            {
                errorText = "Could not write the file: " + m_options.ExportPath;
                return false;
            }

            // update progress bar.
            AudioExporter.OnNewCompletionPercentage(100);

            // report success.
            errorText = "Export successful.";
            return true;
        }
    }
}
