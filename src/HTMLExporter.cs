/*
 * Builds a static HTML catalogue of audio files. It writes an index page that links each page and
 * shows that page's first and last file name, then writes one page for each SamplesPerPage files.
 * Each page lays its files out in rows of ColumnsPerPage cells. Each cell holds a waveform JPEG,
 * the file name (optionally as a download link), wave and file info, and an HTML5 audio player.
 * AudioExporter's static members receive progress and task text, and its Cancelled flag is polled
 * between steps. Bad option values throw, while I/O failures and cancellation return false with
 * errorText set. EnsureUniqueFileName names both the copied audio and the images.
 */
using System;
using System.IO;
using System.Drawing;
using cylerel;
using cylerel.Controls;
using System.Diagnostics;

namespace syleVel {
	internal class HTMLExporter {
		// ------------------------------------------------------

		public bool Export(string[] fileNames, HTMLOptions options, out string errorText) {
			// Option ranges are enforced by throwing, unlike the I/O problems below, which are
			// reported through errorText and a false return.
			if (options.ColumnsPerPage < 1 || options.ColumnsPerPage > 10) {
				throw new Exception("Invalid number of columns per page!");
			}
			if (options.SamplesPerPage < 1 || options.SamplesPerPage > 500) {
				throw new Exception("Invalid number of samples per page!");
			}
			// A null path passes this test but then fails the Directory.Exists check below, which
			// returns false for null.
			if (options.ExportPath == "") {
                throw new Exception("Must specify an export path!");
			}


			// ------------------------------------------------------

			AudioExporter.OnNewCompletionPercentage(0);
			// Cancellation is checked here before any folder or file is touched.
			if (AudioExporter.Cancelled)
			{
				errorText = "Export cancelled by the user.";
				return false;
			}
			if (!Directory.Exists(options.ExportPath)) {
				errorText = "The path: " + options.ExportPath + " does not exist.";
				return false;
			}

			// The images folder is never emptied, so a repeated export finds the old JPEGs and
			// EnsureUniqueFileName gives the new ones suffixes such as _2.
			string imagesFolder = options.ExportPath + "/Images/";
			if (!Directory.Exists(imagesFolder)) {
				try {
					Directory.CreateDirectory(imagesFolder);
				} catch {
					errorText = "Unable to create the directory: " + imagesFolder;
					return false;
				}
			}

			string audioFolder = options.ExportPath + "/Audio/";
			if (options.CopyFilesLocally) {
				if (!Directory.Exists(audioFolder)) {
					try {
						Directory.CreateDirectory(audioFolder);
					} catch {
						errorText = "Unable to create the directory: " + audioFolder;
						return false;
					}
				} else {
					// The old copies are removed so that this export's copies keep their plain
					// names instead of gaining _2 suffixes. Only files directly in the folder are
					// deleted. A failure part way through leaves some of them already gone.
					AudioExporter.OnNewPerformedTask("Deleting contents of previous local waves folder...");
					if (AudioExporter.Cancelled)
					{
						errorText = "Export cancelled by the user.";
						return false;
					}
					// Clear all the old audio files first.
					string[] files = Directory.GetFiles(audioFolder);
					try {
						foreach (string fileToDelete in files) {
							File.Delete(fileToDelete);
						}
					} catch {
						errorText = "Unable to delete all the files the directory: " + audioFolder;
						return false;
					}
				}
			}

			// Worked example: 45 files at 20 per page gives 2.25, which rounds up to 3 pages. An
			// empty list gives 0 pages, so the index gets no links and no page files are written.
			uint numPages = (uint)Math.Ceiling(fileNames.Length / (float)options.SamplesPerPage);
			string mainFilePath = options.ExportPath + "\\index.htm";
			// The writer starts as null and is opened inside the try, so a failed open returns
			// before any write.
			TextWriter textWriter = null;
			try {
				textWriter = File.CreateText(mainFilePath);
			} catch {
				errorText = "Unable to write the file: \n" + mainFilePath +
							"\nMake sure that the file is not already open, that it is not read-only, and that you have access rights.";
				return false;
			}

			// Now write the index page.
			AudioExporter.OnNewPerformedTask("Creating HTML index page...");
			if (AudioExporter.Cancelled)
			{
				textWriter.Close();
				errorText = "Export cancelled by the user.";
				return false;
			}

			textWriter.WriteLine("<HTML>");
			WriteHeader(ref textWriter, "Sample Catalogue", "audio file web site cylerel exporter");
			textWriter.WriteLine("<BODY>");

			textWriter.WriteLine("<center>");
			// Option texts are written as they are, without HTML encoding, so any markup in them
			// reaches the page.
			textWriter.WriteLine("<h1>" + (options.Title) + "</h1>");
			textWriter.WriteLine("<h2>" + (options.SubTitle1) + "</h2>");
			textWriter.WriteLine("<br><br>");
			textWriter.WriteLine("<h3>" + (options.SubTitle2) + "</h3>");
			if (options.DisplayDate) {
				// The date uses the current culture's default format.
				textWriter.WriteLine("<h3>" + System.DateTime.Now.ToString() + "</h3>");
			}
			textWriter.WriteLine("<br><br>");
			// Pages are numbered from 1 here and in the file names. For 45 files at 20 per page,
			// page 3 covers indices 40 to min(44, 59) = 44.
			for (uint i = 1; i <= numPages; ++i) {
				string filePath = options.ExportPath + "\\page" + i.ToString() + ".htm";
				string title = "Page " + i.ToString();
				textWriter.WriteLine("<a href=\"" + filePath + "\"><b>" + title + "</b></a><br><br>");
				// Because i never exceeds numPages, firstFileIndex is always inside the list.
				// lastFileIndex is clamped to the final file on a short last page.
				uint firstFileIndex = (i - 1) * options.SamplesPerPage;
				uint lastFileIndex = Math.Min((uint)fileNames.Length - 1, i * options.SamplesPerPage - 1);
				textWriter.WriteLine("from: <i>" + fileNames[firstFileIndex] + "</i><br>");
				textWriter.WriteLine("to: <i>" + fileNames[lastFileIndex] + "</i><br>");
				textWriter.WriteLine("<br>");
			}
			textWriter.WriteLine("<br><br>");
			textWriter.WriteLine("" + (options.Footer));
			textWriter.WriteLine("</center>");
			textWriter.WriteLine("</BODY>");
			textWriter.WriteLine("</HTML>");

			textWriter.Close();

			// ------------------------------------------------------
			// Now write each samples page.
			for (uint pageIndex = 0; pageIndex < numPages; pageIndex++) {
				// The 1-based number is used in the task text, the file name and the navigation
				// links.
				uint visiblePageIndex = pageIndex+1;
				AudioExporter.OnNewPerformedTask("Adding samples page #" + visiblePageIndex.ToString() + "...");
				if (AudioExporter.Cancelled)
				{
					errorText = "Export cancelled by the user.";
					return false;
				}

				// The name page<N>.htm must match the names linked from the index and from
				// AddNavigationLinks.
				string filePath = options.ExportPath + "/page" + visiblePageIndex.ToString() + ".htm";
				try {
					textWriter = File.CreateText(filePath);
				} catch {
					errorText = "Unable to write the file: \n" + filePath +
								"\nMake sure that the file is not already open, that it is not read-only, and that you have access rights.";
					return false;
				}

				textWriter.WriteLine("<HTML>");
				WriteHeader(ref textWriter, "Sample Catalogue", "audio file web site cylerel exporter");
				textWriter.WriteLine("<BODY>");

				
				// Create navigation links on top, if needed.
				if (options.NavigationLinksOnTop) {
					AddNavigationLinks(ref textWriter, false, visiblePageIndex, numPages, ref options);
				}

				// Now loop over and add items.
				for (uint fileIndex = pageIndex * options.SamplesPerPage;
					fileIndex < Math.Min((int)fileNames.Length, (int)((pageIndex + 1) * options.SamplesPerPage));
					fileIndex += options.ColumnsPerPage) {
					// Each row is its own table starting at fileIndex. Example: 45 files, 20 per
					// page and 3 columns put rows on page 3 at 40 and 43. The row at 43 fills 43
					// and 44, and its third cell is blank.
					textWriter.WriteLine("<table>");
					textWriter.WriteLine("<tr>");

					for (uint column = 0; column < options.ColumnsPerPage; column++) {
						// Integer truncation: 3 columns give 33% each.
						uint columnWidth = (uint) (100.0f / options.ColumnsPerPage);
						textWriter.WriteLine("<td width=\"" + columnWidth.ToString() + "%\">");
						// A cell is filled only while its index is inside both the current page
						// and the file list. Otherwise the blank branch runs.
						if (fileIndex + column < Math.Min((uint)fileNames.Length, (int)((pageIndex + 1) * options.SamplesPerPage))) {

							// A null result (unreadable audio) concatenates as an empty src. The
							// path includes the images folder as given in ExportPath.
							string imagePath = CreateWaveformPicture(fileNames[fileIndex + column], imagesFolder, ref options);

							textWriter.WriteLine("<table>");
							textWriter.WriteLine("<tr>");
							textWriter.WriteLine("<td><img src=\"" + imagePath + "\" ></td>");

							// The copy when files are copied, else the source file; the link and the player use it.
							string waveName = fileNames[fileIndex + column];
							// Without copying, waveName stays the source path, so links and the
							// player point at the original file.
							if (options.CopyFilesLocally) {
								try {
									// We need to ensure that we use unique file names, as they would end up
									// being the same for different folders - we'd get overwrites.
									waveName = audioFolder + Path.GetFileName(fileNames[fileIndex + column]);
									waveName = EnsureUniqueFileName(waveName);

									File.Copy(fileNames[fileIndex + column], waveName, true);
								} catch {
									textWriter.Close();
									errorText = "Unable to copy the file: \n" + fileNames[fileIndex + column] +
												"\nMake sure that the file is not already open, that it is not read-only, and that you have access rights.";
									return false;
								}
							}
							textWriter.WriteLine("<td>");
							bool hasLoop = false;
							// The audio is read again here even though CreateWaveformPicture
							// already read it, because the picture method returns only the image
							// path.
							AudioFile audioData = AudioUtils.GetAudioData(fileNames[fileIndex + column], null, out hasLoop);
							if (options.AllowDownload) {
								// The link targets waveName, possibly a suffixed copy, while the
								// visible text is always the source's file name.
								textWriter.WriteLine("<a href=\"" + waveName + "\"><b>" + Path.GetFileName(fileNames[fileIndex + column]) + "</b></a><br>");
							} else {
								textWriter.WriteLine("<b>" + Path.GetFileName(fileNames[fileIndex + column]) + "</b><br>");
							}
							textWriter.WriteLine(AudioUtils.BuildWaveInfoString(audioData) + "<br>");
							textWriter.WriteLine(AudioUtils.BuildFileInfoString(fileNames[fileIndex + column]) + "<br>");

							// Add the sound player.
							AddSoundPlayer(ref textWriter, waveName);

							textWriter.WriteLine("</td>");
							textWriter.WriteLine("</tr>");
							textWriter.WriteLine("</table>");

							// Progress is the index of the cell just written over the total.
							// Example: index 9 of 45 gives 20%.
							AudioExporter.OnNewCompletionPercentage(
								100.0f * (fileIndex + column) / fileNames.Length);
							// At this point the cell's inner table is already closed, so only the
							// outer row, table and document tags remain to be closed.
							if (AudioExporter.Cancelled)
							{
								// Close off the open tags...
								textWriter.WriteLine("</tr>");
								textWriter.WriteLine("</table>");
								textWriter.WriteLine("</BODY>");
								textWriter.WriteLine("</HTML>");
								textWriter.Close();

								errorText = "Export cancelled by the user.";
								return false;
							}
						} else {
							// Add a totally empty column - can happen for the last page.
							textWriter.WriteLine("<table>");
							textWriter.WriteLine("<tr>");
							textWriter.WriteLine("<td>");
							textWriter.WriteLine(" ");
							textWriter.WriteLine("</td>");
							textWriter.WriteLine("<td>");
							textWriter.WriteLine(" ");
							textWriter.WriteLine("</td>");
							textWriter.WriteLine("</tr>");
							textWriter.WriteLine("</table>");
						}
					}

					textWriter.WriteLine("</tr>");
					textWriter.WriteLine("</table>");
				}

				// AddNavigationLinks switches the spacing on bottom, putting the break before the
				// links instead of after them.
				if (options.NavigationLinksAtBottom) {
					AddNavigationLinks(ref textWriter, true, visiblePageIndex, numPages, ref options);
				}

				textWriter.WriteLine("</BODY>");
				textWriter.WriteLine("</HTML>");

				textWriter.Close();
			}

			// ------------------------------------------------------

			// Run here, if necessary.
			if (options.RunEditorAfterExport) {
				// Process.Start is given the index page path, not EditorPath.
				System.Diagnostics.Process.Start(mainFilePath);
			}

			// ------------------------------------------------------
			AudioExporter.OnNewCompletionPercentage(100.0f);
			// errorText is set on success too, as every return path assigns it.
			errorText = "Export successful.";
			return true;
		}

