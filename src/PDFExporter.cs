/*
 * Builds a PDF report of audio files with PdfSharpCore, reporting progress and checking for
 * cancellation through AudioExporter's static members. Export creates the document in m_document,
 * then adds a header page, optional numbered listing pages and, by document type, either pages of
 * waveform thumbnails or one analysis page per file, before saving to the export path. Each Add
 * method appends its own pages to the shared m_document, so they may only run between its creation
 * and its Close in Export. IsCancelled closes the document itself when the flag is set, after
 * which Export returns false without saving.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;

using cylerel;
using cylerel.Controls;
using cylerel.DSP.Window;

using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;
using PdfSharpCore;


namespace syleVel
{
    //----------------------------------------------------------
    internal class PDFExporter
    //----------------------------------------------------------
    {
        // Data members
        private uint m_linesPerListing = 40;

        /// <summary>
        /// PDF being built by the current Export call. Each call creates a new one, and it is
        /// closed and disposed on success, on save failure, or by IsCancelled when the export is
        /// cancelled.
        /// </summary>
        private PdfDocument m_document;

        //---------------------------------------------------------
        public bool Export(String[] fileNames, PDFOptions options, out string errorText)
        //---------------------------------------------------------
        {
            //Check if export options are valid
            if (options.Type == PDFOptions.DocumentType.Waveforms)
            {
                // The check allows 1 to 9, which is the number of layouts AddSamplesPage defines.
                if (options.SamplesPerPage < 1 || options.SamplesPerPage > 9)
                {
                    // Only the Waveforms type is range-checked, and this case throws rather than
                    // returning false with errorText, so callers must catch it; the other types
                    // accept any SamplesPerPage.
                    throw (new Exception("The number of waveforms per page must be between 1 and 9."));
                }
            }

             // Every return path below closes this document, either directly or through
             // IsCancelled; the title also becomes the PDF's metadata title.
             m_document = new PdfDocument();
             m_document.Info.Title = options.Title;

             // Progress starts at 0 here, and the per-page updates below climb to 100 for the
             // chosen type; a final 100 is sent only after a successful save.
             AudioExporter.OnNewCompletionPercentage(0);
             if (IsCancelled())
             {
                 errorText = "Export cancelled by the user.";
                 return false;
             }

             //Write the title/subtitle/footer
             AudioExporter.OnNewPerformedTask("Adding header page...");
             if (IsCancelled())
             {
                 errorText = "Export cancelled by the user.";
                 return false;
             }
             // The header page is always the first page, before any listing or content pages.
             AddHeaderPage(ref options);

             //Write the selected samples
             if (options.DisplayListing == true)
             {
                 AudioExporter.OnNewPerformedTask("Adding listing pages...");
                 if (IsCancelled())
                 {
                     errorText = "Export cancelled by the user.";
                     return false;
                 }
                 // Listing pages come after the header and before the waveform or analysis pages,
                 // and list every file whatever the document type.
                 AddListingPages(fileNames, ref options);
             }

            // DocumentType.Listing has no case here, so that type yields only the header and, if
            // enabled, the listing pages.
            switch (options.Type)
            {
                case PDFOptions.DocumentType.Waveforms:
                    {
                        // Files are split into pages of SamplesPerPage; for example, 10 files at 4
                        // per page give Ceiling(10 / 4.0) = 3 pages, and the last holds only files
                        // 9 and 10.
                        int numPages = (int)Math.Ceiling(fileNames.Length / (float)options.SamplesPerPage);
                        for (int i = 0; i < numPages; i++)
                        {
                            //Write the selected waveforms
                            List<String> samples = new List<string>();
                            for (int j = 0; j < options.SamplesPerPage; j++)
                            {
                                // Zero-based position in fileNames; the bounds check skips slots
                                // past the end, which happens only on the last page.
                                uint index = (uint)(i * options.SamplesPerPage + j);
                                if (index < fileNames.Length)
                                {
                                    samples.Add(fileNames[index]);
                                }
                            }
                            AudioExporter.OnNewPerformedTask("Adding samples page #" + (i + 1) + "...");
                            if (IsCancelled())
                            {
                                errorText = "Export cancelled by the user.";
                                return false;
                            }
                            // i * SamplesPerPage is the zero-based index of the page's first file,
                            // which AddSamplesPage uses for the page title; for page i = 2 at 4
                            // per page it is 8, shown as "Samples 9 - 10".
                            AddSamplesPage(samples, (uint)(i * options.SamplesPerPage), ref options);
                            // Progress is the fraction of pages done; with 3 pages it reports
                            // about 33.3, 66.7 and 100.
                            AudioExporter.OnNewCompletionPercentage(((i + 1) / (float)numPages) * 100);
                            // Checked again after each page, so a cancel raised while a page
                            // renders stops the export before the next page.
                            if (IsCancelled())
                            {
                                errorText = "Export cancelled by the user.";
                                return false;
                            }
                        }
                        break;
                    }
                case PDFOptions.DocumentType.Analyses:
                    {
                        // Counter that only feeds the page number in the task text and the
                        // progress percentage.
                        int i = 0;
                        foreach (String fileName in fileNames)
                        {
                            AudioExporter.OnNewPerformedTask("Adding analysis page #" + (i + 1) + "...");
                            if (IsCancelled())
                            {
                                errorText = "Export cancelled by the user.";
                                return false;
                            }
                            // Each file gets its own page, whatever the number of files.
                            AddAnalysisPage(fileName, ref options);
                            i++;
                            // i is incremented first, so with 4 files progress reads 25, 50, 75
                            // and 100.
                            AudioExporter.OnNewCompletionPercentage((i * 100f) / fileNames.Length);
                            if (IsCancelled())
                            {
                                errorText = "Export cancelled by the user.";
                                return false;
                            }
                        }
                        break;
                    } 
            }

            // Save the document...
            try
            {
                // Any exception while writing to options.ExportPath is reported through errorText
                // rather than rethrown.
                m_document.Save(options.ExportPath);
            }
            catch (Exception)
            {
                // The document is released here because the early return skips the normal close
                // further down.
                errorText = "Unable to write the file : " + options.ExportPath + Environment.NewLine + "Please make sure it is not already in use or read-only.";
                m_document.Close();
                m_document.Dispose();
                return false;
            }

            // The exported file is opened only after a successful save, and before the document is
            // closed.
            if (options.RunEditorAfterExport == true)
            {
                // ... and start a viewer.
                Process.Start(options.ExportPath);
            }

            // m_document keeps referring to the disposed document until the next Export call
            // replaces it.
            m_document.Close();
            m_document.Dispose();

            AudioExporter.OnNewCompletionPercentage(100);

            errorText = "Export successful.";
            return true;
        }

        //---------------------------------------------------------
        private bool IsCancelled()
        //---------------------------------------------------------
        {
            // Reads the shared cancellation flag and, when it is set, closes and disposes
            // m_document before returning. Any caller that gets true must therefore return at once
            // without touching the document. Errors from closing are swallowed, so the flag is
            // still returned.
            if (AudioExporter.Cancelled == true)
            {
                try
                {
                    m_document.Close();
                    m_document.Dispose();
                }
                catch
                { }
            }

            return AudioExporter.Cancelled;
        }

        //---------------------------------------------------------
        private void AddHeaderPage(ref PDFOptions options)
        //---------------------------------------------------------
        {
            // Draws the cover page at fixed positions in points from the top: title at 200, first
            // subtitle at 260, second subtitle at 400, optional date at 430 and footer at 700.
            // Each is centred across the full page width in a band 50 high.
            PdfPage page = m_document.AddPage();
            XGraphics gfx = XGraphics.FromPdfPage(page);

            XFont fontTitle = new XFont("Verdana", 30, XFontStyle.BoldItalic);
            XFont fontSubT1 = new XFont("Verdana", 20, XFontStyle.Regular);
            XFont fontSubT2 = new XFont("Verdana", 15, XFontStyle.Regular);
            XFont fontFooter = new XFont("Verdana", 10, XFontStyle.Regular);

            //-- Title
            gfx.DrawString(options.Title, fontTitle, XBrushes.Black, new XRect(0, 200, page.Width, 50), XStringFormats.Center);
            gfx.DrawString(options.SubTitle1, fontSubT1, XBrushes.Black, new XRect(0, 260, page.Width, 50), XStringFormats.Center);
            gfx.DrawString(options.SubTitle2, fontSubT2, XBrushes.Black, new XRect(0, 400, page.Width, 50), XStringFormats.Center);

            if (options.DisplayDate == true)
            {
                // Uses the current local time in the culture's default format, wrapped in
                // parentheses.
                String date = "(" + DateTime.Now.ToString() + ")";
                gfx.DrawString(date, fontSubT2, XBrushes.Black, new XRect(0, 430, page.Width, 50), XStringFormats.Center);
            }

            //-- Footer
            gfx.DrawString(options.Footer, fontFooter, XBrushes.Black, new XRect(0, 700, page.Width, 50), XStringFormats.Center);

            page.Close();
            GC.Collect();
        }


        //---------------------------------------------------------
        private void AddListingPages(String[] fileNames, ref PDFOptions options)
        //---------------------------------------------------------
        {
            // Lists every file as "n - name", m_linesPerListing (40) lines to a page; for example,
            // 85 files give Ceiling(85 / 40.0) = 3 pages of 40, 40 and 5 lines. An empty fileNames
            // gives no pages at all.
            double maxFontSize = 8;
            XFont fontTitle = new XFont("Verdana", 20, XFontStyle.BoldItalic);
            XFont fontListing = new XFont("Verdana", maxFontSize, XFontStyle.BoldItalic);

            int numPages = (int)Math.Ceiling(fileNames.Length / (float)m_linesPerListing);
            for (int i = 0; i < numPages; i++)
            {
                PdfPage page = m_document.AddPage();
                XGraphics gfx = XGraphics.FromPdfPage(page);

                //Update the listing font size
                if (i == 0)
                {
                    // The font is fitted once, on the first page, against all file names and 80%
                    // of the page width, starting from 8 points. Every later page reuses it, so
                    // all listing pages share one size.
                    fontListing = PDFUtils.GetFittingFont(gfx, fileNames, fontListing, ((double)page.Width * 0.8), 0.25);
                }

                // Only the first page is titled "Listing"; later ones read "Listing (cont.)".
                if(i == 0)
                {
                    PDFUtils.DrawString(gfx, "Listing", 0, 0, 1.0, 0.2, fontTitle, XStringFormats.Center);
                }
                else
                {
                    PDFUtils.DrawString(gfx, "Listing (cont.)", 0, 0, 1.0, 0.2, fontTitle, XStringFormats.Center);
                }

                double offsetX = 0.1;
                double offsetY = 0.15;

                // Each line sits 0.02 below the one before, starting at 0.15 with a 0.1 left
                // margin, so the 40th line on a page lands at 0.15 + 39 * 0.02 = 0.93.
                for (int j = 0; j < m_linesPerListing; j++)
                {
                    uint index = (uint)(i * m_linesPerListing + j);
                    if (index < fileNames.Length)
                    {
                        // Shown numbers are one-based and continue across pages: index 40, the
                        // first line of the second page, prints as "41 - ...".
                        uint dispIndex = index + 1;
                        PDFUtils.DrawString(gfx, dispIndex.ToString() + " - " + fileNames[index], offsetX, offsetY + (j * 0.02), 0.35, 0.05, fontListing, XStringFormats.TopLeft);
                    }
                }

                page.Close();
            }
            GC.Collect();
        }

        //---------------------------------------------------------
        private void AddSamplesPage(List<String> samples, uint startIndex, ref PDFOptions options)
        //---------------------------------------------------------
        {
            // Draws up to SamplesPerPage waveform thumbnails on one page, each with the file's
            // name and audio info beneath it. Fonts, image size and slot layout all come from
            // options.SamplesPerPage rather than samples.Count, so a short last page keeps the
            // same sizes and fills only the first slots of the full layout.
            PdfPage page = m_document.AddPage();
            XGraphics gfx = XGraphics.FromPdfPage(page);

            XFont fontTitle = new XFont("Verdana", 20, XFontStyle.BoldItalic);
            XFont fontName;
            XFont fontDescInfo;
            // More than 5 per page uses 10- and 8-point fonts, 2 to 5 per page uses 12 and 10, and
            // a single sample uses 14 and 12, for the name and the info text respectively.
            if (options.SamplesPerPage > 5)
            {
                fontName = new XFont("Verdana", 10, XFontStyle.BoldItalic); ;
                fontDescInfo = new XFont("Verdana", 8, XFontStyle.Italic);
            }
            else if (options.SamplesPerPage > 1)
            {
                fontName = new XFont("Verdana", 12, XFontStyle.BoldItalic); ;
                fontDescInfo = new XFont("Verdana", 10, XFontStyle.Italic);
            }
            else
            {
                fontName = new XFont("Verdana", 14, XFontStyle.BoldItalic); ;
                fontDescInfo = new XFont("Verdana", 12, XFontStyle.Italic);
            }

            // startIndex arrives zero-based from Export and is shown one-based.
            startIndex++; //Index starting a 0, should start at 1

            //Draw Title
            if (samples.Count != 1)
            {
                // Last number shown on the page; for startIndex 9 and 2 samples it is 10, giving
                // "Samples 9 - 10".
                uint endIndex = (uint)(startIndex + samples.Count - 1);
                PDFUtils.DrawString(gfx, "Samples " + startIndex + " - " + endIndex, 0, 0, 1.0, 0.2, fontTitle, XStringFormats.Center);
            }
            else
            {
                PDFUtils.DrawString(gfx, "Sample " + startIndex, 0, 0, 1.0, 0.2, fontTitle, XStringFormats.Center);
            }

            // Each gridN holds N rows of x, y pairs, in the same units as the other placements on
            // this page, giving the top-left corner of each thumbnail when N samples go on a page.
            double[,] grid1 = new double[1, 2] { { 0.25, 0.25 } }; //1
            double[,] grid2 = new double[2, 2] { { 0.315, 0.2 }, { 0.315, 0.55 } }; //2
            double[,] grid3 = new double[3, 2] { { 0.1, 0.2 }, { 0.55, 0.2 }, { 0.325, 0.6 } }; //3
            double[,] grid4 = new double[4, 2] { { 0.1, 0.2 }, { 0.55, 0.2 }, { 0.1, 0.6 }, { 0.55, 0.6 } }; //4
            double[,] grid5 = new double[5, 2] { { 0.1, 0.2 }, { 0.65, 0.2 }, { 0.375, 0.46 }, { 0.1, 0.7 }, { 0.65, 0.7 } }; //5
            double[,] grid6 = new double[6, 2] { { 0.1, 0.2 }, { 0.65, 0.2 }, { 0.1, 0.46 }, { 0.65, 0.46 }, { 0.1, 0.7 }, { 0.65, 0.7 } }; //6
            double[,] grid7 = new double[7, 2] { { 0.1, 0.2 }, { 0.375, 0.2 }, { 0.65, 0.2 }, { 0.1, 0.46 }, { 0.375, 0.46 }, { 0.65, 0.46 }, { 0.375, 0.7 } }; //7
            double[,] grid8 = new double[8, 2] { { 0.1, 0.2 }, { 0.375, 0.2 }, { 0.65, 0.2 }, { 0.1, 0.46 }, { 0.375, 0.46 }, { 0.65, 0.46 }, { 0.2, 0.7 }, { 0.55, 0.7 } }; //8
            double[,] grid9 = new double[9, 2] { { 0.1, 0.2 }, { 0.375, 0.2 }, { 0.65, 0.2 }, { 0.1, 0.46 }, { 0.375, 0.46 }, { 0.65, 0.46 }, { 0.1, 0.7 }, { 0.375, 0.7 }, { 0.65, 0.7 } }; //9



            // coordinates[k] is the layout for k + 1 samples per page, which matches the 1 to 9
            // range Export enforces.
            List<double[,]> coordinates = new List<double[,]>();
            coordinates.Add(grid1);
            coordinates.Add(grid2);
            coordinates.Add(grid3);
            coordinates.Add(grid4);
            coordinates.Add(grid5);
            coordinates.Add(grid6);
            coordinates.Add(grid7);
            coordinates.Add(grid8);
            coordinates.Add(grid9);
                
                
            for (int i = 0; i < samples.Count; i++)
            {
                //Display waveform
                bool bUnreadable;
                // The whole file is loaded into memory, and its channels are then folded into one
                // mono signal for display.
                AudioFile data = AudioUtils.GetAudioData(samples[i], null, out bUnreadable);

                SignalDisplayParameters signalParams = new SignalDisplayParameters();
                signalParams.Signals = new Signal[1];
                float[] mono = Converter.MultiChannelToMono(data.Data, (int)data.Channels);
                signalParams.Signals[0] = new Signal(mono, (float)data.SampleRate);
                signalParams.ColorPreset = options.WaveColors;

                // Each waveform is rendered into a 1024 x 1024 bitmap and framed with a 2-pixel
                // black border over the same rectangle before being scaled onto the page.
                System.Drawing.Rectangle signalRect = new System.Drawing.Rectangle(0, 0, 1024, 1024);
                System.Drawing.Bitmap signalBmp = SignalDisplayRenderer.Render(null, ref signalRect, ref signalParams);
                using (System.Drawing.Graphics border = System.Drawing.Graphics.FromImage(signalBmp))
                using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black, 2.0f))
                    border.DrawRectangle(pen, signalRect);
               
                                
                double width;
                double height;
                // The image-size thresholds differ from the font thresholds: 5 per page already
                // takes the smallest 0.25 x 0.15 image while keeping the middle font size.
                if (options.SamplesPerPage == 1)
                {
                    width = 0.5;
                    height = 0.4f;
                }
                else if (options.SamplesPerPage < 5)
                {
                    width = 0.35;
                    height = 0.25;
                }
                else
                {
                    width = 0.25;
                    height = 0.15f;
                }

                // Row i of the layout for SamplesPerPage; i stays below samples.Count, which
                // Export keeps at or below SamplesPerPage, so the row always exists.
                double x = coordinates[(int)options.SamplesPerPage - 1][i, 0];
                double y = coordinates[(int)options.SamplesPerPage - 1][i, 1];
                PDFUtils.DrawImage(gfx, signalBmp, x, y, width, height);
                // The bitmap is disposed right after being drawn, once per sample.
                signalBmp.Dispose();
                // The name goes directly under the image and the wave info 0.03 lower, both
                // centred within the image width.
                PDFUtils.DrawString(gfx, Path.GetFileNameWithoutExtension(samples[i]), x, y + height, width, 0.05, fontName, XStringFormats.Center);
                String infoString = AudioUtils.BuildWaveInfoString(data);
                PDFUtils.DrawString(gfx, infoString, x, y + height + 0.03, width, 0.05, fontDescInfo, XStringFormats.Center);
            }

            page.Close();
            GC.Collect();
        }


        //---------------------------------------------------------
        private void AddAnalysisPage(String fileName, ref PDFOptions options)
        //---------------------------------------------------------
        {
            // Builds one page per file with three figures placed on a 2 x 2 grid: the waveform at
            // the top left, the spectrogram at the top right and the spectral bands at the bottom
            // left. Each figure is 0.35 x 0.25, with its info text below it.
            double[,] grid = new double[4, 2] { { 0.1, 0.2 }, { 0.55, 0.2 }, { 0.1, 0.6 }, { 0.55, 0.6 } }; //4
            double width = 0.35;
            double height = 0.25;

            PdfPage page = m_document.AddPage();
            XGraphics gfx = XGraphics.FromPdfPage(page);

            XFont fontTitle = new XFont("Verdana", 20, XFontStyle.BoldItalic);
            XFont fontDescInfo = new XFont("Verdana", 8, XFontStyle.Italic);


                        //Draw Title
            PDFUtils.DrawString(gfx, Path.GetFileNameWithoutExtension(fileName), 0, 0, 1.0, 0.2, fontTitle, XStringFormats.Center);

            SignalDisplayParameters signalParams = new SignalDisplayParameters();
            SpectralBandsDisplayParameters spectralBandsParameters = new SpectralBandsDisplayParameters();
            SpectrogramDisplayParameters spectrogramParams = new SpectrogramDisplayParameters();

            bool bUnreadable;
            AudioFile data = AudioUtils.GetAudioData(fileName, null, out bUnreadable);

            //Signal display
            signalParams.Signals = new Signal[1];
            float[] mono = Converter.MultiChannelToMono(data.Data, (int)data.Channels);
            signalParams.Signals[0] = new Signal(mono, (float)data.SampleRate);
            signalParams.ColorPreset = options.WaveColors;

            // This same 1024 x 1024 rectangle is reused for the spectrogram and spectral-band
            // renders and for their borders, so all three bitmaps share one size.
            System.Drawing.Rectangle signalRect = new System.Drawing.Rectangle(0, 0, 1024, 1024);
            System.Drawing.Bitmap signalBmp = SignalDisplayRenderer.Render(null, ref signalRect, ref signalParams);
            using (System.Drawing.Graphics border = System.Drawing.Graphics.FromImage(signalBmp))
            using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black, 2.0f))
                border.DrawRectangle(pen, signalRect);

            double x = grid[0, 0];
            double y = grid[0, 1];
            PDFUtils.DrawImage(gfx, signalBmp, x, y, width, height);
            signalBmp.Dispose();
            String infoString = AudioUtils.BuildWaveInfoString(data);
            // Wave info is placed 0.02 below the image's bottom edge, and file info 0.04 below it.
            PDFUtils.DrawString(gfx, infoString, x, y + height + 0.02, width, 0.05, fontDescInfo, XStringFormats.Center);
            infoString = AudioUtils.BuildFileInfoString(fileName);
            PDFUtils.DrawString(gfx, infoString, x, y + height + 0.04, width, 0.05, fontDescInfo, XStringFormats.Center);

            //Spectrogram display
            Spectrogram spectrogram = new Spectrogram(signalParams.Signals[0].Data, 1024, 512, WindowType.Hamming, signalParams.Signals[0].SampleRate);
            // The spectrogram is computed from the mono signal shown above, so multi-channel files
            // are analysed as their mono mix.
            spectrogram.SampleRate = signalParams.Signals[0].SampleRate;
            spectrogramParams.Spectrogram = spectrogram;
            spectrogramParams.MinFrame = 0;
            // The display covers every frame, from the first to the last.
            spectrogramParams.MaxFrame = spectrogram.Frames.Length - 1;
            spectrogramParams.DisplayMode = SpectrogramDisplayParameters.Mode.Standard;
            spectrogramParams.ColorPreset = options.SpectrogramColors;

            System.Drawing.Bitmap spectrogramBmp = SpectrogramDisplayRenderer.Render(null, ref signalRect, ref spectrogramParams, 1);
            using (System.Drawing.Graphics border = System.Drawing.Graphics.FromImage(spectrogramBmp))
            using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black, 2.0f))
                border.DrawRectangle(pen, signalRect);

            x = grid[1, 0];
            y = grid[1, 1];
            PDFUtils.DrawImage(gfx, spectrogramBmp, x, y, width, height);
            spectrogramBmp.Dispose();
            // One spectrogram object serves the spectrogram render, this peak text, the band
            // render and the centroid text below.
            infoString = BuildSpectralInfoString(ref spectrogram);
            PDFUtils.DrawString(gfx, infoString, x, y + height + 0.02, width, 0.05, fontDescInfo, XStringFormats.Center);


            //Spectral Bands display
            spectralBandsParameters.Spectrogram = spectrogram;
            // The band display is split into 20 bands.
            spectralBandsParameters.AnalysisSettings.NumBands = 20;
            spectralBandsParameters.ColorPreset = options.SpectralBandsColors;
            System.Drawing.Bitmap spectralBandsBmp = SpectralBandsDisplayRenderer.Render(null, ref signalRect, ref spectralBandsParameters);
            using (System.Drawing.Graphics border = System.Drawing.Graphics.FromImage(spectralBandsBmp))
            using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black, 2.0f))
                border.DrawRectangle(pen, signalRect);

            x = grid[2, 0];
            y = grid[2, 1];
            PDFUtils.DrawImage(gfx, spectralBandsBmp, x, y, width, height);
            spectralBandsBmp.Dispose();
            infoString = BuildSpectralStatsInfoString(ref spectrogram);
            PDFUtils.DrawString(gfx, infoString, x, y + height + 0.02, width, 0.05, fontDescInfo, XStringFormats.Center);

            page.Close();
            GC.Collect();
        }

        //---------------------------------------------------------
        private String BuildSpectralInfoString(ref Spectrogram spectrogram)
        //---------------------------------------------------------
        {
            // Scans every frame for its first reported peak and keeps the one with the largest
            // magnitude across the whole file. The search starts from magnitude 0, so only peaks
            // above 0 can replace the starting peak; if none does, the text shows the starting
            // peak's values.
            Spectrum.SpectralPeak bestPeak = new Spectrum.SpectralPeak();
            bestPeak.magnitude = 0;

            for (uint i = 0; i < spectrogram.Frames.Length; i++)
            {
                // Only peaks[0] is compared, and a frame that returns no peaks is skipped.
                List<Spectrum.SpectralPeak> peaks = spectrogram.Frames[i].GetPeaks(0, spectrogram.SampleRate, 1, Spectrum.PeakPickingMethod.SortedMagnitude);
                if (peaks.Count > 0)
                {
                    if (peaks[0].magnitude > bestPeak.magnitude)
                    {
                        bestPeak = peaks[0];
                    }
                }
            }

            return "Peak at " + bestPeak.magnitude + " dB at " + bestPeak.frequency + " Hz";
        }

        //---------------------------------------------------------
        private String BuildSpectralStatsInfoString(ref Spectrogram spectrogram)
        //---------------------------------------------------------
        {
            // Computes the magnitude-weighted mean bin index over all frames together and converts
            // it to hertz. Each bin index i is weighted by its magnitude, so sumAvgFreq / sumAmp
            // is the centroid in bins; for example, magnitude 1 in bin 2 and 3 in bin 6 give (2 +
            // 18) / 4 = 5.
            float sumAmp = 0;
            float sumAvgFreq = 0;
            foreach (Spectrum frame in spectrogram.Frames)
            {
                float[] amps = frame.Magnitudes;
                for (uint i = 0; i < amps.Length; i++)
                {
                    sumAvgFreq += i * amps[i];
                    sumAmp += amps[i];
                }
            }
            float avgFreq = 0;
            // When every magnitude is zero the centroid stays 0 and the text reads 0 Hz.
            if (sumAmp != 0)
            {
                avgFreq = sumAvgFreq / sumAmp;
            }
            // Maps a bin index onto 0 to SampleRate / 2 using the first frame's bin count for all
            // frames; with 512 bins at 44100 Hz, bin 5 becomes 5 * 22050 / 512 ≈ 215.3 Hz.
            avgFreq = ((avgFreq * spectrogram.SampleRate / 2) / spectrogram.Frames[0].Magnitudes.Length);

            return "Spectral centroid at " + avgFreq + " Hz";
        }
    }
}
