/*
 * Writes a list of audio files as rows of an Excel XML spreadsheet, split across worksheets of
 * options.SamplesPerSheet rows each. Export(string[], ...) drives the whole run: it opens the
 * writer on options.ExportPath, defines two styles, then for each sheet writes a header row
 * through ExportHeader and one row per file through the per-file Export overload, both of which
 * emit cells through ExportCell. One XmlTextWriter is passed by ref through every helper, so each
 * helper must close every element it opens to keep the nesting right. Progress and task text go
 * out through AudioExporter, and AudioExporter.Cancelled is polled before and after each sheet
 * through IsCancelled.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Drawing;

namespace syleVel
{
    class ExcelExporter
    {
        /// <summary>
        /// Returns true with "Export successful." on success, and false with a message on an open
        /// failure or a cancel; every return path sets errorText.
        /// </summary>
        public bool Export(string[] fileNames, ExcelOptions options, out string errorText)
        {
            // Report export progress
            AudioExporter.OnNewCompletionPercentage(0);

            // Declared outside the try so that the writer created inside it is still usable after
            // the catch block.
            XmlTextWriter writer = null;
            try
            {
                // Start a new Excel file
                writer = new XmlTextWriter(options.ExportPath, Encoding.UTF8);
            }
            catch
            {
                // Any exception from opening the path, such as a locked or read-only file or
                // missing access rights, lands here. Nothing has been written yet, so returning is
                // enough.
                errorText = "Unable to write the file: \n" + options.ExportPath + "\n" +
                            "Make sure that the file is not already open, that it is not read-only, and that you have access rights.";
                return false;
            }

            writer.Formatting = Formatting.Indented;
            writer.Indentation = 4;

            // Write the document header
            writer.WriteStartDocument();
            // The mso-application processing instruction is written raw, right after the XML
            // declaration. It marks the file as an Excel spreadsheet, so Windows opens it in Excel
            // instead of treating it as plain XML.
            writer.WriteRaw("\n<?mso-application progid=\"Excel.Sheet\"?>");
            // Root element. It is closed at the end by the Workbook WriteEndElement, or by
            // IsCancelled when the user cancels.
            writer.WriteStartElement("ss:Workbook");
            writer.WriteAttributeString("xmlns:ss", "urn:schemas-microsoft-com:office:spreadsheet");


            // Write the Styles section
            writer.WriteStartElement("ss:Styles");
            // Defines "Header" (light gray, bold, centered) and "Cell" (white, left aligned).
            // ExportCell refers to these IDs by name, so renaming one here means renaming it at
            // every call.
            ExportStyleDefinition(ref writer, "Header", Color.LightGray, true, false, "Center");
            ExportStyleDefinition(ref writer, "Cell", Color.White, false, false, "Left");
            writer.WriteEndElement();

            // Write each of the workbook sheets
            uint numberOfWorksheets = (uint)Math.Ceiling(fileNames.Length / (float)options.SamplesPerSheet);

            // The sheet count is the ceiling of files over SamplesPerSheet. For example, 65 files
            // at 30 per sheet gives 2.17, rounded up to 3. The float division matters, because
            // integer division would drop the partial last sheet.
            for (int i = 0; i < numberOfWorksheets; ++i)
            {
                AudioExporter.OnNewPerformedTask("Writing worksheet #" + (i + 1) + "...");

                // Report cancellation
                if(IsCancelled(ref writer))
                {
                    // IsCancelled has already ended the document and closed the writer, so
                    // returning here leaves a partial file on disk.
                    errorText = "Export cancelled by the user.";
                    return false;
                }

                writer.WriteStartElement("ss:Worksheet");

                // File index range for each worksheet
                uint fileIndexFrom = (uint)(((uint)i * (uint)options.SamplesPerSheet) + ((uint)1));
                // The range is 1-based because it feeds the sheet name. With 30 per sheet, i = 1
                // covers 31 to 60. The last sheet is cut to the file count, so 65 files give 61 to
                // 65 on the third sheet.
                uint fileIndexTo = fileIndexFrom + options.SamplesPerSheet - 1;

                // Last sheet exception (not filled)
                if (i == numberOfWorksheets - 1)
                    fileIndexTo = (uint)fileNames.Length;

                // This gives names such as "samples 31 - 60", which Excel shows as the tab label.
                string worksheetName = "samples " + fileIndexFrom + " - " + fileIndexTo;

                // Write the Name of the worksheet based on the file names indexes that it contains
                writer.WriteAttributeString("ss:Name", worksheetName);
                writer.WriteStartElement("ss:Table");

                // Header row
                ExportHeader(ref writer, ref options);

                // Write the files contained in this worksheet
                uint filesInSheet = fileIndexTo - fileIndexFrom + 1;

                // filesInSheet is 30 for a full sheet and 5 for the last sheet of 65 files.
                for (uint j = 0; j < filesInSheet; ++j)
                {
                    writer.WriteStartElement("ss:Row");
                    // The 1-based range is converted back to array indices, so the sheet covering
                    // 31 to 60 reads fileNames[30] through fileNames[59].
                    Export(ref writer, ref options, fileNames[((int)fileIndexFrom - (int)1) + (int)j]);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement(); // Table
                // After this sheet closes, progress is reported as i * 100 / count, the share of
                // sheets done before this one. For three sheets that gives 0, 33.3 and 66.7; 100
                // is sent only after the document is finished.
                writer.WriteEndElement(); // Worksheet

                // Report export progress
                AudioExporter.OnNewCompletionPercentage(i * 100.0f / (float)numberOfWorksheets);

                // Report cancellation
                if (IsCancelled(ref writer))
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }
            }

            // Closes the Workbook element opened before the styles. WriteEndDocument then closes
            // anything still left open.
            writer.WriteEndElement(); // Workbook
            writer.WriteEndDocument();

            // Close the stream
            writer.Close();

            // Launch the Excel file if enabled
            if (options.RunEditorAfterExport)
                Process.Start(options.ExportPath);

            // Report export completion
            AudioExporter.OnNewCompletionPercentage(100f);

            errorText = "Export successful.";
            return true;
        }

        /// <summary>
        /// When AudioExporter.Cancelled is set, this ends the innermost open element and the
        /// document and closes the writer, swallowing any write error. The result is the flag read
        /// after that cleanup, so once it returns true the caller must not touch the writer again.
        /// </summary>
        private bool IsCancelled(ref XmlTextWriter writer)
        {
            if (AudioExporter.Cancelled)
            {
                try
                {
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();
                }
                catch { }
            }

            return AudioExporter.Cancelled;
        }

        /// <summary>
        /// Writes one row's cells. Their order must match ExportHeader. If reading the file info
        /// fails, its two cells are left empty so later cells stay under their headers.
        /// </summary>
        public void Export(ref XmlTextWriter writer, ref ExcelOptions options, string fileName)
        {
            // Mandatory
            ExportCell(ref writer, "Cell", fileName);

            // File info adds two cells, the size in bytes and the last write time.
            if (options.ExportFileInfo)
            {
                try
                {

                    FileInfo file = new FileInfo(fileName);

                    // The last write time is local, and the long date and long time follow the
                    // current culture's format.
                    string timeStamp = file.LastWriteTime.ToLongDateString() + " " + file.LastWriteTime.ToLongTimeString();

                    // Length is cast to uint so that ExportCell writes it as a Number cell.
                    ExportCell(ref writer, "Cell", (uint)file.Length);
                    ExportCell(ref writer, "Cell", timeStamp);
                }
                catch
                {
                    ExportCell(ref writer, "Cell", "");
                    ExportCell(ref writer, "Cell", "");
                }
            }

            if (options.ExportAudioInfo)
            {
                bool MonoConverted;
                AudioFile audioFile = AudioUtils.GetAudioData(fileName, null, out MonoConverted);
                // A file that cannot be read leaves its audio cells empty, as the file info does.
                if (audioFile == null)
                {
                    // Writes five empty cells, one per audio header column, so the row keeps the
                    // same column count as ExportHeader.
                    for (int i = 0; i < 5; i++)
                        ExportCell(ref writer, "Cell", "");
                    return;
                }

                // The order must match ExportHeader: sample rate, bit depth, channels, size in
                // bytes, samples.
                ExportCell(ref writer, "Cell", audioFile.SampleRate);
                ExportCell(ref writer, "Cell", (uint)audioFile.BitDepth);
                ExportCell(ref writer, "Cell", (uint)audioFile.Channels);
                // Bytes per sample times channels times frames. For example, 16-bit stereo with
                // 1000 frames gives 16 / 8 * 2 * 1000 = 4000. The division by 8 is integer
                // division done first, so a 12-bit depth counts as 1 byte.
                ExportCell(ref writer, "Cell", (uint)(audioFile.BitDepth / 8 * audioFile.Channels * audioFile.Frames));
                ExportCell(ref writer, "Cell", audioFile.Samples);
            }
        }

        /// <summary>
        /// Column widths 500, 100 and 140 go to the first three columns whatever the flags are.
        /// When file info is off, the 100 and 140 widths fall on Sample Rate and Bit Depth. The
        /// header labels follow the same two flags as Export, so headers and rows have the same
        /// column count.
        /// </summary>
        public void ExportHeader(ref XmlTextWriter writer, ref ExcelOptions options)
        {
            ExportColumnDefinition(ref writer, 500);
            ExportColumnDefinition(ref writer, 100);
            ExportColumnDefinition(ref writer, 140);

            writer.WriteStartElement("ss:Row");
            ExportCell(ref writer, "Header", "File");

            if (options.ExportFileInfo)
            {
                ExportCell(ref writer, "Header", "File Size");
                ExportCell(ref writer, "Header", "Last Modification");
            }

            if (options.ExportAudioInfo)
            {
                ExportCell(ref writer, "Header", "Sample Rate");
                ExportCell(ref writer, "Header", "Bit Depth");
                ExportCell(ref writer, "Header", "Channels");
                ExportCell(ref writer, "Header", "Size in Bytes");
                ExportCell(ref writer, "Header", "Samples");
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one ss:Style with the given ID. It holds the bold and italic flags, horizontal
        /// alignment with vertical centering and wrapping, a continuous weight-1 border on each of
        /// the four sides, and a solid background.
        /// </summary>
        private void ExportStyleDefinition(ref XmlTextWriter writer, string name, Color color, bool bBold, bool bItalic, string justify)
        {
            writer.WriteStartElement("ss:Style");
            writer.WriteAttributeString("ss:ID", name);

            // Define seetings
            // Font
            writer.WriteStartElement("ss:Font");
            // Convert.ToUInt16 turns true into 1 and false into 0, the form the ss:Bold and
            // ss:Italic attributes take.
            writer.WriteAttributeString("ss:Bold", Convert.ToUInt16(bBold).ToString());
            writer.WriteAttributeString("ss:Italic", Convert.ToUInt16(bItalic).ToString());
            writer.WriteEndElement();

            // Text alignment
            writer.WriteStartElement("ss:Alignment");
            writer.WriteAttributeString("ss:Horizontal", justify);
            writer.WriteAttributeString("ss:Vertical", "Center");
            writer.WriteAttributeString("ss:WrapText", "1");
            writer.WriteEndElement();

            // Borders
            // See https://docs.microsoft.com/en-us/office/vba/api/excel.xlborderweight
            writer.WriteStartElement("ss:Borders");

            string[] borders = { "Bottom", "Left", "Right", "Top" };

            for (int i = 0; i < borders.Length; ++i)
            {
                writer.WriteStartElement("ss:Border");
                writer.WriteAttributeString("ss:Position", borders[i]);
                writer.WriteAttributeString("ss:LineStyle", "Continuous");
                writer.WriteAttributeString("ss:Weight", "1");
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            // Background color
            writer.WriteStartElement("ss:Interior");
            // The color becomes lowercase "#rrggbb". LightGray (211, 211, 211) gives "#d3d3d3" and
            // White gives "#ffffff".
            writer.WriteAttributeString("ss:Color", string.Format("#{0:x2}{1:x2}{2:x2}", color.R, color.G, color.B));
            writer.WriteAttributeString("ss:Pattern", "Solid");
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Emits an ss:Column with a width. Columns take their widths in the order they are
        /// written, starting from the first column.
        /// </summary>
        private void ExportColumnDefinition(ref XmlTextWriter writer, int size)
        {
            writer.WriteStartElement("ss:Column");
            writer.WriteAttributeString("ss:Width", size.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a row holding a single "Cell"-styled cell.
        /// </summary>
        private void ExportRow(ref XmlTextWriter writer, string text)
        {
            writer.WriteStartElement("ss:Row");
            ExportCell(ref writer, "Cell", text);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one cell with a style ID from ExportStyleDefinition and a Data element whose type
        /// follows the runtime type of obj.
        /// </summary>
        private void ExportCell(ref XmlTextWriter writer, string style, object obj)
        {
            writer.WriteStartElement("ss:Cell");
            writer.WriteAttributeString("ss:StyleID", style);

            writer.WriteStartElement("ss:Data");

            // The type is matched by its short name. Only a string is written as a String cell,
            // escaped by WriteString.
            if(obj.GetType().Name == "String")
            {
                writer.WriteAttributeString("ss:Type", "String");
                writer.WriteString((String)obj);
            }
            else
            {
                writer.WriteAttributeString("ss:Type", "Number");

                // Numbers are written raw. UInt32 and UInt16 are written as integers. Any other
                // value is unboxed as Single and written with three decimals in the invariant
                // culture, so 44100f becomes "44100.000" whatever the locale. Callers therefore
                // pass only these four types; any other boxed type throws InvalidCastException.
                if(obj.GetType().Name == "UInt32")
                    writer.WriteRaw(((UInt32)obj).ToString());
                else if (obj.GetType().Name == "UInt16")
                    writer.WriteRaw(((UInt16)obj).ToString());
                else
                    writer.WriteRaw(((Single)obj).ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
            }

            // Closes ss:Data, then ss:Cell.
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