		// --------------------------------------------------------

		private void WriteHeader(ref TextWriter writer, string title, string keywords) {
			// The declared UTF-8 charset matches File.CreateText, which writes UTF-8.
			writer.WriteLine("<HEAD>");
			writer.WriteLine("<TITLE>" + title + "</TITLE>");
			writer.WriteLine("<META http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">");
			writer.WriteLine("<META NAME=\"Keywords\" CONTENT=\"" + keywords + "\"/>");
			writer.WriteLine("</HEAD>");
		}

		/// <summary>
		/// Renders a 256x128 mono view of the file, saves it as a JPEG named after the file without
		/// its extension, made unique as the copies are, and returns the saved path.
		/// </summary>
		private string CreateWaveformPicture(string fileName, string imagesFolder, ref HTMLOptions options) {
			bool hasLoop = false;
			AudioFile audioData = AudioUtils.GetAudioData(fileName, null, out hasLoop);
			// Returns null when the audio can't be read, which leaves the caller's img src empty.
			if (audioData == null) {
				return null;
			}

			// Create the signal to view.
			SignalDisplayParameters displayParams = new SignalDisplayParameters();
			displayParams.Signals = new Signal[1];

			// Channels are mixed into one signal, so the image shows a single trace whatever the
			// channel count.
			float[] monoData = Converter.MultiChannelToMono(audioData.Data, (int)audioData.Channels);
			displayParams.Signals[0] = new Signal(monoData, audioData.SampleRate);
			displayParams.ColorPreset = options.WaveColors;
			// clipRect is passed by ref to Render, and the frame below is drawn with whatever
			// rectangle comes back.
			Rectangle clipRect = new Rectangle(0, 0, 256, 128);

			Bitmap bmp;
			// The canvas only supplies the Graphics for Render and is disposed straight away. The
			// returned bmp is owned here and disposed after saving.
			using (Bitmap canvas = new Bitmap(256, 128))
			using (Graphics canvasGraphics = Graphics.FromImage(canvas))
				bmp = SignalDisplayRenderer.Render(canvasGraphics, ref clipRect, ref displayParams);
			using (Graphics g = Graphics.FromImage(bmp))
			using (Pen pen = new Pen(Color.Black, 2))
				// Nicely frame it.
				g.DrawRectangle(pen, clipRect);

			// Two sources with the same base name in different folders become name.jpg and
			// name_2.jpg.
			string imagePath = EnsureUniqueFileName(imagesFolder + Path.GetFileNameWithoutExtension(fileName) + ".jpg");
			bmp.Save(imagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
			bmp.Dispose();

			return imagePath;
		}

		/// <summary>
		/// The src is the path string as given, either the copy or the source file.
		/// </summary>
		private void AddSoundPlayer(ref TextWriter writer, string fileName) {
			writer.WriteLine("<audio controls=\"controls\">");

			// The match ignores case. Any other extension leaves the source tag unterminated
			// with no type.
			string extension = Path.GetExtension(fileName).ToLower();
			string text = "<source src=\"" + fileName + "\" type=\"";
			if (extension == ".mp3") {
				text += "audio/mpeg\" />";
			} else if (extension == ".ogg") {
				text += "audio/ogg\" />";
			} else if (extension == ".wav") {
				text += "audio/wav\" />";
			} else if ((extension == ".aif") || (extension == ".aiff")) {
				text += "audio/aiff\" />";
			} else if (extension == ".flac") {
				text += "audio/flac\" />";
			}

			// One source element is written per file. The closing text shows only in browsers
			// without audio support.
			writer.WriteLine(text);
			writer.WriteLine("Your browser does not support the HTML 5 audio element.");
			writer.WriteLine("</audio>");
		}

		/// <summary>
		/// Links are omitted at the ends: page 1 has no First or Previous, and the last page has no
		/// Next or Last. A single-page export shows only Top.
		/// </summary>
		private void AddNavigationLinks(ref TextWriter writer, bool bottom, 
			uint currentPage, uint numPages, ref HTMLOptions options) {
			// These paths use the same page<N>.htm names that Export writes.
			string mainPagePath = options.ExportPath + "\\index.htm";
			string firstPagePath = options.ExportPath + "\\page1.htm";
			string lastPagePath = options.ExportPath + "\\page" + numPages.ToString() + ".htm";
			string previousPagePath, nextPagePath;

			if (bottom) {
				writer.WriteLine("<br>");
			}
			writer.WriteLine("<a href=\"" + mainPagePath + "\">" + "Top" + "</a> &nbsp;");
			if (currentPage != 1) {
				writer.WriteLine("<a href=\"" + firstPagePath + "\">" + "First" + "</a> &nbsp;");
				uint prev = currentPage - 1;
				previousPagePath = options.ExportPath + "\\page" + prev.ToString() + ".htm";
				writer.WriteLine("<a href=\"" + previousPagePath + "\">" + "Previous" + "</a> &nbsp;");
			}
			if (currentPage != numPages) {
				uint nextPage = currentPage + 1;
				nextPagePath = options.ExportPath + "\\page" + nextPage.ToString() + ".htm";
				writer.WriteLine("<a href=\"" + nextPagePath + "\">" + "Next" + "</a> &nbsp;");
				writer.WriteLine("<a href=\"" + lastPagePath + "\">" + "Last" + "</a> &nbsp;");
			}
			if (!bottom) {
				writer.WriteLine("<br><br>");
			}
		}

		/// <summary>
		/// Each retry rebuilds the name from the original, so suffixes never stack. Example: if
		/// a.wav and a_2.wav exist, the result is a_3.wav. A name with no extension gets a_2.
		/// </summary>
		private string EnsureUniqueFileName(string fileName) {
			string newFileName = fileName;
			int uniqueCount = 2;

			while (File.Exists(newFileName)) {
				// The extension is cut off so that the counter goes between the base name and the
				// extension.
				newFileName = fileName.Substring(0, fileName.Length - Path.GetExtension(fileName).Length);
				newFileName = newFileName + "_" + uniqueCount.ToString() + Path.GetExtension(fileName);
				uniqueCount += 1;
			}
			return newFileName;
		}

	}
}
