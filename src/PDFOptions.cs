/*
 * Holds the PDF export settings (cover texts, document type, thumbnails per page, colour presets,
 * and the date and listing switches) and stores them as XML. Write emits one Exporter element
 * named PDF that carries whatever the base class writes followed by these attributes. Read
 * restores the settings from such a node, expecting each value in the text form Write produced.
 * PDFExporter reads the properties while building the document.
 */
using System;

using System.Xml;
using System.Drawing.Imaging;


using cylerel;
using cylerel.Controls;
using cylerel.DSP.Window;


namespace syleVel
{
    //-------------------------------------------------------------
    public class PDFOptions : Options
    //-------------------------------------------------------------
    {
        //---------------------------------------------------------
        public string Title
        //---------------------------------------------------------
        {
            get { return m_title; }
            set { m_title = value; }
        }

        //---------------------------------------------------------
        public string SubTitle1
        //---------------------------------------------------------
        {
            get { return m_subTitle1; }
            set { m_subTitle1 = value; }
        }

        //---------------------------------------------------------
        public string SubTitle2
        //---------------------------------------------------------
        {
            get { return m_subTitle2; }
            set { m_subTitle2 = value; }
        }

        //---------------------------------------------------------
        public string Footer
        //---------------------------------------------------------
        {
            get { return m_footer; }
            set { m_footer = value; }
        }

        //---------------------------------------------------------
        public bool DisplayListing
        //---------------------------------------------------------
        {
            get { return m_bDisplayListing; }
            set { m_bDisplayListing = value; }
        }

        //---------------------------------------------------------
        public bool DisplayDate
        //---------------------------------------------------------
        {
            get { return m_bDisplayDate; }
            set { m_bDisplayDate = value; }
        }

        //---------------------------------------------------------
        public DocumentType Type
        //---------------------------------------------------------
        {
            // Chooses the content pages that follow the header and optional listing.
            get { return m_documentType; }
            set { m_documentType = value; }
        }

        //---------------------------------------------------------
        public uint SamplesPerPage
        //---------------------------------------------------------
        {
            // Export checks it only for the Waveforms type, requiring 1 to 9; the thumbnail
            // layout, fonts and image size are all picked from it.
            get { return m_samplesPerPage; }
            set { m_samplesPerPage = value; }
        }

        //---------------------------------------------------------
        public SignalDisplayParameters.Preset WaveColors
        //---------------------------------------------------------
        {
            // Colour preset for waveform renders, used on both thumbnail and analysis pages.
            get { return m_waveColors; }
            set { m_waveColors = value; }
        }

        //---------------------------------------------------------
        public SpectralBandsDisplayParameters.Preset SpectralBandsColors
        //---------------------------------------------------------
        {
            // Colour preset for the spectral-band figure on analysis pages.
            get { return m_spectralBandsColors; }
            set { m_spectralBandsColors = value; }
        }

        //---------------------------------------------------------
        public SpectrogramDisplayParameters.Preset SpectrogramColors
        //---------------------------------------------------------
        {
            // Colour preset for the spectrogram figure on analysis pages.
            get { return m_spectrogramColors; }
            set { m_spectrogramColors = value; }
        }



        //----------------------------------------------
        public enum DocumentType : int
        //----------------------------------------------
        {
            /// <summary>
            /// Has no content case in the exporter, so a Listing document holds only the header
            /// page and, when DisplayListing is true, the listing pages.
            /// </summary>
            Listing = 0,
            Waveforms = 1,
            Analyses = 2
        };

        // Data members
        private uint m_samplesPerPage = 1;
        /// <summary>
        /// Default cover-page texts, kept until they are set or read from XML.
        /// </summary>
        private String m_title = "Title";
        private String m_subTitle1 = "Subtitle 1";
        private String m_subTitle2 = "Subtitle 2";
        private String m_footer = "Footer Text";
        /// <summary>
        /// The defaults give a Waveforms document with one sample per page, with the listing and
        /// the date enabled.
        /// </summary>
        private DocumentType m_documentType = DocumentType.Waveforms;

        private bool m_bDisplayListing = true;
        private bool m_bDisplayDate = true;

        private SignalDisplayParameters.Preset m_waveColors = SignalDisplayParameters.Preset.White;
        private SpectralBandsDisplayParameters.Preset m_spectralBandsColors = SpectralBandsDisplayParameters.Preset.Default;
        /// <summary>
        /// Has no initializer, so it holds the enum's default value until it is set or read.
        /// </summary>
        private SpectrogramDisplayParameters.Preset m_spectrogramColors;

        //---------------------------------------------------------
        public override void Write(ref XmlTextWriter writer)
        //---------------------------------------------------------
        {
            // The element stays open across base.Write, so the base settings and these attributes
            // land on the same Exporter element; WriteEndElement closes it after the last
            // attribute.
            writer.WriteStartElement("Exporter");
            writer.WriteAttributeString("Name", "PDF");
            base.Write(ref writer);

            // Numbers, enums and booleans are written through ToString, giving digits, member
            // names and "True" or "False", which Read's Convert and Enum.Parse calls accept back.
            writer.WriteAttributeString("SamplesPerPage", m_samplesPerPage.ToString());
            writer.WriteAttributeString("DocumentType", m_documentType.ToString());
            writer.WriteAttributeString("WaveformColorScheme", m_waveColors.ToString());
            writer.WriteAttributeString("SpectrogramColorScheme", m_spectrogramColors.ToString());
            writer.WriteAttributeString("SpectralBandsColorScheme", m_spectralBandsColors.ToString());
            writer.WriteAttributeString("DisplayDate", m_bDisplayDate.ToString());
            writer.WriteAttributeString("DisplayListing", m_bDisplayListing.ToString());
            // Text fields are written as attributes, with the writer escaping any characters that
            // XML reserves.
            writer.WriteAttributeString("Title", m_title);
            writer.WriteAttributeString("SubTitle1", m_subTitle1);
            writer.WriteAttributeString("SubTitle2", m_subTitle2);
            writer.WriteAttributeString("Footer", m_footer);
            
            writer.WriteEndElement();
        }


        //---------------------------------------------------------
        public override void Read(XmlNode node)
        //---------------------------------------------------------
        {
            // A node whose Name attribute is not "PDF" is ignored and leaves every setting
            // unchanged. For a PDF node every attribute read here must exist: a missing one makes
            // the indexer return null, so the Value access throws. An invalid number, enum name or
            // boolean text throws from its parse call, leaving the settings already read changed.
            if (node.Attributes["Name"].Value == "PDF")
            {
                base.Read(node);
                // There is no range check here; a value outside 1 to 9 is rejected only later, by
                // Export, and only for Waveforms documents.
                m_samplesPerPage = Convert.ToUInt32(node.Attributes["SamplesPerPage"].Value);
                // This Enum.Parse overload is case-sensitive and also accepts numeric text, so a
                // number outside the defined members parses without error.
                m_documentType = (DocumentType)Enum.Parse(typeof(DocumentType), node.Attributes["DocumentType"].Value);
                m_waveColors = (SignalDisplayParameters.Preset)Enum.Parse(typeof(SignalDisplayParameters.Preset), node.Attributes["WaveformColorScheme"].Value);
                m_spectrogramColors = (SpectrogramDisplayParameters.Preset)Enum.Parse(typeof(SpectrogramDisplayParameters.Preset), node.Attributes["SpectrogramColorScheme"].Value);
                m_spectralBandsColors = (SpectralBandsDisplayParameters.Preset)Enum.Parse(typeof(SpectralBandsDisplayParameters.Preset), node.Attributes["SpectralBandsColorScheme"].Value);
                m_bDisplayDate = Convert.ToBoolean(node.Attributes["DisplayDate"].Value);
                m_bDisplayListing = Convert.ToBoolean(node.Attributes["DisplayListing"].Value);
                m_title = node.Attributes["Title"].Value;
                m_subTitle1 = node.Attributes["SubTitle1"].Value;
                m_subTitle2 = node.Attributes["SubTitle2"].Value;
                m_footer = node.Attributes["Footer"].Value;
            }
        }
    }
}
