/*
 * Holds the Excel export settings: rows per worksheet, and whether audio info and file info
 * columns are written. It saves and loads them as attributes of an "Exporter" element named
 * "Excel", on top of the attributes the base Options writes.
 */
using System;
using System.Xml;

namespace syleVel
{
    public class ExcelOptions : Options
    {
        // Fields
        private uint m_samplesPerSheet = 30;
        private bool m_bExportAudioInfo = true;
        private bool m_bExportFileInfo = true;

        // Properties
        public uint SamplesPerSheet
        {
            get { return m_samplesPerSheet; }
            set { m_samplesPerSheet = value; }
        }

        public bool ExportAudioInfo
        {
            get { return m_bExportAudioInfo; }
            set { m_bExportAudioInfo = value; }
        }

        public bool ExportFileInfo
        {
            get { return m_bExportFileInfo; }
            set { m_bExportFileInfo = value; }
        }

        /// <summary>
        /// Write and Read use the same attribute names. The bools are written by ToString as "True"
        /// or "False", which Convert.ToBoolean reads back.
        /// </summary>
        public override void Write(ref XmlTextWriter writer)
        {
            writer.WriteStartElement("Exporter");
            writer.WriteAttributeString("Name", "Excel");

            base.Write(ref writer);

            writer.WriteAttributeString("SamplesPerSheet", m_samplesPerSheet.ToString());
            writer.WriteAttributeString("ExportAudioInfo", m_bExportAudioInfo.ToString());
            writer.WriteAttributeString("ExportFileInfo", m_bExportFileInfo.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Nodes for other exporters are ignored. An "Excel" node must carry all three attributes,
        /// because a missing one makes the indexer return null and the read throws.
        /// </summary>
        public override void Read(XmlNode node)
        {
            if (node.Attributes["Name"].Value == "Excel")
            {
                base.Read(node);

                m_samplesPerSheet = Convert.ToUInt32(node.Attributes["SamplesPerSheet"].Value);
                m_bExportAudioInfo = Convert.ToBoolean(node.Attributes["ExportAudioInfo"].Value);
                m_bExportFileInfo = Convert.ToBoolean(node.Attributes["ExportFileInfo"].Value);
            }
        }
    }
}
