/*
 * Holds the HTML exporter's settings with defaults and saves them as XML attributes. Write emits
 * one Exporter element named HTML5, with the base attributes followed by these. Read applies
 * values only when the node's Name is HTML5, and otherwise leaves everything unchanged. The
 * setters don't check ranges; Export enforces 1–10 columns and 1–500 samples per page.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using cylerel.Controls;

namespace syleVel {
	public class HTMLOptions : Options {
		/// <summary>
		/// Defaults sit inside Export's accepted ranges: 20 of 1–500 and 2 of 1–10.
		/// </summary>
		private uint m_samplesPerPage = 20;
		private uint m_columnsPerPage = 2;
		private bool m_bCopyFilesLocally = true;
		private bool m_bNavigationLinksTop = true, m_bNavigationLinksBottom = true;
		/// <summary>
		/// The preset is passed to the waveform renderer for every image.
		/// </summary>
		private SignalDisplayParameters.Preset m_waveColors = SignalDisplayParameters.Preset.Sharp;
		private string m_title = "Title", m_subTitle1 = "Subtitle 1", m_subTitle2 = "Subtitle 2",
					   m_footer = "Footer Text";
		private bool m_bDisplayDate = true;
		private bool m_bAllowDownload = true;

		// --------------------------------------------------------

		public uint SamplesPerPage {
			get { return m_samplesPerPage; }
			set { m_samplesPerPage = value; }
		}

		/// <summary>
		/// Values outside 1–10 are stored here and only rejected when Export runs.
		/// </summary>
		public uint ColumnsPerPage {
			get { return m_columnsPerPage; }
			set { m_columnsPerPage = value; }
		}

		public SignalDisplayParameters.Preset WaveColors {
			get { return m_waveColors; }
			set { m_waveColors = value; }
		}

		public bool CopyFilesLocally {
			get { return m_bCopyFilesLocally; }
			set { m_bCopyFilesLocally = value; }
		}

		public bool NavigationLinksOnTop {
			get { return m_bNavigationLinksTop; }
			set { m_bNavigationLinksTop = value; }
		}

		public bool NavigationLinksAtBottom {
			get { return m_bNavigationLinksBottom; }
			set { m_bNavigationLinksBottom = value; }
		}

		public bool DisplayDate {
			get { return m_bDisplayDate; }
			set { m_bDisplayDate = value; }
		}

		public bool AllowDownload {
			get { return m_bAllowDownload; }
			set { m_bAllowDownload = value; }
		}

		public string Title {
			get { return m_title; }
			set { m_title = value; }
		}

		public string SubTitle1 {
			get { return m_subTitle1; }
			set { m_subTitle1 = value; }
		}

		public string SubTitle2 {
			get { return m_subTitle2; }
			set { m_subTitle2 = value; }
		}

		public string Footer {
			get { return m_footer; }
			set { m_footer = value; }
		}

		// --------------------------------------------------------

		public override void Write(ref XmlTextWriter writer) {
			writer.WriteStartElement("Exporter");
			writer.WriteAttributeString("Name", "HTML5");
			// The base writes Path and RunEditorAfterExport into this already-open element, so it
			// must follow the start tag.
			base.Write(ref writer);
			writer.WriteAttributeString("SamplesPerPage", m_samplesPerPage.ToString());
			writer.WriteAttributeString("ColumnsPerPage", m_columnsPerPage.ToString());
			// Saved by enum name and read back with Enum.Parse, which is case-sensitive.
			writer.WriteAttributeString("WaveformColorScheme", m_waveColors.ToString());
			// Booleans are saved as True or False, which Convert.ToBoolean reads back.
			writer.WriteAttributeString("CopyFilesLocally", m_bCopyFilesLocally.ToString());
			writer.WriteAttributeString("NavigationLinksOnTop", m_bNavigationLinksTop.ToString());
			writer.WriteAttributeString("NavigationLinksAtBottom", m_bNavigationLinksBottom.ToString());
			writer.WriteAttributeString("DisplayDate", m_bDisplayDate.ToString());
			writer.WriteAttributeString("AllowDownload", m_bAllowDownload.ToString());
			writer.WriteAttributeString("Title", m_title);
			writer.WriteAttributeString("SubTitle1", m_subTitle1);
			writer.WriteAttributeString("SubTitle2", m_subTitle2);
			writer.WriteAttributeString("Footer", m_footer);
			writer.WriteEndElement();
		}

		public override void Read(XmlNode node) {
			// Nodes with any other Name are ignored, leaving defaults or earlier values in place.
			if (node.Attributes["Name"].Value == "HTML5") {
				base.Read(node);
				// Every attribute must be present: a missing one makes the indexer return null, so
				// reading Value throws. A negative number throws when converted to uint.
				m_samplesPerPage = Convert.ToUInt32(node.Attributes["SamplesPerPage"].Value);
				m_columnsPerPage = Convert.ToUInt32(node.Attributes["ColumnsPerPage"].Value);
				m_waveColors = (SignalDisplayParameters.Preset)Enum.Parse(typeof(SignalDisplayParameters.Preset), node.Attributes["WaveformColorScheme"].Value);
				m_bCopyFilesLocally = Convert.ToBoolean(node.Attributes["CopyFilesLocally"].Value);
				m_bNavigationLinksTop = Convert.ToBoolean(node.Attributes["NavigationLinksOnTop"].Value);
				m_bNavigationLinksBottom = Convert.ToBoolean(node.Attributes["NavigationLinksAtBottom"].Value);
				m_bDisplayDate = Convert.ToBoolean(node.Attributes["DisplayDate"].Value);
				m_bAllowDownload = Convert.ToBoolean(node.Attributes["AllowDownload"].Value);
				// Strings come back exactly as written, including empty ones.
				m_title = node.Attributes["Title"].Value;
				m_subTitle1 = node.Attributes["SubTitle1"].Value;
				m_subTitle2 = node.Attributes["SubTitle2"].Value;
				m_footer = node.Attributes["Footer"].Value;
			}
		}
	}
}
