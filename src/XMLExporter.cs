/*
 * Writes a list of audio files to an XML report: a list root with one file element per path,
 * optionally holding file-system details and audio header figures. Export creates the writer from
 * the options and stores the options for WriteFile. After each file it reports progress and checks
 * cancellation through AudioExporter's static members. WriteFile writes into the shared writer and
 * relies on Export having already opened the list element.
 */
using System.IO;
using System.Xml;

namespace syleVel
{
    class XMLExporter
    {
        #region Member Methods

        /// <summary>
        /// Returns false with an error text when the output cannot be opened or the user cancels,
        /// and true otherwise. Progress runs from 0 up to 99 across the files, and 100 is sent only
        /// after the file is closed.
        /// </summary>
        public bool Export(string[] fileNames, XMLOptions options, out string errorText)
        {
            AudioExporter.OnNewCompletionPercentage(0);

            m_options = options;

            try
            {
                // which encoding?
                System.Text.Encoding encoding = null;
                // An encoding value that matches none of these leaves encoding null, in which case
                // XmlTextWriter writes UTF-8 and omits the encoding declaration.
                if (options.Encoding == XMLOptions.EncodingType.ASCII)
                {
                    encoding = System.Text.Encoding.ASCII;
                }
                else if (options.Encoding == XMLOptions.EncodingType.BigEndianUnicode)
                {
                    encoding = System.Text.Encoding.BigEndianUnicode;
                }
                else if (options.Encoding == XMLOptions.EncodingType.Unicode)
                {
                    encoding = System.Text.Encoding.Unicode;
                }
                else if (options.Encoding == XMLOptions.EncodingType.UTF32)
                {
                    encoding = System.Text.Encoding.UTF32;
                }
                else if (options.Encoding == XMLOptions.EncodingType.UTF7)
                {
                    encoding = System.Text.Encoding.UTF7;
                }
                else if (options.Encoding == XMLOptions.EncodingType.UTF8)
                {
                    encoding = System.Text.Encoding.UTF8;
                }

                // This creates or overwrites the file at the export path. A failure here returns
                // before anything is written.
                m_writer = new System.Xml.XmlTextWriter(options.ExportPath, encoding);
            }
            catch
            {
                errorText = "Unable to write the file: \n" +
                            options.ExportPath +
                            "\nMake sure that the file is not read-only, and that you have access rights.";
                return false;
            }

            m_writer.Formatting = System.Xml.Formatting.Indented;
            m_writer.Indentation = options.Indentation;
            
            m_writer.WriteStartDocument();
            
            m_writer.WriteComment(options.Comment);

            m_writer.WriteStartElement("list");

            for (int i = 0; i < fileNames.Length; i++)
            {
                // Write the file in the XML, as a node
                WriteFile(fileNames[i]);

                // Scaled to 99 so that completion is reported only at the end: with 4 files this
                // sends 24.75, 49.5, 74.25 and 99. An empty list skips the loop and produces an
                // empty list element.
                AudioExporter.OnNewCompletionPercentage((i + 1) * 99f / fileNames.Length);

                // Checked after the file is written, so the output keeps every finished file.
                // Closing the list and the document first leaves well-formed XML.
                if (AudioExporter.Cancelled == true)
                {
                    m_writer.WriteEndElement();
                    m_writer.WriteEndDocument();
                    m_writer.Close();
                    errorText = "Export cancelled by the user.";
                    return false;
                }
            }

            m_writer.WriteEndElement();
            m_writer.WriteEndDocument();

            m_writer.Close();

            if (options.RunEditorAfterExport)
            {
                // Opens the exported file with the program associated with its extension. An
                // exception here reaches the caller before 100 is reported.
                System.Diagnostics.Process.Start(options.ExportPath);
            }

            AudioExporter.OnNewCompletionPercentage(100);

            errorText = "Export successful.";

            return true;
        }
        #endregion

        #region Private member methods

        private void WriteFile(string fileName)
        {
            m_writer.WriteStartElement("file");
            m_writer.WriteAttributeString("path", fileName);

            // On an exception the fileInfo or audioInfo element is left open; the catch closes
            // it, so a missing file gets an empty one and the file element still closes below.
            try
            {
                if (m_options.ExportFileInfo)
                {
                    m_writer.WriteStartElement("fileInfo");

                    FileInfo file = new FileInfo(fileName);
                    // fileSize is in bytes. The modification time uses the current culture's long
                    // date and time formats, so its text varies from machine to machine.
                    XmlUtils.WriteElement(ref m_writer, "fileSize", file.Length.ToString());
                    string lastModification = file.LastWriteTime.ToLongDateString() + " " + file.LastWriteTime.ToLongTimeString();
                    XmlUtils.WriteElement(ref m_writer, "lastModification", lastModification);

                    m_writer.WriteEndElement();
                }

                if (m_options.ExportAudioInfo)
                {
                    // The header's figures; a file the header reader cannot read leaves it empty.
                    m_writer.WriteStartElement("audioInfo");

                    AudioFile header = AudioUtils.GetAudioHeader(fileName);
                    if (header != null)
                    {
                        XmlUtils.WriteElement(ref m_writer, "sampleRate", header.SampleRate.ToString());
                        XmlUtils.WriteElement(ref m_writer, "bitDepth", header.BitDepth.ToString());
                        XmlUtils.WriteElement(ref m_writer, "channels", header.Channels.ToString());
                        XmlUtils.WriteElement(ref m_writer, "samples", header.Samples.ToString());
                    }

                    m_writer.WriteEndElement();
                }
            }
            catch
            {
                // An exception inside fileInfo also skips audioInfo for this file.
                m_writer.WriteEndElement();
            }

            m_writer.WriteEndElement();
        }
        #endregion

        #region Member variables

        /// <summary>
        /// Shared between Export and WriteFile, and both fields are replaced on every Export call.
        /// </summary>
        private System.Xml.XmlTextWriter m_writer;
        private XMLOptions m_options = new XMLOptions();
        #endregion

    }
}
